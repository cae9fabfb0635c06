/*
 * Reads the card's opening data buffer into TaxCard state by walking it at fixed byte offsets. The
 * parts, in order, are header fields near the start, a tagged block from byte 237 when that byte
 * is 0xAA, flag bytes from 4338 to 4350, and a length-prefixed limit block at 4355, followed by a
 * rate block and validity data whose positions shift with that block's length. Results go into
 * shared fields, chiefly _stateInfo, _sqInfo, primaryRateAuthorize, secondaryRateAuthorize and
 * extandParams. The order matters: _taxClock is read first because every cutoff check depends on
 * it, and the invoice-type entries built from the tagged block are later updated by the limit
 * block and finally given their rate lists.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.Fplx;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        /// <summary>
        /// Fills this instance from one buffer in a single pass. No index is checked except the
        /// 4096 cap on unknown tags, so the buffer must reach every fixed offset used; the last one
        /// is 4357 plus the limit block length plus 41. Fields that a given path does not write
        /// keep whatever value they held before the call, such as _corporation when its length byte
        /// is zero.
        /// </summary>
        private void ParseTaxCardData(byte[] data)
        {
            // Cleared up front so that a buffer without a tag 34 entry leaves no old tax code from
            // an earlier parse.
            _oldTaxCode = "";
            // The first byte carries an exponent offset by 46: a byte of 50 gives 4, which is
            // handed to CommonTool.ToPow10 for the invoice limit. A byte below 46 gives a negative
            // count.
            int limitDigits = data[0] - 46;
            TaxCardLogger.Info("jxkkcsh _stateInfo.InvLimit oragion:" + limitDigits.ToString());
            _stateInfo.InvLimit = CommonTool.ToPow10(limitDigits);
            TaxCardLogger.Info("jxkkcsh _stateInfo.InvLimit:" + BitConverter.ToString(data, 0, 2));
            // Only a byte above 32, the space character, is taken as the start of a 16-byte GBK
            // tax code; otherwise TaxCode keeps its prior value until it is set again further
            // down.
            if (data[2] > 32)
            {
                _stateInfo.TaxCode = Encoding.GetEncoding("GBK").GetString(data, 2, 16);
            }
            TaxCardLogger.Debug("解析开卡串237-237+1000：" + BitConverter.ToString(data, 237, 1000));
            // The tax clock is decoded from the bytes at offset 18 and the report date from offset
            // 32, both by CommonTool.AcqTaxDateTime. _taxClock drives every cutoff comparison
            // below.
            _taxClock = CommonTool.AcqTaxDateTime(data, 18, 7, 2);
            _repDate = CommonTool.AcqTaxDateTime(data, 32, 4, 2);
            // Offsets 40 to 44 are single status bytes copied as they are.
            _stateInfo.IsInvEmpty = data[40];
            _stateInfo.IsRepReached = data[41];
            _stateInfo.IsLockReached = data[42];
            _stateInfo.IsMainMachine = data[43];
            _stateInfo.IsWithChild = data[44];
            // The machine number takes byte 1 as the high byte and byte 45 as the low byte, so
            // bytes 1 and 2 give 1 * 256 + 2 = 258. The largest sum, 255 * 256 + 255, still fits a
            // ushort.
            ushort machineHigh = Convert.ToUInt16(data[1] * 256);
            _stateInfo.MachineNumber = Convert.ToUInt16((data[45] + machineHigh));
            // A nonzero main-machine byte forces _machine to 0 whatever the machine number is;
            // otherwise _machine copies the machine number.
            if (_stateInfo.IsMainMachine > 0)
            {
                _machine = 0;
            }
            else
            {
                _machine = _stateInfo.MachineNumber;
            }
            TaxCardLogger.Debug(string.Format("开启金税设备：是否主机{0}，开票机号{1}，开票机数量{2}", _stateInfo.IsMainMachine, _machine, _stateInfo.MachineNumber));

            // Byte 46 gives the length of the GBK corporation name that starts at byte 47; a zero
            // length leaves _corporation unchanged.
            int corporationLength = data[46];
            if (corporationLength > 0)
            {
                _corporation = Encoding.GetEncoding("GBK").GetString(data, 47, corporationLength).Trim();
            }
            TaxCardLogger.Info(string.Format("Size：{0}，_corporation{1}", corporationLength.ToString(), _corporation));
            // The last report date is built from the six single bytes at offsets 155 to 160,
            // passed separately.
            _lastRepDate = CommonTool.AcqTaxDateTime(data[155], data[156], data[157], data[158], data[159], data[160], 0);
            _stateInfo.CompanyType = data[161];
            _stateInfo.TutorialFlag = data[162];
            _stateInfo.BigAmountInvCount = data[163];
            _stateInfo.ushort_4 = data[164];
            _stateInfo.MajorVersion = data[165];
            _stateInfo.MinorVersion = data[166];
            // CompanyAuth is empty when byte 167 is zero, and otherwise the ten bytes from 167 in
            // the default encoding; corpAgentName is read from the same offset.
            _stateInfo.CompanyAuth = data[167] == 0 ? "" : Encoding.Default.GetString(data, 167, 10);
            this.corpAgentName = CommonTool.GetStingByteArray(data, 167);
            // corpAgentName is forced to exactly ten characters plus a trailing semicolon: longer
            // text is cut and shorter text is space-padded, so "ABC" becomes "ABC" followed by
            // seven spaces and ";".
            if (this.corpAgentName.Length > 10)
            {
                this.corpAgentName = this.corpAgentName.Substring(0, 10) + ";";
            }
            else
            {
                this.corpAgentName = this.corpAgentName.PadRight(10, ' ') + ";";
            }
            // Whatever the bytes at offset 2 gave, TaxCode ends this step holding the current
            // value of _taxCode.
            _stateInfo.TaxCode = _taxCode;
            string noTaxRates = "";
            string taxRates = "";
            byte[] noTaxRateData;
            // A first byte of 0xFF marks the field at 177 as empty; noTaxRates then stays empty
            // and only the cutoff rates below are added. Otherwise GetSortedTenthsString gets
            // everything from 177 to the end of the buffer and returns comma-separated text.
            if (data[177] != 0xFF)
            {
                noTaxRateData = CommonTool.GetSubArray(data, 177, data.Length - 177);
                noTaxRates = GetSortedTenthsString(noTaxRateData);
                TaxCardLogger.Info("=====专票不含税税率授权：" + noTaxRates);
            }
            byte[] taxRateData;
            // The field at 207, thirty bytes after the first, is handled the same way and fills
            // the second rate list.
            if (data[207] != 0xFF)
            {
                taxRateData = CommonTool.GetSubArray(data, 207, data.Length - 207);
                taxRates = GetSortedTenthsString(taxRateData);
            }
            TaxCardLogger.Info("=====专票含税税率授权：" + taxRates);
            primaryRateAuthorize.TaxRateNoTax.Clear();
            primaryRateAuthorize.TaxRateTax.Clear();
            // Each comma-separated item that parses as a double is a percentage and is stored as a
            // fraction, so "13" becomes 0.13. Items that fail to parse are dropped, including the
            // single empty item that an empty string splits into, so an absent field leaves the
            // list empty rather than holding a zero.
            string[] noTaxRateItems = noTaxRates.Split(',');
            foreach (string text in noTaxRateItems)
            {
                double rate = 0d;
                if (double.TryParse(text, out rate))
                {
                    primaryRateAuthorize.TaxRateNoTax.Add(rate / 100.0);
                }
            }
            string[] taxRateItems = taxRates.Split(',');
            foreach (string text in taxRateItems)
            {
                double rate = 0d;
                if (double.TryParse(text, out rate))
                {
                    primaryRateAuthorize.TaxRateTax.Add(rate / 100.0);
                }
            }
            // value and value2 are appended to the rate lists when the tax clock is on or after
            // the cutoff; value is reused for Electronic entries further down.
            double value = 0.05;
            double value2 = 0.015;
            var d2016_5_1 = new DateTime(2016, 5, 1);
            // TotalDays is zero or more when _taxClock is on or after d2016_5_1. In that case the
            // CEBTVisble entry of extandParams is set to "1", and otherwise to "0"; either way it
            // is added if absent and overwritten if present.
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
            // offset counts from byte 237 and is 1 right after the 0xAA marker. Each entry is a
            // tag byte at 237 + offset, a two-byte length read by BitConverter at 238 + offset and
            // a payload at 240 + offset, so moving past an entry means advancing by its length
            // plus 3.
            int offset = 0;
            // The whole tagged block, and everything taken from it, is processed only when byte
            // 237 is 0xAA; otherwise those fields keep their prior values. This covers the
            // invoice-type records from 4101, the PZSQType list and the _sqInfo text fields.
            if (data[237] == 170)//0xaa
            {
                offset++;
                string pzsqText = "";
                string hysq = "";
                string zgjgdmmc = "";
                string djkhzc = "";
                string pzhysq = "";
                string zppsq = "Y";
                string fxsjText = "";
                bool parsing = true;
                // The loop ends only through the unknown-tag path below, when an unrecognised tag
                // has a zero length or would run past byte 4096. Recognised tags just advance
                // offset and go round again.
                while (parsing)
                {
                    string tagText = string.Empty;
                    byte tag = data[237 + offset];
                    switch (tag)
                    {
                        // Tag 6 advances offset past the tag and length first, so its payload
                        // starts at 237 + offset rather than 240 + offset. A zero length moves on
                        // by those 3 bytes without reading anything.
                        case 6:
                            {
                                TaxCardLogger.Debug("========解析票种授权");
                                offset++;
                                ushort tagLength = BitConverter.ToUInt16(data, 237 + offset);
                                offset += 2;
                                if (tagLength > 0)
                                {
                                    // The checksum is the byte sum, wrapping at 256, of every
                                    // payload byte but the last, and it must equal that last byte.
                                    // On a mismatch the items are not read, but offset still moves
                                    // past the entry.
                                    byte checksum = 0;
                                    for (int l = 0; l < tagLength - 1; l++)
                                    {
                                        checksum += data[237 + offset + l];
                                    }
                                    if (checksum == data[237 + offset + tagLength - 1])
                                    {
                                        int itemOffset = 0;
                                        // Each item is a type byte, three six-byte amounts at +1,
                                        // +7 and +13, a rate count at +19 and six bytes per rate
                                        // from +20, so it spans 20 + 6 * rateCount bytes. Items
                                        // are written as
                                        // "type-amount-amount-amount-count-code-rate-...-" and
                                        // closed with a comma. The loop runs until the item offset
                                        // reaches the checksum byte.
                                        do
                                        {
                                            pzsqText = pzsqText + Convert.ToString(data[237 + offset + itemOffset]) + "-";
                                            // An eight-byte read is reduced modulo 2^48, which
                                            // keeps only its low 48 bits, and the result is an
                                            // amount in hundredths.
                                            ulong raw = BitConverter.ToUInt64(data, 238 + offset + itemOffset);
                                            ulong number = raw % 281474976710656uL;
                                            string amountText = number.ToString();
                                            // Padding to at least three digits keeps a digit
                                            // before the point: 7 becomes "007" and then "0.07",
                                            // while 123456 becomes "1234.56".
                                            while (amountText.Length < 3)
                                            {
                                                amountText = "0" + amountText;
                                            }
                                            pzsqText = pzsqText + amountText.Substring(0, amountText.Length - 2) + "." + amountText.Substring(amountText.Length - 2, 2) + "-";
                                            raw = BitConverter.ToUInt64(data, 244 + offset + itemOffset);
                                            number = raw % 281474976710656uL;
                                            amountText = number.ToString();
                                            while (amountText.Length < 3)
                                            {
                                                amountText = "0" + amountText;
                                            }
                                            pzsqText = pzsqText + amountText.Substring(0, amountText.Length - 2) + "." + amountText.Substring(amountText.Length - 2, 2) + "-";
                                            raw = BitConverter.ToUInt64(data, 250 + offset + itemOffset);
                                            number = raw % 281474976710656uL;
                                            amountText = number.ToString();
                                            while (amountText.Length < 3)
                                            {
                                                amountText = "0" + amountText;
                                            }
                                            pzsqText = pzsqText + amountText.Substring(0, amountText.Length - 2) + "." + amountText.Substring(amountText.Length - 2, 2) + "-";
                                            byte rateCount = data[256 + offset + itemOffset];
                                            pzsqText = pzsqText + Convert.ToString(data[256 + offset + itemOffset]) + "-";
                                            // Each rate entry holds two 24-bit values, each taken
                                            // from a four-byte read reduced modulo 2^24. The
                                            // first, at +0, is a code written as six zero-padded
                                            // digits by PadLeft2. The second, at +3, is a rate in
                                            // thousandths, so 13000 is written as "13.00".
                                            for (int m = 0; m < rateCount; m++)
                                            {
                                                uint rawRate = BitConverter.ToUInt32(data, 257 + offset + itemOffset + m * 6);
                                                number = rawRate % 16777216u;
                                                pzsqText = pzsqText + PadLeft2(number.ToString(), 6, '0') + "-";
                                                rawRate = BitConverter.ToUInt32(data, 257 + offset + itemOffset + m * 6 + 3);
                                                rawRate %= 16777216u;
                                                double rate = rawRate / 1000.0;
                                                pzsqText = pzsqText + rate.ToString("0.00") + "-";
                                            }
                                            pzsqText += ",";
                                            itemOffset += 20 + 6 * rateCount;
                                        }
                                        while (itemOffset < tagLength - 1);
                                    }
                                    // offset advances here only for a nonzero length, because the
                                    // tag and length bytes were already passed above.
                                    offset += tagLength;
                                }
                                break;
                            }
                        // The tag 7 payload opens with an industry count byte. Each entry then
                        // holds a 24-bit code, a name-length byte at +3 and the name text, so it
                        // takes 4 + nameLength bytes. hysq collects "code,name," pairs, with codes
                        // padded to six digits.
                        case 7:
                            {
                                TaxCardLogger.Debug("========解析行业授权，小规模使用");
                                ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);

                                if (tagLength > 0)
                                {
                                    byte checksum = 0;
                                    for (int k = 0; k < tagLength - 1; k++)
                                    {
                                        checksum += data[240 + offset + k];
                                    }
                                    if (checksum == data[240 + offset + tagLength - 1])
                                    {
                                        byte industryCount = data[240 + offset];
                                        int itemOffset = 0;
                                        for (int n = 0; n < industryCount; n++)
                                        {
                                            uint industryCode = BitConverter.ToUInt32(data, 241 + offset + itemOffset) % 16777216u;
                                            hysq = hysq + PadLeft2(industryCode.ToString(), 6, '0') + ",";
                                            byte nameLength = data[244 + offset + itemOffset];
                                            hysq = hysq + Encoding.Default.GetString(data, 245 + offset + itemOffset, nameLength) + ",";
                                            itemOffset = itemOffset + 4 + nameLength;
                                        }
                                    }
                                }
                                // The entry is skipped by its length plus 3 even when the length
                                // is zero or the checksum fails.
                                offset = offset + tagLength + 3;
                                break;
                            }
                        // Tags other than 6 and 7 reach this nested switch. A matched case uses
                        // continue to go straight to the next entry, which skips the unknown-tag
                        // handling after the switch.
                        default:
                            {
                                
                                switch (tag)
                                {
                                    case 28:
                                        {
                                            TaxCardLogger.Debug("========解析主管机关代码、名称");
                                            ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);
                                            // The code is the low 40 bits of an eight-byte read,
                                            // that is five bytes, and the name follows it over the
                                            // rest of the length. zgjgdmmc ends as "code,name".
                                            ulong rawCode = BitConverter.ToUInt64(data, 240 + offset);
                                            string oldValue2 = zgjgdmmc;
                                            ulong authorityCode = rawCode % 1099511627776uL;
                                            zgjgdmmc = oldValue2 + authorityCode.ToString() + ",";
                                            tagText = Encoding.Default.GetString(data, 245 + offset, tagLength - 5).Trim();
                                            zgjgdmmc += tagText;
                                            offset = offset + tagLength + 3;
                                            continue;
                                        }
                                    // Tag 29's whole payload is taken as trimmed text and appended
                                    // to djkhzc.
                                    case 29:
                                        {
                                            TaxCardLogger.Debug("========解析工商登记号、开户银行、开户帐号、注册地址");
                                            ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);
                                            tagText = Encoding.Default.GetString(data, 240 + offset, tagLength).Trim();
                                            djkhzc += tagText;
                                            offset = offset + tagLength + 3;
                                            continue;
                                        }
                                    // Tag 30 uses the same checksum rule as tag 6. Each item is a
                                    // type byte and a pair count, followed for each pair by a
                                    // length-prefixed code and a length-prefixed name. Items are
                                    // written as "type-count-code-name-...-" and closed with a
                                    // comma.
                                    case 30:
                                        {
                                            TaxCardLogger.Debug("========解析票种行业授权，小规模使用");
                                            ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);
                                            if (tagLength > 0)
                                            {
                                                byte checksum = 0;
                                                for (int k = 0; k < tagLength - 1; k++)
                                                {
                                                    checksum += data[240 + offset + k];
                                                }
                                                if (checksum == data[240 + offset + tagLength - 1])
                                                {
                                                    int itemOffset = 0;
                                                    do
                                                    {
                                                        pzhysq = pzhysq + data[240 + offset + itemOffset] + "-";
                                                        itemOffset++;
                                                        byte pairCount = data[240 + offset + itemOffset];
                                                        pzhysq = pzhysq + pairCount + "-";
                                                        itemOffset++;
                                                        for (int pair = 0; pair < (int)pairCount; pair++)
                                                        {
                                                            byte codeLength = data[240 + offset + itemOffset];
                                                            itemOffset++;
                                                            pzhysq = pzhysq + Encoding.Default.GetString(data, 240 + offset + itemOffset, codeLength) + "-";
                                                            itemOffset += codeLength;
                                                            byte nameLength = data[240 + offset + itemOffset];
                                                            itemOffset++;
                                                            pzhysq = pzhysq + Encoding.Default.GetString(data, 240 + offset + itemOffset, nameLength) + "-";
                                                            itemOffset += nameLength;
                                                        }
                                                        pzhysq += ",";
                                                    }
                                                    while (itemOffset < tagLength - 1);
                                                }
                                            }
                                            offset = offset + tagLength + 3;
                                            continue;
                                        }
                                    // Tag 31 decodes everything from the payload start to the end
                                    // of the buffer, trims it, and keeps the first tagLength
                                    // characters as zppsq; without this tag zppsq stays "Y".
                                    case 31:
                                        {
                                            TaxCardLogger.Debug("========解析增值税专普票授权");
                                            ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);
                                            tagText = Encoding.Default.GetString(data, 240 + offset, data.Length - 240 - offset).Trim();
                                            zppsq = tagText.Substring(0, tagLength);
                                            offset = offset + tagLength + 3;
                                            continue;
                                        }
                                    // Tag 33, like tag 6, advances offset past its header first.
                                    // The payload holds up to six nine-byte records, each a type
                                    // byte and eight GBK characters. fxsjText joins them as
                                    // "type-text" separated by semicolons, and types 12, 51, 41
                                    // and 42 also fill their own fields.
                                    case 33:
                                        {
                                            TaxCardLogger.Debug("========解析新增机动车发票、电子发票、增值税普通发票（卷式）发行时间（年月日）");
                                            offset++;
                                            ushort tagLength = BitConverter.ToUInt16(data, 237 + offset);
                                            offset += 2;
                                            // A zero length has already been passed by the three
                                            // header bytes, so the loop simply moves on to the
                                            // next entry.
                                            if (tagLength <= 0)
                                            {
                                                continue;
                                            }
                                            for (int item = 0; item < 6; item++)
                                            {
                                                // A record is read only while its start lies inside
                                                // the payload: a length of 18 reads records 0 and 1
                                                // and stops at record 2.
                                                if (item * 9 >= tagLength)
                                                {
                                                    break;
                                                }
                                                if (!string.Empty.Equals(fxsjText))
                                                {
                                                    fxsjText += ";";
                                                }
                                                fxsjText = fxsjText + data[237 + offset + item * 9] + "-" + Encoding.GetEncoding("GBK").GetString(data, 237 + offset + item * 9 + 1, 8);
                                                if (data[237 + offset + item * 9] == 12)
                                                {
                                                    this._fxsjjdc = Encoding.GetEncoding("GBK").GetString(data, 237 + offset + item * 9 + 1, 8);
                                                }
                                                if (data[237 + offset + item * 9] == 51)
                                                {
                                                    this._fxsjdz = Encoding.GetEncoding("GBK").GetString(data, 237 + offset + item * 9 + 1, 8);
                                                }
                                                if (data[237 + offset + item * 9] == 41)
                                                {
                                                    this._fxsjjt = Encoding.GetEncoding("GBK").GetString(data, 237 + offset + item * 9 + 1, 8);
                                                }
                                                if (data[237 + offset + item * 9] == 42)
                                                {
                                                    this._fxsjesc = Encoding.GetEncoding("GBK").GetString(data, 237 + offset + item * 9 + 1, 8);
                                                }
                                            }
                                            offset += tagLength;
                                            TaxCardLogger.Debug("机动车发票、电子发票、增值税普通发票（卷式）发行时间type21：" + fxsjText + "二手车：" + this._fxsjesc.ToString());
                                            continue;
                                        }
                                    // Tag 34's trimmed payload becomes _oldTaxCode, which was
                                    // reset at the start of the method.
                                    case 34:
                                        {
                                            TaxCardLogger.Debug("========解析旧税号标志");
                                            ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);
                                            tagText = Encoding.Default.GetString(data, 240 + offset, tagLength).Trim();
                                            _oldTaxCode = tagText;
                                            offset = offset + tagLength + 3;
                                            continue;
                                        }
                                    // Tag 36 text is split on '@' into the four CPY fields of
                                    // _sqInfo only when it holds exactly three '@' signs; any
                                    // other count leaves those fields unchanged.
                                    case 36:
                                        {
                                            ushort tagLength = BitConverter.ToUInt16(data, 238 + offset);
                                            tagText = Encoding.Default.GetString(data, 240 + offset, tagLength).Trim();
                                            TaxCardLogger.Debug("========成品油企业相关日期:" + tagText);
                                            string s1 = "成品油日期中@数：";
                                            int count = System.Text.RegularExpressions.Regex.Matches(tagText, "@").Count;
                                            TaxCardLogger.Debug(s1 + count.ToString());
                                            if (!string.IsNullOrWhiteSpace(tagText) && System.Text.RegularExpressions.Regex.Matches(tagText, "@").Count == 3)
                                            {
                                                string[] temp = tagText.Split('@');
                                                _sqInfo.CPYQYSJ = temp[0];
                                                _sqInfo.CPYJZSJ = temp[1];
                                                _sqInfo.CPYBMDQYSJ = temp[2];
                                                _sqInfo.CPYBMDJZSJ = temp[3];
                                            }
                                            offset = offset + tagLength + 3;
                                            continue;
                                        }
                                }
                                // An unknown tag is skipped by its length plus 3. A zero length,
                                // or a skip that would end past offset 4096, sets parsing to false
                                // instead, and these are the only ways out of the loop.
                                ushort unknownLength = BitConverter.ToUInt16(data, 238 + offset);
                                if (unknownLength == 0)
                                {
                                    TaxCardLogger.Debug("========解析不识别的关键字,数据非法，跳出解析");
                                    parsing = false;
                                }
                                else if (offset + (int)unknownLength + 3 > 4096)
                                {
                                    TaxCardLogger.Debug("========解析不识别的关键字,数据非法，跳出解析");
                                    parsing = false;
                                }
                                else
                                {
                                    string message = "========解析不识别的关键字,跳过长度：";
                                    int skipLength = unknownLength + 3;
                                    TaxCardLogger.Debug(message + skipLength.ToString());
                                    offset = offset + unknownLength + 3;
                                }
                                break;
                            }
                    }
                }
                // Bytes 4096 and 4097 are kept as one-character strings and stored in _sqInfo
                // after the invoice-type entries are built.
                string fxbz = Encoding.Default.GetString(data, 4096, 1);
                string dhybz = Encoding.Default.GetString(data, 4097, 1);
                // The region code is three bytes in lowercase hex: the first is written without
                // padding and the next two are padded to two digits. So 0x11, 0x01, 0x0A gives
                // "11010a", and a first byte of 0x05 gives a leading "5".
                this._regionCode = Convert.ToString(data[4098], 16);
                string regionPart = Convert.ToString(data[4099], 16);
                if (regionPart.Length == 1)
                {
                    regionPart = "0" + regionPart;
                }
                this._regionCode += regionPart;
                regionPart = Convert.ToString(data[4100], 16);
                if (regionPart.Length == 1)
                {
                    regionPart = "0" + regionPart;
                }
                this._regionCode += regionPart;
                // The 208 bytes copied from offset 4101 hold eight records of 26 bytes each.
                byte[] invTypeData = new byte[208];
                for (int index = 0; index < 208; index++)
                {
                    invTypeData[index] = data[index + 4101];
                }
                TaxCardLogger.Debug("===========================26*8字节的货运票和机动车票的相关信息开始========================");
                TaxCardLogger.Debug(BitConverter.ToString(invTypeData));
                TaxCardLogger.Debug("===========================26*8字节的货运票和机动车票的相关信息结束============================");
                // InvTypeInfo is cleared before the records are read, so afterwards it holds only
                // what this buffer supplies; only records whose first byte is 11, 12, 51, 41 or 42
                // are added.
                this._stateInfo.InvTypeInfo.Clear();
                TaxCardLogger.Debug("清除26*8字节授权信息");
                for (int record = 0; record < 8; record++)
                {
                    int recordOffset = record * 26;
                    int recordType = invTypeData[recordOffset];
                    if (recordType == 11 || recordType == 12 || recordType == 51 || recordType == 41 || recordType == 42)
                    {
                        TaxCardLogger.Debug("新加类型：" + recordType.ToString());
                        InvTypeInfo invTypeInfo = default(InvTypeInfo);
                        invTypeInfo.InvType = invTypeData[recordOffset];
                        invTypeInfo.IsRepTime = invTypeData[recordOffset + 1];
                        invTypeInfo.IsLockTime = invTypeData[recordOffset + 2];
                        invTypeInfo.ushort_0 = invTypeData[recordOffset + 3];
                        invTypeInfo.ushort_1 = invTypeData[recordOffset + 4];
                        invTypeInfo.ICBuyInv = invTypeData[recordOffset + 5];
                        invTypeInfo.ICRetInv = invTypeData[recordOffset + 6];
                        invTypeInfo.Reserve = invTypeData[recordOffset + 7];
                        // Each date byte is written as its two-digit uppercase hex text, so bytes
                        // 0x12, 0x34, 0x56, 0x78, 0x90, 0x12 from +8 give "1234-56-78 90:12". The
                        // next report date uses the four bytes from +14 and the locked date the
                        // four bytes from +18, both without a time.
                        invTypeInfo.LastRepDate = BitConverter.ToString(invTypeData, recordOffset + 8, 1) + BitConverter.ToString(invTypeData, recordOffset + 8 + 1, 1) + "-" + BitConverter.ToString(invTypeData, recordOffset + 8 + 2, 1) + "-" + BitConverter.ToString(invTypeData, recordOffset + 8 + 3, 1) + " " + BitConverter.ToString(invTypeData, recordOffset + 8 + 4, 1) + ":" + BitConverter.ToString(invTypeData, recordOffset + 8 + 5, 1);
                        invTypeInfo.NextRepDate = BitConverter.ToString(invTypeData, recordOffset + 8 + 6, 1) + BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 1, 1) + "-" + BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 2, 1) + "-" + BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 3, 1);
                        invTypeInfo.LockedDate = BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 4, 1) + BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 4 + 1, 1) + "-" + BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 4 + 2, 1) + "-" + BitConverter.ToString(invTypeData, recordOffset + 8 + 6 + 4 + 3, 1);
                        // The last four bytes of the record, +22 to +25, are copied as single
                        // values.
                        invTypeInfo.ushort_2 = invTypeData[recordOffset + 8 + 6 + 4 + 4];
                        invTypeInfo.ushort_3 = invTypeData[recordOffset + 8 + 6 + 4 + 4 + 1];
                        invTypeInfo.ushort_4 = invTypeData[recordOffset + 8 + 6 + 4 + 4 + 1 + 1];
                        invTypeInfo.ushort_5 = invTypeData[recordOffset + 8 + 6 + 4 + 4 + 1 + 1 + 1];
                        _stateInfo.InvTypeInfo.Add(invTypeInfo);
                        TaxCardLogger.Debug(string.Format("开卡状态：票种类别{0}，上个抄税日{1},下个抄税日{2}，锁死日{3}", new object[]{
									recordType,
									invTypeInfo.LastRepDate,
									invTypeInfo.NextRepDate,
									invTypeInfo.LockedDate
								}));
                    }
                }
                // These two lookups only feed the log lines that follow them.
                var goodinfo = _stateInfo.GetInvTypeInfo(InvoiceType.transportation);
                TaxCardLogger.Debug(string.Format("货运开卡状态：上个抄税日{0},下个抄税日{1}，锁死日{2}", goodinfo.LastRepDate, goodinfo.NextRepDate, goodinfo.LockedDate));
                var carinfo = _stateInfo.GetInvTypeInfo(InvoiceType.vehiclesales);
                TaxCardLogger.Debug(string.Format("机动车开卡状态：上个抄税日{0},下个抄税日{1}，锁死日{2}", carinfo.LastRepDate, carinfo.NextRepDate, carinfo.LockedDate));

                TaxCardLogger.Debug("票种授权type6：" + pzsqText);
                // The list is cleared here, so its entries come only from the tag 6 text; the
                // limit block at 4355 later updates or extends them.
                this._sqInfo.PZSQType.Clear();
                if (!string.IsNullOrEmpty(pzsqText))
                {
                    var splitstr = pzsqText.Split(',');
                    if (splitstr.Length > 0)
                    {
                        foreach (var item in splitstr)
                        {
                            if (string.IsNullOrEmpty(item.Trim()))
                            {
                                continue;
                            }
                            var pzsq = new PZSQType();
                            // After the split, index 0 is the type code, indexes 1 to 3 are the
                            // three amounts and index 4 is the rate count. Each rate then takes
                            // two items, the code at 5 + i * 2 and the rate at 6 + i * 2. The
                            // trailing "-" leaves an empty last item that is never read.
                            string[] arrValue = item.Split('-');//{票种}-[{票面额}-{月总金额}-{红票金额}-授权几个税率]
                            if (arrValue.Length <= 0)
                            {
                                continue;
                            }
                            // Type codes map to the InvoiceType members shown, and any other code
                            // becomes bk1.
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

                            // Each rate is divided by 100 and rounded through "F04" text, so
                            // "13.00" becomes "0.1300" and is stored as 0.13.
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
                            // An Electronic entry also gets the rate in value when the tax clock
                            // is on or after the cutoff.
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

                this._sqInfo.HYSQ = hysq;
                this._sqInfo.ZGJGDMMC = zgjgdmmc;
                this._sqInfo.DJKHZC = djkhzc;
                this._sqInfo.PZHYSQ = pzhysq;
                this._sqInfo.ZPPSQ = zppsq;
                this._sqInfo.FXBZ = fxbz;
                this._sqInfo.DHYBZ = dhybz;
            }
            // From here on the code runs whether or not the tagged block was present. Bytes 4338
            // to 4350 are fixed single-byte flags.
            this._sqInfo.NSRXZ = Convert.ToString(data[4338]);
            this._sqInfo.HYLX = Encoding.ASCII.GetString(data, 4339, 10);
            // HYLX takes ten ASCII bytes from 4339, and ISTDQY is true only when the first of them
            // is "1".
            if (Encoding.ASCII.GetString(data, 4339, 1) == "1")
            {
                this._sqInfo.ISTDQY = true;
            }
            else
            {
                this._sqInfo.ISTDQY = false;
            }

            // The byte at 4340 is remapped: "2" becomes "0", "3" becomes "1", and any other
            // character is kept as it is.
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
            // ISTLQY is true exactly when the byte at 4349 is "1" or "2".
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
            // LXKPTIME is a four-byte value read by BitConverter from 4351; it ends at 4354, just
            // before the limit block's length.
            this._sqInfo.LXKPTIME = BitConverter.ToUInt32(data, 4351);
            string invStr = string.Empty;
            // The limit block starts with a two-byte length at 4355. j indexes from 4355, so the
            // first entry begins at 4357 when j is 2, and the code places the following rate block
            // at 4357 + auth_length.
            ushort auth_length = BitConverter.ToUInt16(data, 4355);
            int j = 2;
            // Each entry is a type byte, a six-byte amount at +1, another at +13 and a length byte
            // at +19, followed by that many extra bytes, so it spans 20 + length bytes. A zero
            // auth_length skips the loop.
            if (auth_length > 0)
            {
                do
                {
                    invStr = Convert.ToString(data[4355 + j]);
                    // An existing entry for the type, such as one built from tag 6, is updated in
                    // place. Only a type without an entry is created and added, with the same code
                    // mapping as above.
                    PZSQType pzsq_data = _sqInfo.GetPZSQType(invStr);
                    bool isNew = false;
                    if (pzsq_data == null)
                    {
                        isNew = true;
                        pzsq_data = new PZSQType();
                        int invTypeCode = Convert.ToInt32(invStr);
                        if (invTypeCode == 0)
                        {
                            pzsq_data.invType = InvoiceType.special;
                        }
                        else if (invTypeCode == 2)
                        {
                            pzsq_data.invType = InvoiceType.common;
                        }
                        else if (invTypeCode == 11)
                        {
                            pzsq_data.invType = InvoiceType.transportation;
                        }
                        else if (invTypeCode == 12)
                        {
                            pzsq_data.invType = InvoiceType.vehiclesales;
                        }
                        else if (invTypeCode == 51)
                        {
                            pzsq_data.invType = InvoiceType.Electronic;
                        }
                        else if (invTypeCode == 41)
                        {
                            pzsq_data.invType = InvoiceType.volticket;
                        }
                        else if (invTypeCode == 42)
                        {
                            pzsq_data.invType = InvoiceType.secondhandcar;
                        }
                        else
                        {
                            pzsq_data.invType = InvoiceType.bk1;
                        }
                    }
                    // Both amounts use the same low-48-bit hundredths decoding as tag 6. The first
                    // replaces InvAmountLimit and the second sets OffLineAmoutLimit.
                    ulong raw = BitConverter.ToUInt64(data, 4356 + j);
                    ulong limit = raw % 281474976710656uL;
                    string limitText = limit.ToString();
                    while (limitText.Length < 3)
                    {
                        limitText = "0" + limitText;
                    }
                    pzsq_data.InvAmountLimit = Convert.ToDouble(limitText.Substring(0, limitText.Length - 2) + "." + limitText.Substring(limitText.Length - 2, 2));

                    raw = BitConverter.ToUInt64(data, 4368 + j);
                    limit = raw % 281474976710656uL;
                    limitText = limit.ToString();
                    while (limitText.Length < 3)
                    {
                        limitText = "0" + limitText;
                    }

                    pzsq_data.OffLineAmoutLimit = Convert.ToDouble(limitText.Substring(0, limitText.Length - 2) + "." + limitText.Substring(limitText.Length - 2, 2));

                    byte length = data[4374 + j];
                    TaxCardLogger.Debug(string.Format("=====票种新增授权 4096 + 227 + 32，票种：{0}，InvAmountLimit：{1}，MonthAmountLimit：{2}，OffLineAmoutLimit：{3}", pzsq_data.invType, pzsq_data.InvAmountLimit, pzsq_data.MonthAmountLimit, pzsq_data.OffLineAmoutLimit));
                    if (isNew)
                    {
                        _sqInfo.PZSQType.Add(pzsq_data);
                    }
                    j = j + 20 + length;
                } while (j < auth_length - 1);
            }

            // The second rate block is read only when QYLX.ISPTFP is true and its first byte is
            // not 0xFF. The length passed to GetSubArray, data.Length - 4096 - 229 - 32 -
            // auth_length, equals data.Length - (4357 + auth_length), so it covers the rest of the
            // buffer. rateAuthLength is only logged.
            if (QYLX.ISPTFP && data[4357 + auth_length] != 0xFF)
            {
                ushort rateAuthLength = Convert.ToUInt16(data[4357 + auth_length]);
                TaxCardLogger.Debug(string.Format("税率授权数据长度：{0} ,所处位置{1}", rateAuthLength, 4357 + auth_length));
                byte[] rateAuthData = CommonTool.GetSubArray(data, 4357 + auth_length, data.Length - 4096 - 229 - 32 - auth_length);
                string rateAuthString = GetSortedTenthsString(rateAuthData);
                TaxCardLogger.Info("普票不含税税率授权：" + rateAuthString);
                // The secondary lists are cleared and refilled like the primary ones, with
                // percentages divided by 100. After the cutoff, value is added to the no-tax list
                // and value2 to the tax list. When this block is skipped, both lists keep their
                // earlier contents.
                string[] rateAuths = rateAuthString.Split(',');
                secondaryRateAuthorize.TaxRateNoTax.Clear();
                secondaryRateAuthorize.TaxRateTax.Clear();
                foreach (string text in rateAuths)
                {
                    double rate = 0d;
                    if (double.TryParse(text, out rate))
                    {
                        secondaryRateAuthorize.TaxRateNoTax.Add(rate / 100.0);
                    }
                }
                var ts = _taxClock.Subtract(d2016_5_1);
                if (ts.TotalDays >= 0.0)
                {
                    secondaryRateAuthorize.TaxRateNoTax.Add(value);
                    secondaryRateAuthorize.TaxRateTax.Add(value2);
                }
            }
            // The cipher version lies 30 bytes past the start of the rate block, the same spacing
            // as the rate fields at 177 and 207, and the validity data follows it.
            this._cipherVersion = Convert.ToString(data[4357 + auth_length + 30]);
            TaxCardLogger.Debug(string.Format("加密版本号：{0} ,所处位置{1}", this._cipherVersion, 4357 + auth_length + 30));
            // The validity month is a two-byte year at +31 and a month byte at +33, so year 1234
            // with month 7 gives "123407".
            ushort effectYear = BitConverter.ToUInt16(data, 4357 + auth_length + 30 + 1);
            ushort effectMonth = Convert.ToUInt16(data[4357 + auth_length + 30 + 3]);
            this._cardEffectDate = effectYear.ToString() + effectMonth.ToString().PadLeft(2, '0');
            TaxCardLogger.Debug(string.Format("发行有效期：{0} ,所处位置{1}", this._cardEffectDate, 4357 + auth_length + 30 + 1));
            // The eight bytes from +34 are taken as characters and laid out as "yyyy-MM-dd", with
            // dashes inserted after the fourth and the sixth.
            string[] beginDateChars = new string[10];
            beginDateChars[0] = ((char)data[4357 + auth_length + 30 + 3 + 1]).ToString();
            beginDateChars[1] = ((char)data[4357 + auth_length + 30 + 3 + 2]).ToString();
            beginDateChars[2] = ((char)data[4357 + auth_length + 30 + 3 + 3]).ToString();
            beginDateChars[3] = ((char)data[4357 + auth_length + 30 + 3 + 4]).ToString();
            beginDateChars[4] = "-";
            beginDateChars[5] = ((char)data[4357 + auth_length + 30 + 3 + 5]).ToString();
            beginDateChars[6] = ((char)data[4357 + auth_length + 30 + 3 + 6]).ToString();
            beginDateChars[7] = "-";
            beginDateChars[8] = ((char)data[4357 + auth_length + 30 + 3 + 7]).ToString();
            beginDateChars[9] = ((char)data[4357 + auth_length + 30 + 3 + 8]).ToString();
            string beginDateText = string.Concat(beginDateChars);
            // When that text does not parse as a date, the begin date falls back to the first day
            // of the validity month.
            try
            {
                this._cardBeginDate = DateTime.Parse(beginDateText);
            }
            catch (Exception)
            {
                this._cardBeginDate = new DateTime(effectYear, effectMonth, 1);
            }



            // The last step copies the rate lists into the type "0" entry: TaxRate from
            // primaryRateAuthorize.TaxRateNoTax and TaxRate2 from TaxRateTax. Each list replaces
            // its target only when it is non-empty, so an empty list leaves rates set earlier,
            // such as those from tag 6, in place.
            if (this._sqInfo.GetPZSQType("0") != null)
            {
                if (this.primaryRateAuthorize.TaxRateNoTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("0").TaxRate.Clear();
                    foreach (double rate in this.primaryRateAuthorize.TaxRateNoTax)
                    {
                        TaxRateType taxRate = new TaxRateType
                        {
                            Rate = rate
                        };
                        this._sqInfo.GetPZSQType("0").TaxRate.Add(taxRate);
                    }
                }
                if (this.primaryRateAuthorize.TaxRateTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("0").TaxRate2.Clear();
                    foreach (double rate2 in this.primaryRateAuthorize.TaxRateTax)
                    {
                        TaxRateType taxRate2 = new TaxRateType
                        {
                            Rate = rate2
                        };
                        this._sqInfo.GetPZSQType("0").TaxRate2.Add(taxRate2);
                    }
                }
            }
            // The type "2" entry gets the secondary lists by the same rule, each replacing its
            // target only when non-empty.
            if (this._sqInfo.GetPZSQType("2") != null)
            {
                if (this.secondaryRateAuthorize.TaxRateNoTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("2").TaxRate.Clear();
                    foreach (double rate3 in this.secondaryRateAuthorize.TaxRateNoTax)
                    {
                        TaxRateType taxRate3 = new TaxRateType
                        {
                            Rate = rate3
                        };
                        this._sqInfo.GetPZSQType("2").TaxRate.Add(taxRate3);
                    }
                }
                if (this.secondaryRateAuthorize.TaxRateTax.Count > 0)
                {
                    this._sqInfo.GetPZSQType("2").TaxRate2.Clear();
                    foreach (double rate4 in this.secondaryRateAuthorize.TaxRateTax)
                    {
                        TaxRateType taxRate4 = new TaxRateType
                        {
                            Rate = rate4
                        };
                        this._sqInfo.GetPZSQType("2").TaxRate2.Add(taxRate4);
                    }
                }
            }
        }//开卡数据处理
    }
}
