using System;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.Fplx;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        private void ParseTaxCardData(byte[] data)
        {
            _oldTaxCode = "";
            int num = data[0] - 46;
            TaxCardLogger.Info("jxkkcsh _stateInfo.InvLimit oragion:" + num.ToString());
            _stateInfo.InvLimit = CommonTool.ToPow10(num);
            TaxCardLogger.Info("jxkkcsh _stateInfo.InvLimit:" + BitConverter.ToString(data, 0, 2));
            if (data[2] > 32)
            {
                _stateInfo.TaxCode = Encoding.GetEncoding("GBK").GetString(data, 2, 16);
            }
            TaxCardLogger.Debug("解析开卡串237-237+1000：" + BitConverter.ToString(data, 237, 1000));
            _taxClock = CommonTool.AcqTaxDateTime(data, 18, 7, 2);
            _repDate = CommonTool.AcqTaxDateTime(data, 32, 4, 2);
            _stateInfo.IsInvEmpty = data[40];
            _stateInfo.IsRepReached = data[41];
            _stateInfo.IsLockReached = data[42];
            _stateInfo.IsMainMachine = data[43];
            _stateInfo.IsWithChild = data[44];
            ushort num2 = Convert.ToUInt16(data[1] * 256);
            _stateInfo.MachineNumber = Convert.ToUInt16((data[45] + num2));
            if (_stateInfo.IsMainMachine > 0)
            {
                _machine = 0;
            }
            else
            {
                _machine = _stateInfo.MachineNumber;
            }
            TaxCardLogger.Debug(string.Format("开启金税设备：是否主机{0}，开票机号{1}，开票机数量{2}", _stateInfo.IsMainMachine, _machine, _stateInfo.MachineNumber));

            int num4 = data[46];
            if (num4 > 0)
            {
                _corporation = Encoding.GetEncoding("GBK").GetString(data, 47, num4).Trim();
            }
            TaxCardLogger.Info(string.Format("Size：{0}，_corporation{1}", num4.ToString(), _corporation));
            _lastRepDate = CommonTool.AcqTaxDateTime(data[155], data[156], data[157], data[158], data[159], data[160], 0);
            _stateInfo.CompanyType = data[161];
            _stateInfo.TutorialFlag = data[162];
            _stateInfo.BigAmountInvCount = data[163];
            _stateInfo.ushort_4 = data[164];
            _stateInfo.MajorVersion = data[165];
            _stateInfo.MinorVersion = data[166];
            _stateInfo.CompanyAuth = data[167] == 0 ? "" : Encoding.Default.GetString(data, 167, 10);
            this.corpAgentName = CommonTool.GetStingByteArray(data, 167);
            if (this.corpAgentName.Length > 10)
            {
                this.corpAgentName = this.corpAgentName.Substring(0, 10) + ";";
            }
            else
            {
                this.corpAgentName = this.corpAgentName.PadRight(10, ' ') + ";";
            }
            _stateInfo.TaxCode = _taxCode;
            string a = "";
            string b = "";
            byte[] array;
            if (data[177] != 0xFF)
            {
                array = CommonTool.GetSubArray(data, 177, data.Length - 177);
                a = GetSortedTenthsString(array);
                TaxCardLogger.Info("=====专票不含税税率授权：" + a);
            }
            byte[] array2;
            if (data[207] != 0xFF)
            {
                array2 = CommonTool.GetSubArray(data, 207, data.Length - 207);
                b = GetSortedTenthsString(array2);
            }
            TaxCardLogger.Info("=====专票含税税率授权：" + b);
            primaryRateAuthorize.TaxRateNoTax.Clear();
            primaryRateAuthorize.TaxRateTax.Clear();
            string[] array3 = a.Split(',');
            foreach (string text in array3)
            {
                double num6 = 0d;
                if (double.TryParse(text, out num6))
                {
                    primaryRateAuthorize.TaxRateNoTax.Add(num6 / 100.0);
                }
            }
            string[] array4 = b.Split(',');
            foreach (string text2 in array4)
            {
                double num7 = 0d;
                if (double.TryParse(text2, out num7))
                {
                    primaryRateAuthorize.TaxRateTax.Add(num7 / 100.0);
                }
            }
            double value = 0.05;
            double value2 = 0.015;
            var d2016_5_1 = new DateTime(2016, 5, 1);
            if (_taxClock.Subtract(d2016_5_1).TotalDays >= 0.0)
            {
                primaryRateAuthorize.TaxRateNoTax.Add(value);
                primaryRateAuthorize.TaxRateTax.Add(value2);
                if (extandParams.ContainsKey("CEBTVisble"))
                {
                    extandParams["CEBTVisble"] = "1";
                }
                else
                {
                    extandParams.Add("CEBTVisble", "1");
                }
            }
            else if (extandParams.ContainsKey("CEBTVisble"))
            {
                extandParams["CEBTVisble"] = "0";
            }
            else
            {
                extandParams.Add("CEBTVisble", "0");
            }
            int num9 = 0;
            if (data[237] == 170)//0xaa
            {
                num9++;
                string text3 = "";
                string text4 = "";
                string text5 = "";
                string text6 = "";
                string text7 = "";
                string text8 = "Y";
                string text9 = "";
                bool flag = true;
                while (flag)
                {
                    string text10 = string.Empty;
                    byte b2 = data[237 + num9];
                    switch (b2)
                    {
                        case 6:
                            {
                                TaxCardLogger.Debug("========解析票种授权");
                                num9++;
                                ushort num24 = BitConverter.ToUInt16(data, 237 + num9);
                                num9 += 2;
                                if (num24 > 0)
                                {
                                    byte b4 = 0;
                                    for (int l = 0; l < num24 - 1; l++)
                                    {
                                        b4 += data[237 + num9 + l];
                                    }
                                    if (b4 == data[237 + num9 + num24 - 1])
                                    {
                                        int num25 = 0;
                                        do
                                        {
                                            text3 = text3 + Convert.ToString(data[237 + num9 + num25]) + "-";
                                            ulong num26 = BitConverter.ToUInt64(data, 238 + num9 + num25);
                                            ulong num27 = num26 % 281474976710656uL;
                                            string text11 = num27.ToString();
                                            while (text11.Length < 3)
                                            {
                                                text11 = "0" + text11;
                                            }
                                            string oldValue = text3;
                                            string[] obj = new string[]{
									oldValue,
									text11.Substring(0, text11.Length - 2),
									".",
									text11.Substring(text11.Length - 2, 2),
									"-"
								};
                                            text3 = string.Concat(obj);
                                            num26 = BitConverter.ToUInt64(data, 244 + num9 + num25);
                                            num27 = num26 % 281474976710656uL;
                                            text11 = num27.ToString();
                                            while (text11.Length < 3)
                                            {
                                                text11 = "0" + text11;
                                            }
                                            oldValue = text3;
                                            string[] obj2 = new string[]{
									oldValue,
									text11.Substring(0, text11.Length - 2),
									".",
									text11.Substring(text11.Length - 2, 2),
									"-"
								};
                                            text3 = string.Concat(obj2);
                                            num26 = BitConverter.ToUInt64(data, 250 + num9 + num25);
                                            num27 = num26 % 281474976710656uL;
                                            text11 = num27.ToString();
                                            while (text11.Length < 3)
                                            {
                                                text11 = "0" + text11;
                                            }
                                            oldValue = text3;
                                            string[] obj3 = new string[]{
									oldValue,
									text11.Substring(0, text11.Length - 2),
									".",
									text11.Substring(text11.Length - 2, 2),
									"-"
								};
                                            text3 = string.Concat(obj3);
                                            byte b5 = data[256 + num9 + num25];
                                            text3 = text3 + Convert.ToString(data[256 + num9 + num25]) + "-";
                                            for (int m = 0; m < (int)b5; m++)
                                            {
                                                uint num28 = BitConverter.ToUInt32(data, 257 + num9 + num25 + m * 6);
                                                string prefix = text3;
                                                num27 = num28 % 16777216u;
                                                text3 = prefix + PadLeft2(num27.ToString(), 6, '0') + "-";
                                                num28 = BitConverter.ToUInt32(data, 257 + num9 + num25 + m * 6 + 3);
                                                num28 %= 16777216u;
                                                double num29 = (double)num28;
                                                string prefix2 = text3;
                                                num29 = num29 / 1000.0;
                                                text3 = prefix2 + num29.ToString("0.00") + "-";
                                            }
                                            text3 += ",";
                                            num25 += 20 + 6 * (int)b5;
                                        }
                                        while (num25 < num24 - 1);
                                    }
                                    num9 += num24;
                                }
                                break;
                            }
                        case 7:
                            {
                                TaxCardLogger.Debug("========解析行业授权，小规模使用");
                                ushort num19 = BitConverter.ToUInt16(data, 238 + num9);

                                if (num19 > 0)
                                {
                                    byte b3 = 0;
                                    for (int k = 0; k < num19 - 1; k++)
                                    {
                                        b3 += data[240 + num9 + k];
                                    }
                                    if (b3 == data[240 + num9 + num19 - 1])
                                    {
                                        byte b6 = data[240 + num9];
                                        int num20 = 0;
                                        for (int n = 0; n < (int)b6; n++)
                                        {
                                            uint num21 = BitConverter.ToUInt32(data, 241 + num9 + num20) % 16777216u;
                                            text4 = text4 + PadLeft2(num21.ToString(), 6, '0') + ",";
                                            byte b7 = data[244 + num9 + num20];
                                            text4 = text4 + Encoding.Default.GetString(data, 245 + num9 + num20, b7) + ",";
                                            num20 = num20 + 4 + b7;
                                        }
                                    }
                                }
                                num9 = num9 + num19 + 3;
                                break;
                            }
                        default:
                            {
                                
                                switch (b2)
                                {
                                    case 28:
                                        {
                                            TaxCardLogger.Debug("========解析主管机关代码、名称");
                                            ushort num22 = BitConverter.ToUInt16(data, 238 + num9);
                                            ulong num23 = BitConverter.ToUInt64(data, 240 + num9);
                                            string oldValue2 = text5;
                                            ulong num27 = num23 % 1099511627776uL;
                                            text5 = oldValue2 + num27.ToString() + ",";
                                            text10 = Encoding.Default.GetString(data, 245 + num9, num22 - 5).Trim();
                                            text5 += text10;
                                            num9 = num9 + num22 + 3;
                                            continue;
                                        }
                                    case 29:
                                        {
                                            TaxCardLogger.Debug("========解析工商登记号、开户银行、开户帐号、注册地址");
                                            ushort num19 = BitConverter.ToUInt16(data, 238 + num9);
                                            text10 = Encoding.Default.GetString(data, 240 + num9, num19).Trim();
                                            text6 += text10;
                                            num9 = num9 + num19 + 3;
                                            continue;
                                        }
                                    case 30:
                                        {
                                            TaxCardLogger.Debug("========解析票种行业授权，小规模使用");
                                            ushort num19 = BitConverter.ToUInt16(data, 238 + num9);
                                            if (num19 > 0)
                                            {
                                                byte b8 = 0;
                                                for (int num10 = 0; num10 < num19 - 1; num10++)
                                                {
                                                    b8 += data[240 + num9 + num10];
                                                }
                                                if (b8 == data[240 + num9 + num19 - 1])
                                                {
                                                    int num11 = 0;
                                                    do
                                                    {
                                                        text7 = text7 + data[240 + num9 + num11] + "-";
                                                        num11++;
                                                        byte b9 = data[240 + num9 + num11];
                                                        text7 = text7 + b9 + "-";
                                                        num11++;
                                                        for (int num12 = 0; num12 < (int)b9; num12++)
                                                        {
                                                            byte b10 = data[240 + num9 + num11];
                                                            num11++;
                                                            text7 = text7 + Encoding.Default.GetString(data, 240 + num9 + num11, b10) + "-";
                                                            num11 += b10;
                                                            byte b11 = data[240 + num9 + num11];
                                                            num11++;
                                                            text7 = text7 + Encoding.Default.GetString(data, 240 + num9 + num11, b11) + "-";
                                                            num11 += b11;
                                                        }
                                                        text7 += ",";
                                                    }
                                                    while (num11 < num19 - 1);
                                                }
                                            }
                                            num9 = num9 + num19 + 3;
                                            continue;
                                        }
                                    case 31:
                                        {
                                            TaxCardLogger.Debug("========解析增值税专普票授权");
                                            ushort num19 = BitConverter.ToUInt16(data, 238 + num9);
                                            text10 = Encoding.Default.GetString(data, 240 + num9, data.Length - 240 - num9).Trim();
                                            text8 = text10.Substring(0, num19);
                                            num9 = num9 + num19 + 3;
                                            continue;
                                        }
                                    case 33:
                                        {
                                            TaxCardLogger.Debug("========解析新增机动车发票、电子发票、增值税普通发票（卷式）发行时间（年月日）");
                                            num9++;
                                            ushort num13 = BitConverter.ToUInt16(data, 237 + num9);
                                            num9 += 2;
                                            if (num13 <= 0)
                                            {
                                                continue;
                                            }
                                            for (int num14 = 0; num14 < 6; num14++)
                                            {
                                                if (num14 * 9 >= num13)
                                                {
                                                    break;
                                                }
                                                if (!string.Empty.Equals(text9))
                                                {
                                                    text9 += ";";
                                                }
                                                text9 = text9 + data[237 + num9 + num14 * 9] + "-" + Encoding.GetEncoding("GBK").GetString(data, 237 + num9 + num14 * 9 + 1, 8);
                                                if (data[237 + num9 + num14 * 9] == 12)
                                                {
                                                    this._fxsjjdc = Encoding.GetEncoding("GBK").GetString(data, 237 + num9 + num14 * 9 + 1, 8);
                                                }
                                                if (data[237 + num9 + num14 * 9] == 51)
                                                {
                                                    this._fxsjdz = Encoding.GetEncoding("GBK").GetString(data, 237 + num9 + num14 * 9 + 1, 8);
                                                }
                                                if (data[237 + num9 + num14 * 9] == 41)
                                                {
                                                    this._fxsjjt = Encoding.GetEncoding("GBK").GetString(data, 237 + num9 + num14 * 9 + 1, 8);
                                                }
                                                if (data[237 + num9 + num14 * 9] == 42)
                                                {
                                                    this._fxsjesc = Encoding.GetEncoding("GBK").GetString(data, 237 + num9 + num14 * 9 + 1, 8);
                                                }
                                            }
                                            num9 += num13;
                                            TaxCardLogger.Debug("机动车发票、电子发票、增值税普通发票（卷式）发行时间type21：" + text9 + "二手车：" + this._fxsjesc.ToString());
                                            continue;
                                        }
                                    case 34:
                                        {
                                            TaxCardLogger.Debug("========解析旧税号标志");
                                            ushort num19 = BitConverter.ToUInt16(data, 238 + num9);
                                            text10 = Encoding.Default.GetString(data, 240 + num9, num19).Trim();
                                            _oldTaxCode = text10;
                                            num9 = num9 + num19 + 3;
                                            continue;
                                        }
                                    case 36:
                                        {
                                            ushort num19 = BitConverter.ToUInt16(data, 238 + num9);
                                            text10 = Encoding.Default.GetString(data, 240 + num9, num19).Trim();
                                            TaxCardLogger.Debug("========成品油企业相关日期:" + text10);
                                            string s1 = "成品油日期中@数：";
                                            int count = System.Text.RegularExpressions.Regex.Matches(text10, "@").Count;
                                            TaxCardLogger.Debug(s1 + count.ToString());
                                            if (!string.IsNullOrWhiteSpace(text10) && System.Text.RegularExpressions.Regex.Matches(text10, "@").Count == 3)
                                            {
                                                string[] temp = text10.Split('@');
                                                _sqInfo.CPYQYSJ = temp[0];
                                                _sqInfo.CPYJZSJ = temp[1];
                                                _sqInfo.CPYBMDQYSJ = temp[2];
                                                _sqInfo.CPYBMDJZSJ = temp[3];
                                            }
                                            num9 = num9 + num19 + 3;
                                            continue;
                                        }
                                }
                                ushort num15 = BitConverter.ToUInt16(data, 238 + num9);
                                if (num15 == 0)
                                {
                                    TaxCardLogger.Debug("========解析不识别的关键字,数据非法，跳出解析");
                                    flag = false;
                                }
                                else if (num9 + (int)num15 + 3 > 4096)
                                {
                                    TaxCardLogger.Debug("========解析不识别的关键字,数据非法，跳出解析");
                                    flag = false;
                                }
                                else
                                {
                                    string s2 = "========解析不识别的关键字,跳过长度：";
                                    int num16 = (int)(num15 + 3);
                                    TaxCardLogger.Debug(s2 + num16.ToString());
                                    num9 = num9 + num15 + 3;
                                }
                                break;
                            }
                    }
                }
                string s3 = Encoding.Default.GetString(data, 4096, 1);
                string s4 = Encoding.Default.GetString(data, 4097, 1);
                this._regionCode = Convert.ToString(data[4098], 16);
                string text12 = Convert.ToString(data[4099], 16);
                if (text12.Length == 1)
                {
                    text12 = "0" + text12;
                }
                this._regionCode += text12;
                text12 = Convert.ToString(data[4100], 16);
                if (text12.Length == 1)
                {
                    text12 = "0" + text12;
                }
                this._regionCode += text12;
                byte[] array5 = new byte[208];
                for (int num17 = 0; num17 < 208; num17++)
                {
                    array5[num17] = data[num17 + 4101];
                }
                TaxCardLogger.Debug("===========================26*8字节的货运票和机动车票的相关信息开始========================");
                TaxCardLogger.Debug(BitConverter.ToString(array5));
                TaxCardLogger.Debug("===========================26*8字节的货运票和机动车票的相关信息结束============================");
                this._stateInfo.InvTypeInfo.Clear();
                TaxCardLogger.Debug("清除26*8字节授权信息");
                for (int num18 = 0; num18 < 8; num18++)
                {
                    int num30 = num18 * 26;
                    int num31 = array5[num30];
                    if (num31 == 11 || num31 == 12 || num31 == 51 || num31 == 41 || num31 == 42)
                    {
                        TaxCardLogger.Debug("新加类型：" + num31.ToString());
                        InvTypeInfo invTypeInfo = default(InvTypeInfo);
                        invTypeInfo.InvType = array5[num30];
                        invTypeInfo.IsRepTime = array5[num30 + 1];
                        invTypeInfo.IsLockTime = array5[num30 + 2];
                        invTypeInfo.ushort_0 = (ushort)(array5[num30 + 3]);
                        invTypeInfo.ushort_1 = (ushort)(array5[num30 + 4]);
                        invTypeInfo.ICBuyInv = array5[num30 + 5];
                        invTypeInfo.ICRetInv = array5[num30 + 6];
                        invTypeInfo.Reserve = array5[num30 + 7];
                        invTypeInfo.LastRepDate = BitConverter.ToString(array5, num30 + 8, 1) + BitConverter.ToString(array5, num30 + 8 + 1, 1) + "-" + BitConverter.ToString(array5, num30 + 8 + 2, 1) + "-" + BitConverter.ToString(array5, num30 + 8 + 3, 1) + " " + BitConverter.ToString(array5, num30 + 8 + 4, 1) + ":" + BitConverter.ToString(array5, num30 + 8 + 5, 1);
                        invTypeInfo.NextRepDate = BitConverter.ToString(array5, num30 + 8 + 6, 1) + BitConverter.ToString(array5, num30 + 8 + 6 + 1, 1) + "-" + BitConverter.ToString(array5, num30 + 8 + 6 + 2, 1) + "-" + BitConverter.ToString(array5, num30 + 8 + 6 + 3, 1);
                        invTypeInfo.LockedDate = BitConverter.ToString(array5, num30 + 8 + 6 + 4, 1) + BitConverter.ToString(array5, num30 + 8 + 6 + 4 + 1, 1) + "-" + BitConverter.ToString(array5, num30 + 8 + 6 + 4 + 2, 1) + "-" + BitConverter.ToString(array5, num30 + 8 + 6 + 4 + 3, 1);
                        invTypeInfo.ushort_2 = (ushort)(array5[num30 + 8 + 6 + 4 + 4]);
                        invTypeInfo.ushort_3 = array5[num30 + 8 + 6 + 4 + 4 + 1];
                        invTypeInfo.ushort_4 = (ushort)(array5[num30 + 8 + 6 + 4 + 4 + 1 + 1]);
                        invTypeInfo.ushort_5 = (ushort)(array5[num30 + 8 + 6 + 4 + 4 + 1 + 1 + 1]);
                        _stateInfo.InvTypeInfo.Add(invTypeInfo);
                        TaxCardLogger.Debug(string.Format("开卡状态：票种类别{0}，上个抄税日{1},下个抄税日{2}，锁死日{3}", new object[]{
									num31,
									invTypeInfo.LastRepDate,
									invTypeInfo.NextRepDate,
									invTypeInfo.LockedDate
								}));
                    }
                }
                var goodinfo = _stateInfo.GetInvTypeInfo(InvoiceType.transportation);
                TaxCardLogger.Debug(string.Format("货运开卡状态：上个抄税日{0},下个抄税日{1}，锁死日{2}", goodinfo.LastRepDate, goodinfo.NextRepDate, goodinfo.LockedDate));
                var carinfo = _stateInfo.GetInvTypeInfo(InvoiceType.vehiclesales);
                TaxCardLogger.Debug(string.Format("机动车开卡状态：上个抄税日{0},下个抄税日{1}，锁死日{2}", carinfo.LastRepDate, carinfo.NextRepDate, carinfo.LockedDate));

                var text13 = text3;
                TaxCardLogger.Debug("票种授权type6：" + text3);
                this._sqInfo.PZSQType.Clear();
                if (!string.IsNullOrEmpty(text13))
                {
                    var splitstr = text13.Split(',');
                    if (splitstr.Length > 0)
                    {
                        foreach (var item in splitstr)
                        {
                            if (string.IsNullOrEmpty(item.Trim()))
                            {
                                continue;
                            }
                            var pzsq = new PZSQType();
                            string[] arrValue = item.Split('-');//{票种}-[{票面额}-{月总金额}-{红票金额}-授权几个税率]
                            if (arrValue.Length <= 0)
                            {
                                continue;
                            }
                            switch (arrValue[0])
                            {
                                case "0":
                                    pzsq.invType = InvoiceType.special;
                                    break;
                                case "2":
                                    pzsq.invType = InvoiceType.common;
                                    break;
                                case "11":
                                    pzsq.invType = InvoiceType.transportation;
                                    break;
                                case "12":
                                    pzsq.invType = InvoiceType.vehiclesales;
                                    break;
                                case "51":
                                    pzsq.invType = InvoiceType.Electronic;
                                    break;
                                case "41":
                                    pzsq.invType = InvoiceType.volticket;
                                    break;
                                case "42":
                                    pzsq.invType = InvoiceType.secondhandcar;
                                    break;
                                default:
                                    pzsq.invType = InvoiceType.bk1;
                                    break;
                            }
                            pzsq.InvAmountLimit = Convert.ToDouble(arrValue[1]);
                            pzsq.MonthAmountLimit = Convert.ToDouble(arrValue[2]);
                            pzsq.ReturnAmountLimit = Convert.ToDouble(arrValue[3]);

                            int taxRateLength = Convert.ToInt32(arrValue[4]);
                            for (int i = 0; i < taxRateLength; i++)
                            {
                                var taxRate = new TaxRateType();
                                taxRate.TaxItemName = arrValue[5 + i * 2];
                                taxRate.Rate = Convert.ToDouble((Convert.ToDouble(arrValue[6 + i * 2]) / 100.00).ToString("F04"));
                                pzsq.TaxRate.Add(taxRate);
                                TaxCardLogger.Debug(string.Format("=====票种授权，票种：{0}，税率：{1}", pzsq.invType, taxRate.Rate));
                            }
                            TaxCardLogger.Debug(string.Format("=====type6票种授权，票种：{0}，InvAmountLimit：{1}，MonthAmountLimit：{2}，ReturnAmountLimit：{3}", pzsq.invType, pzsq.InvAmountLimit, pzsq.MonthAmountLimit, pzsq.ReturnAmountLimit));
                            if (pzsq.invType == InvoiceType.Electronic)
                            {
                                var ts = _taxClock.Subtract(d2016_5_1);
                                if (ts.TotalDays >= 0)
                                {
                                    TaxRateType taxRate = new TaxRateType
                                    {
                                        Rate = value
                                    };
                                    pzsq.TaxRate.Add(taxRate);
                                }
                            }
                            _sqInfo.PZSQType.Add(pzsq);
                        }
                    }
                }

                this._sqInfo.HYSQ = text4;
                this._sqInfo.ZGJGDMMC = text5;
                this._sqInfo.DJKHZC = text6;
                this._sqInfo.PZHYSQ = text7;
                this._sqInfo.ZPPSQ = text8;
                this._sqInfo.FXBZ = s3;
                this._sqInfo.DHYBZ = s4;
            }
            this._sqInfo.NSRXZ = Convert.ToString(data[4338]);
            this._sqInfo.HYLX = Encoding.ASCII.GetString(data, 4339, 10);
            if (Encoding.ASCII.GetString(data, 4339, 1) == "1")
            {
                this._sqInfo.ISTDQY = true;
            }
            else
            {
                this._sqInfo.ISTDQY = false;
            }

            this._sqInfo.SGQYBZ = Encoding.ASCII.GetString(data, 4340, 1);
            if (this._sqInfo.SGQYBZ == "2")
            {
                this._sqInfo.SGQYBZ = "0";
            }
            else if (this._sqInfo.SGQYBZ == "3")
            {
                this._sqInfo.SGQYBZ = "1";
            }

            TaxCardLogger.Debug("收购企业标志：" + this._sqInfo.SGQYBZ);
            this._sqInfo.DZFPQYBZ = Encoding.ASCII.GetString(data, 4341, 1);
            this._sqInfo.DXQYBS = Encoding.ASCII.GetString(data, 4342, 1);
            TaxCardLogger.Debug("电信企业标识:" + this._sqInfo.DXQYBS.ToString());
            this._sqInfo.XGMKZPBZ = Encoding.ASCII.GetString(data, 4343, 1);
            TaxCardLogger.Debug("小规模开专票标志:" + this._sqInfo.XGMKZPBZ.ToString());
            this._sqInfo.ESCHYLX = Encoding.ASCII.GetString(data, 4344, 1);
            TaxCardLogger.Debug("二手车行业类型标识:" + this._sqInfo.ESCHYLX.ToString());
            this._sqInfo.CPYBZ = Encoding.ASCII.GetString(data, 4345, 1);
            TaxCardLogger.Debug("成品油企业类别:" + this._sqInfo.CPYBZ.ToString());
            this._sqInfo.CPYBMDBZ = Encoding.ASCII.GetString(data, 4346, 1);
            TaxCardLogger.Debug("成品油消费税白名单企业:" + this._sqInfo.CPYBMDBZ.ToString());
            this._sqInfo.TLQYBS = Encoding.ASCII.GetString(data, 4349, 1);
            if ((!(Encoding.ASCII.GetString(data, 4349, 1) == "1")) && (!(Encoding.ASCII.GetString(data, 4349, 1) == "2")))
            {
                this._sqInfo.ISTLQY = false;
            }
            else
            {
                this._sqInfo.ISTLQY = true;
            }
            this._sqInfo.LXSSQ = data[4350];
            this._sqInfo.LXKPTIME = BitConverter.ToUInt32(data, 4351);
            string invStr = string.Empty;
            ushort auth_length = BitConverter.ToUInt16(data, 4355);
            int j = 2;
            if (auth_length > 0)
            {
                do
                {
                    invStr = Convert.ToString(data[4355 + j]);
                    PZSQType pzsq_data = _sqInfo.GetPZSQType(invStr);
                    bool flag2 = false;
                    if (pzsq_data == null)
                    {
                        flag2 = true;
                        pzsq_data = new PZSQType();
                        int num34 = Convert.ToInt32(invStr);
                        if (num34 == 0)
                        {
                            pzsq_data.invType = InvoiceType.special;
                        }
                        else if (num34 == 2)
                        {
                            pzsq_data.invType = InvoiceType.common;
                        }
                        else if (num34 == 11)
                        {
                            pzsq_data.invType = InvoiceType.transportation;
                        }
                        else if (num34 == 12)
                        {
                            pzsq_data.invType = InvoiceType.vehiclesales;
                        }
                        else if (num34 == 51)
                        {
                            pzsq_data.invType = InvoiceType.Electronic;
                        }
                        else if (num34 == 41)
                        {
                            pzsq_data.invType = InvoiceType.volticket;
                        }
                        else if (num34 == 42)
                        {
                            pzsq_data.invType = InvoiceType.secondhandcar;
                        }
                        else
                        {
                            pzsq_data.invType = InvoiceType.bk1;
                        }
                    }
                    ulong num21 = BitConverter.ToUInt64(data, 4356 + j);
                    ulong num22 = num21 % 281474976710656uL;
                    string text2 = num22.ToString();
                    while (text2.Length < 3)
                    {
                        text2 = "0" + text2;
                    }
                    pzsq_data.InvAmountLimit = Convert.ToDouble(text2.Substring(0, text2.Length - 2) + "." + text2.Substring(text2.Length - 2, 2));

                    num21 = BitConverter.ToUInt64(data, 4368 + j);
                    num22 = num21 % 281474976710656uL;
                    text2 = num22.ToString();
                    while (text2.Length < 3)
                    {
                        text2 = "0" + text2;
                    }

                    pzsq_data.OffLineAmoutLimit = Convert.ToDouble(text2.Substring(0, text2.Length - 2) + "." + text2.Substring(text2.Length - 2, 2));

                    byte length = data[4374 + j];
                    TaxCardLogger.Debug(string.Format("=====票种新增授权 4096 + 227 + 32，票种：{0}，InvAmountLimit：{1}，MonthAmountLimit：{2}，OffLineAmoutLimit：{3}", pzsq_data.invType, pzsq_data.InvAmountLimit, pzsq_data.MonthAmountLimit, pzsq_data.OffLineAmoutLimit));
                    if (flag2)
                    {
                        _sqInfo.PZSQType.Add(pzsq_data);
                    }
                    j = j + 20 + length;
                } while (j < auth_length - 1);
            }

            if (QYLX.ISPTFP && data[4357 + auth_length] != 0xFF)
            {
                ushort num20 = Convert.ToUInt16(data[4357 + auth_length]);
                TaxCardLogger.Debug(string.Format("税率授权数据长度：{0} ,所处位置{1}", num20, 4357 + auth_length));
                byte[] rateAuthData = CommonTool.GetSubArray(data, 4357 + auth_length, data.Length - 4096 - 229 - 32 - auth_length);
                string rateAuthString = GetSortedTenthsString(rateAuthData);
                TaxCardLogger.Info("普票不含税税率授权：" + rateAuthString);
                string[] rateAuths = rateAuthString.Split(',');
                secondaryRateAuthorize.TaxRateNoTax.Clear();
                secondaryRateAuthorize.TaxRateTax.Clear();
                foreach (string text in rateAuths)
                {
                    double num6 = 0d;
                    if (double.TryParse(text, out num6))
                    {
                        secondaryRateAuthorize.TaxRateNoTax.Add(num6 / 100.0);
                    }
                }
                var ts = _taxClock.Subtract(d2016_5_1);
                if (ts.TotalDays >= 0.0)
                {
                    secondaryRateAuthorize.TaxRateNoTax.Add(value);
                    secondaryRateAuthorize.TaxRateTax.Add(value2);
                }
            }
            this._cipherVersion = Convert.ToString(data[4357 + auth_length + 30]);
            TaxCardLogger.Debug(string.Format("加密版本号：{0} ,所处位置{1}", this._cipherVersion, 4357 + auth_length + 30));
            ushort num32 = BitConverter.ToUInt16(data, 4357 + auth_length + 30 + 1);
            ushort num33 = Convert.ToUInt16(data[4357 + auth_length + 30 + 3]);
            this._cardEffectDate = num32.ToString() + num33.ToString().PadLeft(2, '0');
            TaxCardLogger.Debug(string.Format("发行有效期：{0} ,所处位置{1}", this._cardEffectDate, 4357 + auth_length + 30 + 1));
            string[] array7 = new string[10];
            array7[0] = ((char)data[4357 + auth_length + 30 + 3 + 1]).ToString();
            array7[1] = ((char)data[4357 + auth_length + 30 + 3 + 2]).ToString();
            array7[2] = ((char)data[4357 + auth_length + 30 + 3 + 3]).ToString();
            array7[3] = ((char)data[4357 + auth_length + 30 + 3 + 4]).ToString();
            array7[4] = "-";
            array7[5] = ((char)data[4357 + auth_length + 30 + 3 + 5]).ToString();
            array7[6] = ((char)data[4357 + auth_length + 30 + 3 + 6]).ToString();
            array7[7] = "-";
            array7[8] = ((char)data[4357 + auth_length + 30 + 3 + 7]).ToString();
            array7[9] = ((char)data[4357 + auth_length + 30 + 3 + 8]).ToString();
            string s5 = string.Concat(array7);
            try
            {
                this._cardBeginDate = DateTime.Parse(s5);
            }
            catch (Exception)
            {
                this._cardBeginDate = new DateTime(num32, num33, 1);
            }



            if (this._sqInfo.GetPZSQType("0") != null)
            {
                if (this.primaryRateAuthorize.TaxRateNoTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("0").TaxRate.Clear();
                    foreach (double rate in this.primaryRateAuthorize.TaxRateNoTax)
                    {
                        double num22 = (double)rate;
                        double num23 = num22;
                        TaxRateType taxRate = new TaxRateType
                        {
                            Rate = num23
                        };
                        this._sqInfo.GetPZSQType("0").TaxRate.Add(taxRate);
                    }
                }
                if (this.primaryRateAuthorize.TaxRateTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("0").TaxRate2.Clear();
                    foreach (double rate2 in this.primaryRateAuthorize.TaxRateTax)
                    {
                        double num24 = (double)rate2;
                        double num25 = num24;
                        TaxRateType taxRate2 = new TaxRateType
                        {
                            Rate = num25
                        };
                        this._sqInfo.GetPZSQType("0").TaxRate2.Add(taxRate2);
                    }
                }
            }
            if (this._sqInfo.GetPZSQType("2") != null)
            {
                if (this.secondaryRateAuthorize.TaxRateNoTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("2").TaxRate.Clear();
                    foreach (double rate3 in this.secondaryRateAuthorize.TaxRateNoTax)
                    {
                        double num26 = (double)rate3;
                        double num27 = num26;
                        TaxRateType taxRate3 = new TaxRateType
                        {
                            Rate = num27
                        };
                        this._sqInfo.GetPZSQType("2").TaxRate.Add(taxRate3);
                    }
                }
                if (this.secondaryRateAuthorize.TaxRateTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("2").TaxRate2.Clear();
                    foreach (double rate4 in this.secondaryRateAuthorize.TaxRateTax)
                    {
                        double num28 = (double)rate4;
                        double num29 = num28;
                        TaxRateType taxRate4 = new TaxRateType
                        {
                            Rate = num29
                        };
                        this._sqInfo.GetPZSQType("2").TaxRate2.Add(taxRate4);
                    }
                }
            }
        }//开卡数据处理
    }
}
