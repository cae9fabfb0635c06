/*
 * Reads and manages invoice stock on the tax card and decodes the invoice records the card
 * returns. Each public method builds a command packet with BuildCommandBuffer from a major and
 * minor command number and string parameters, then patches binary fields at fixed offsets from
 * 1000 upward. It sends the packet with ReadTaxCardIntoBuffer and stores the code in _retCode, and
 * most methods then parse the shared responseBuffer. ParseInvDetail decodes whatever record the
 * previous read left in responseBuffer and checks RetCode, so it must run straight after that
 * read. InvRead, InvReclaim and ReadFJNewInv snapshot _invVolumeAppList through GetInvStock before
 * and after their command and return only the volumes that appeared.
 */
using StockCrypto;
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Windows.Forms;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        /// <summary>
        /// Decodes the invoice record left in responseBuffer by the preceding read. When RetCode is
        /// non-zero it returns a detail whose only set field is a one-byte OldTypeCode.
        /// withExtraData turns on the trailing block: original-invoice text, long-list payload,
        /// cipher text, check code, signature, index, upload flag, cancellation time and sequence
        /// number.
        /// </summary>
        private InvDetail ParseInvDetail(bool withExtraData)
        {
            InvDetail invDetail;
            try
            {
                TaxCardLogger.Debug("=============================================================解析发票明细数据开始");
                InvDetail invDetail2 = new InvDetail();
                if (RetCode == 0)
                {
                    // Bit 0x10 of byte 0 gives the sign and 100 gives the scale. A raw 12345 reads
                    // as 123.45 with the bit set and as -123.45 without it. Tax uses the same
                    // divisor.
                    double num = ((responseBuffer[0] & 0x10) > 0) ? 100.0 : -100.0;
                    invDetail2.SaleTaxCode = TaxCode;
                    // Byte 0 packs several fields: the cancel test compares the whole byte with
                    // 0x50, bit 0x10 is the sign, and the low nibble is TaxClass.
                    invDetail2.CancelFlag = responseBuffer[0] < 0x50;
                    // Bytes 1–4 are read little-endian and the top four bits are masked off,
                    // leaving 28 bits. Those masked bits are the high nibble of byte 4, which Tax
                    // reuses below.
                    invDetail2.InvNo = BitConverter.ToUInt32(responseBuffer, 1) & 0xfffffff;
                    invDetail2.TaxClass = responseBuffer[0] & 15;
                    invDetail2.Amount = 0.0;
                    // Bytes 5–9 form a 40-bit little-endian integer: byte 9 is shifted in first,
                    // so it ends up most significant. With byte 5 = 0x39, byte 6 = 0x30 and the
                    // rest zero, the sum is 12345, which reads as ±123.45 after the division.
                    for (int i = 0; i < 5; i++)
                    {
                        invDetail2.Amount = (invDetail2.Amount * 256.0) + responseBuffer[9 - i];
                    }
                    invDetail2.Amount /= num;
                    // Fuel tax cards carry one more decimal place in the amount, so the value is
                    // divided by 10 again. Tax is not scaled this way.
                    if (cardType == CTaxCardType.tctFuelTax)
                    {
                        invDetail2.Amount /= 10.0;
                    }
                    invDetail2.Tax = 0.0;
                    // The seed joins the high nibble of byte 4 (kept at its 0xF0 place) with the
                    // high nibble of byte 16. The four loop steps then shift it above bytes 10–13,
                    // which are read little-endian. Byte 16's low nibble is the month, read below.
                    invDetail2.Tax = (responseBuffer[4] & 240) + (responseBuffer[0x10] >> 4);
                    for (int i = 0; i < 4; i++)
                    {
                        invDetail2.Tax = (invDetail2.Tax * 256.0) + responseBuffer[13 - i];
                    }
                    invDetail2.Tax /= num;
                    try
                    {
                        int year = 0;
                        // The year is the decimal text of byte 14 followed by that of byte 15 in two
                        // digits, so 20 and 15 read as 2015 and 20 and 5 as 2005. An impossible date
                        // throws, the exception is swallowed, and Date keeps its default.
                        int.TryParse(string.Format("{0}{1:00}", responseBuffer[14], responseBuffer[15]), out year);
                        // The month comes only from the low nibble of byte 16, because its high
                        // nibble belongs to Tax. The day is byte 17.
                        int month = responseBuffer[0x10] & 15;
                        int day = responseBuffer[0x11];
                        TaxCardLogger.Debug(string.Format("开票日期：年{0}{1},月{2},日{3}", new Object[] { responseBuffer[14], responseBuffer[15], responseBuffer[0x10] & 15, responseBuffer[0x11] }));
                        invDetail2.Date = new DateTime(year, month, day);
                    }
                    catch (Exception)
                    {
                    }
                    // Every offset from the invoice-code field onward is shifted by five bytes.
                    // For example, 0x21 + 5 = 38 and 0x37 + 5 = 60.
                    int num2 = 5;
                    // The buyer tax code is 20 GBK bytes starting at byte 18. Trim does not remove
                    // NUL characters, so the next step cuts the text at the first NUL.
                    string str = Encoding.GetEncoding("GBK").GetString(responseBuffer, 0x12, 20).Trim();
                    if (str.IndexOf('\0') > -1)
                    {
                        str = str.Substring(0, str.IndexOf('\0'));
                    }
                    // A buyer code starting with this digit run is replaced by fifteen zeros
                    // whatever follows it.
                    if (str.StartsWith("000000123456789"))
                    {
                        str = new string('0', 15);
                    }
                    invDetail2.BuyTaxCode = str;
                    // When both top bits of byte 39, the first byte of the packed form, are set,
                    // the invoice code is packed and BuildInvoiceCode decodes bytes 39–48.
                    // Otherwise bytes 38–47 are read as plain text.
                    if ((responseBuffer[0x22 + num2] & 0xc0) != 0xc0)
                    {
                        invDetail2.TypeCode = System.Text.Encoding.Default.GetString(responseBuffer, 0x21 + num2, 10);
                    }
                    else
                    {
                        byte[] buffer = new byte[10];
                        for (int i = 0; i < 10; i++)
                        {
                            buffer[i] = responseBuffer[0x22 + num2 + i];
                        }
                        invDetail2.TypeCode = BuildInvoiceCode(buffer);
                    }
                    // The comparison relies on the order of the enum: only card types at or after
                    // tctVATTaxEncrypt have a meaningful type byte at 64.
                    if (cardType >= CTaxCardType.tctVATTaxEncrypt)
                    {
                        invDetail2.InvType = responseBuffer[0x40];
                    }
                    else
                    {
                        invDetail2.InvType = 0;
                    }
                    TaxCardLogger.Debug(string.Format(">>>>>>>>>>>>>>>>发票读取：发票代码{0}，发票号码{1}，金额{2}，税额{3}", new Object[] { invDetail2.TypeCode, invDetail2.InvNo, invDetail2.Amount, invDetail2.Tax }));
                    TaxCardLogger.Debug(">>>>>>>>>>>>>>>>发票读取前30字节：" + System.BitConverter.ToString(responseBuffer, 0, 0x1e));
                    // ClientNum is bytes 55–56. InvRepPeriod and OldInvNo both start at byte 60:
                    // the first reads two bytes, the second four.
                    invDetail2.ClientNum = BitConverter.ToUInt16(responseBuffer, 0x37);
                    invDetail2.InvRepPeriod = BitConverter.ToUInt16(responseBuffer, 0x37 + num2);
                    // The 12 bytes at 48–59 hold the original invoice code text. When their first
                    // byte is 0x4C, they are read below as a header for a long payload instead.
                    invDetail2.OldTypeCode = CommonTool.GetSubArray(responseBuffer, 0x2b + num2, 12);
                    invDetail2.OldInvNo = BitConverter.ToUInt32(responseBuffer, 0x37 + num2).ToString();

                    if (withExtraData)
                    {
                        // For a negative-amount invoice on a VAT tax card, OldInvNo is rebuilt as
                        // the original invoice code text followed by its number, zero-padded to 8
                        // digits. Type 0 takes six digits of it, those after the first three of the
                        // number zero-padded to 9 digits.
                        if ((invDetail2.Amount < 0.0) && (_ecardType == ECardType.ECTVATTaxCard))
                        {
                            string str2 = System.Text.Encoding.GetEncoding("GBK").GetString(invDetail2.OldTypeCode).Trim(new char[] { ' ' });
                            string str3 = BitConverter.ToUInt32(responseBuffer, 0x37 + num2).ToString().PadLeft(8, '0');
                            if (invDetail2.InvType == 0)
                            {
                                str3 = str3.PadLeft(9, '0').Substring(3, 6);
                                invDetail2.OldInvNo = str2 + str3;
                            }
                            else if (invDetail2.InvType == 2)
                            {
                                invDetail2.OldInvNo = str2 + str3;
                            }
                        }
                        // Bytes 1–2 of the header give the low 16 bits of the payload length and
                        // byte 9 gives bits 16–23. For example, bytes 0x00 0x04 with byte 9 = 0
                        // give 1024, and byte 9 = 1 adds 65536.
                        if ((invDetail2.OldTypeCode != null) && (invDetail2.OldTypeCode[0] == 0x4c))
                        {
                            int count = BitConverter.ToUInt16(invDetail2.OldTypeCode, 1);
                            int num4 = invDetail2.OldTypeCode[9];
                            count += num4 * 0x10000;
                            TaxCardLogger.Debug("一万行清单>>>>解析发票，发票长度：" + count);
                            TaxCardLogger.Debug("Revert 12BIT:" + BitConverter.ToString(invDetail2.OldTypeCode, 0, 12));
                            // OldTypeCode is replaced by the count bytes that start at 65. All the
                            // trailer offsets below are measured from 65 + count.
                            invDetail2.OldTypeCode = CommonTool.GetSubArray(responseBuffer, 0x41, count);
                            Encoding.GetEncoding("GBK").GetString(invDetail2.OldTypeCode);
                            int num5 = 0;
                            // num5 is the length of the cipher text chosen by InvType: 108 for
                            // types 0, 2, 41 and 51, 144 for 11, 190 for 12, and 0 otherwise. The
                            // payload ends with num5 bytes of cipher text followed by a 20-byte
                            // check code.
                            if ((invDetail2.InvType == 0) || (invDetail2.InvType == 2))
                            {
                                num5 = 0x6c;
                            }
                            else if (invDetail2.InvType == 11)
                            {
                                num5 = 0x90;
                            }
                            else if (invDetail2.InvType == 12)
                            {
                                num5 = 190;
                            }
                            else if ((invDetail2.InvType == 0x33) || (invDetail2.InvType == 0x29))
                            {
                                num5 = 0x6c;
                            }
                            else
                            {
                                num5 = 0;
                            }
                            // With count = 1024 and num5 = 108, the cipher text is read from byte
                            // 961 for 108 bytes and the check code from byte 1069 for 20 bytes.
                            invDetail2.MW = System.Text.Encoding.GetEncoding("GBK").GetString(responseBuffer, 0x41 + count - num5 - 20, num5);
                            TaxCardLogger.Debug(string.Format("===============解析发票明细--截取密文:{0}", invDetail2.MW));
                            testmw = invDetail2.MW;
                            invDetail2.JYM = System.Text.Encoding.GetEncoding("GBK").GetString(responseBuffer, 0x41 + count - 20, 20);
                            TaxCardLogger.Debug(string.Format("===============解析发票明细--截取校验码:{0}", invDetail2.JYM));
                            TestVerifyCode = invDetail2.JYM;
                            // Right after the payload comes a two-byte little-endian signature
                            // length, followed by the signature itself.
                            ushort num6 = BitConverter.ToUInt16(responseBuffer, 0x41 + count);
                            invDetail2.SignBuffer = CommonTool.GetSubArray(responseBuffer, (0x41 + count) + 2, num6);
                            TaxCardLogger.Debug(string.Format("===============解析发票明细--截取签名:{0}", System.Text.Encoding.GetEncoding("GBK").GetString(invDetail2.SignBuffer)));
                            // The four bytes after the signature are a big-endian index, and all
                            // 0xFF means none, which leaves Index unset. The bytes are reversed in
                            // place inside responseBuffer before being read.
                            if ((((responseBuffer[(0x41 + count) + 2 + num6] != 0xff) || (responseBuffer[((0x41 + count) + 2 + num6) + 1] != 0xff)) || (responseBuffer[((0x41 + count) + 2 + num6) + 2] != 0xff)) || (responseBuffer[((0x41 + count) + 2 + num6) + 3] != 0xff))
                            {
                                Array.Reverse(responseBuffer, (0x41 + count) + 2 + num6, 4);
                                invDetail2.Index = BitConverter.ToUInt32(responseBuffer, (0x41 + count) + 2 + num6).ToString();
                                TaxCardLogger.Debug(string.Format("===============解析发票明细--截取索引号:{0}", invDetail2.Index));
                            }
                            try
                            {
                                // The byte after the index is the upload flag, and 0 means
                                // uploaded. If this read falls past the buffer, the catch leaves
                                // IsUpload false.
                                invDetail2.IsUpload = Convert.ToInt32(responseBuffer[((0x41 + count) + 2 + num6) + 4]) == 0;
                                TaxCardLogger.Debug(string.Format("===============解析发票明细--截取上传标志:{0}", invDetail2.IsUpload.ToString()));
                            }
                            catch
                            {
                                invDetail2.IsUpload = false;
                            }
                            try
                            {
                                // The cancellation time is packed into four bytes. Year is 12
                                // bits, month 4, day the top 5 bits of the third byte, hour 3 + 2
                                // bits and minute 6 bits. Bytes 7D F3 2A 8F give year 125*16+15 =
                                // 2015, month 3, day 5, hour 2*4+2 = 10 and minute 15. Impossible
                                // values throw and WasteTime keeps its default.
                                int year = ((responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 1] * 0x10) + (responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 2] >> 4));
                                int month = responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 2] & 15;
                                int day = responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 3] >> 3;
                                int hour = ((responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 3] & 7) * 4) + (responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 4] >> 6);
                                int minute = responseBuffer[(((0x41 + count) + 2) + num6) + 4 + 4] & 0x3f;
                                TaxCardLogger.Debug(string.Format("作废时间:年{0}月{1}日{2},时{3}分{4}", new object[] { year, month, day, hour, minute }));
                                invDetail2.WasteTime = new DateTime(year, month, day, hour, minute, 0);
                                TaxCardLogger.Debug(string.Format("===============解析发票明细--截取作废时间:{0}", invDetail2.WasteTime.ToLongDateString()));
                            }
                            catch (Exception)
                            {
                            }
                            // Bytes 9–12 after the signature hold a little-endian sequence number,
                            // and all 0xFF leaves InvSqeNo unset.
                            if (((responseBuffer[(((0x41 + count) + 2) + num6) + 9] != 0xff) || (responseBuffer[(((0x41 + count) + 2) + num6) + 10] != 0xff)) || ((responseBuffer[(((0x41 + count) + 2) + num6) + 11] != 0xff) || (responseBuffer[(((0x41 + count) + 2) + num6) + 12] != 0xff)))
                            {
                                invDetail2.InvSqeNo = BitConverter.ToUInt32(responseBuffer, (((0x41 + count) + 2) + num6) + 9).ToString();
                            }
                        }

                        // The default copy length is 45 + 7 = 52 bytes. On cards dated after the
                        // cutoff, it is 2048 + 7, or byte 1123 times 512 plus 7 when
                        // RequiresSpecialTaxCode holds. For example, byte 1123 = 4 gives 2055.
                        int maxlength = 0x2d + "CardInv".Length;
                        if (cardTime > DateTime.Parse("2006-06-01"))
                        {
                            if (this.RequiresSpecialTaxCode())
                            {
                                byte num9 = responseBuffer[0x463];
                                int num10 = num9;
                                maxlength = (num10 * 0x200) + "CardInv".Length;
                            }
                            else
                            {
                                maxlength = 0x800 + "CardInv".Length;
                            }
                        }
                        // The block at byte 1000 replaces OldTypeCode only when it starts with the
                        // marker text, and the copy keeps the marker.
                        string str4 = Encoding.GetEncoding("GBK").GetString(responseBuffer, 0x3e8, "CardInv".Length);
                        if (str4 == "CardInv")
                        {
                            byte[] subArray = CommonTool.GetSubArray(responseBuffer, 0x3e8, maxlength);
                            invDetail2.OldTypeCode = subArray;
                        }
                    }
                }
                else
                {
                    // A failed read still returns a detail, with a one-byte zero OldTypeCode, so
                    // callers can index it.
                    InvDetail local2 = invDetail2;
                    byte[] buffer2 = new byte[1];
                    local2.OldTypeCode = buffer2;
                    TaxCardLogger.Error(string.Format("GetInvDetailBase 查询本期的RetCode={0}", RetCode));
                }
                // Callers always get a non-null OldTypeCode, even when the sub-array copy yields
                // null.
                if (invDetail2.OldTypeCode == null)
                {
                    InvDetail local3 = invDetail2;
                    byte[] buffer3 = new byte[1];
                    local3.OldTypeCode = buffer3;
                }
                TaxCardLogger.Debug(string.Format("=============================================================解析发票明细结束--返回值:{0}", RetCode));
                invDetail = invDetail2;
            }
            catch (Exception exception)
            {
                TaxCardLogger.Error(exception.ToString());
                // The exception is logged and rethrown, so callers see the original failure.
                throw;
            }
            return invDetail;
		}
		/// <summary>
		/// 获取发票库存张数
		/// </summary>
		/// <returns>库存张数</returns>
		public int GetInvStockCount(int cardType, int invType)
		{
			// Command 4/0 with "0" in the third parameter asks for the stock count of one card
			// type and invoice type. The count is the first four bytes of the reply, and 0 is
			// returned on failure.
			List<string> param = new List<string>();
			// A local buffer receives the reply, so responseBuffer and any record parsed from it
			// are left untouched.
			byte[] buf = new byte[71680];
			param.Clear();
			param.Add(cardType.ToString());
			param.Add(invType.ToString());
			param.Add("0");
			param.Add("0");
			param.Add("0");

			byte[] reqPacket = BuildCommandBuffer(4, 0, param);
			_retCode = ReadTaxCardIntoBuffer(reqPacket, buf);
			uint value = 0;
			if (_retCode == 0)
			{
				value = BitConverter.ToUInt32(buf, 0);//前四个字节放库存张数
				TaxCardLogger.Debug("GetInvStockCount返回值：" + System.BitConverter.ToString(buf, 0, 4));
			}
			return (int)value;
		}
		/// <summary>
		/// 按起始号码统计发票库存张数
		/// </summary>
		public int GetStockInvCount(int cardType, int invType, int startNo, int endNo)
		{
			List<string> param = new List<string>();
			byte[] buf = new byte[71680];
			param.Clear();
			param.Add(cardType.ToString());
			param.Add(invType.ToString());
			// A third parameter of "1" limits the count to the number range startNo–endNo.
			param.Add("1");
			param.Add(startNo.ToString());
			param.Add(endNo.ToString());

			byte[] reqPacket = BuildCommandBuffer(4, 0, param);
			_retCode = ReadTaxCardIntoBuffer(reqPacket, buf);
			uint value = 0;
			if (_retCode == 0)
			{
				value = BitConverter.ToUInt32(buf, 0);//前四个字节放库存张数
				// The storage index of the block's first invoice follows the count and is kept in
				// IndexOffset, so that invoice j of the block is read at IndexOffset + j.
				IndexOffset = BitConverter.ToUInt32(buf, 4);
				TaxCardLogger.Debug("GetStockInvCount返回值：" + System.BitConverter.ToString(buf, 0, 4));
			}
			return (int)value;
		}
		/// <summary>
		/// 清除发票库存
		/// </summary>
		public void ClearInvStore()
		{
			List<string> param = new List<string>();
			byte[] buf = new byte[71680];
			param.Clear();
			// The "OVER" parameter sends the clear request. The method returns nothing, so the
			// outcome is only in _retCode.
			param.Add("OVER");
			param.Add("0");

			byte[] reqPacket = BuildCommandBuffer(4, 0, param);
			_retCode = ReadTaxCardIntoBuffer(reqPacket, buf);
		}

        public InvDetail GetLastInvDetailFormDev()
        {
            //只读发票明细数据
            int nmajorCmd = 4;
            int nminorCmd = 0;
            List<string> param = new List<string>()
            { 
                "0",//最后一张
                "0",//非按发票代码，号码限定
                "F"//全部未清零的发票明细
            };
            byte[] reqPacket = BuildCommandBuffer(nmajorCmd, nminorCmd, param);
            // The record lands in the shared responseBuffer, and ParseInvDetail checks the RetCode
            // set here before decoding it.
            _retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
            return ParseInvDetail(true);
        }

        public InvDetail GetFirstInvDetail(int cardType, int invType)
		{
			//只读发票明细数据
			int nmajorCmd = 4;
			int nminorCmd = 0;
			List<string> param = new List<string>()
            { 
                "1",
                "0",//非按发票代码，号码限定
                "F"//全部未清零的发票明细
            };
			byte[] reqPacket = BuildCommandBuffer(nmajorCmd, nminorCmd, param);
			// Card type and invoice type go into the packet as two-byte little-endian values at
			// 1000 and 1002, not as text parameters.
			byte[] invCodeHex = BitConverter.GetBytes((UInt16)cardType);
			invCodeHex.CopyTo(reqPacket, 1000);
			byte[] invNoHex = BitConverter.GetBytes((UInt16)invType);
			invNoHex.CopyTo(reqPacket, 1002);
            _retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
            return ParseInvDetail(true);
        }
        
        /// <summary>
		/// 读取发票明细集合
		/// </summary>
		/// <param name="cardType"></param>
		/// <param name="invType"></param>
		/// <param name="spCondition"></param>
		/// <param name="lastFlag"></param>
		/// <param name="limitFlag"></param>
		/// <param name="invCodeFrom"></param>
		/// <param name="invNoFrom"></param>
		/// <returns></returns>
		public List<InvSimpleDetail> GetInvDetailList(int cardType, int invType, string spCondition, int lastFlag, int limitFlag, int invCodeFrom, int invNoFrom)
		{
			List<InvSimpleDetail> invDetailList = null;
			//读取发票明细数据
			int nmajorCmd = 4;
			int nminorCmd = 0;
			List<string> param = new List<string>()
            { 
                cardType.ToString(), //发票代码
                invType.ToString(), //发票号码
                spCondition,   //特殊发票状态条件
                lastFlag.ToString(),   //是否最后一张
                limitFlag.ToString(),   //是否发票限定
            };
			byte[] reqPacket = BuildCommandBuffer(nmajorCmd, nminorCmd, param);

			// The start code is written big-endian at 1000 through the reversal, and the start
			// number little-endian at 1004.
			byte[] invCodeHex = BitConverter.GetBytes((uint)invCodeFrom);
			Array.Reverse(invCodeHex, 0, invCodeHex.Length);
			invCodeHex.CopyTo(reqPacket, 1000);
			byte[] invNoHex = BitConverter.GetBytes((uint)invNoFrom);
			invNoHex.CopyTo(reqPacket, 1004);


			_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
			if (_retCode == 0)
			{
				invDetailList = new List<InvSimpleDetail>();
				// The reply holds a four-byte count and then one 24-byte record per invoice
				// starting at byte 4. Each record has a four-byte number, a 16-byte NUL-padded GBK
				// code and a four-byte big-endian index. For example, record 2 starts at byte 52.
				uint value = BitConverter.ToUInt32(responseBuffer, 0);
				for (int index = 0; index < value; index++)
				{
					InvSimpleDetail invDetail = new InvSimpleDetail();
					invDetail.InvNo = BitConverter.ToUInt32(responseBuffer, 4 + index * 24);
					string s = Encoding.GetEncoding("GBK").GetString(responseBuffer, 4 + index * 24 + 4, 16);
					invDetail.TypeCode = s.TrimEnd(new char[] { '\0' });
					if (responseBuffer[4 + index * 24 + 20 + 0] == 0xff &&
						responseBuffer[4 + index * 24 + 20 + 1] == 0xff &&
						responseBuffer[4 + index * 24 + 20 + 2] == 0xff &&
						responseBuffer[4 + index * 24 + 20 + 3] == 0xff)
					{
						// An index of all 0xFF means the record has none, so Index becomes an
						// empty string rather than a number.
						invDetail.Index = "";
					}
					else
					{
						Array.Reverse(responseBuffer, 4 + index * 24 + 20, 4);
						invDetail.Index = BitConverter.ToUInt32(responseBuffer, 4 + index * 24 + 20).ToString();
					}
					invDetailList.Add(invDetail);
				}
			}
			// The method returns null when the card reports an error, and an empty list when the
			// count is zero.
			return invDetailList;
		}
		/// <summary>
		/// 备份文件_高版本金税盘、税控盘专用
		/// 
		/// </summary>
		public void BakFileForHighDev()
		{
			int nmajorCmd = 31;
			int nminorCmd = 0;
			// Parameter "0" selects backup. RestoreFileForHighDev sends the same command with "1"
			// and a count.
			List<string> param = new List<string>() { "0" };

			byte[] reqPacket = BuildCommandBuffer(nmajorCmd, nminorCmd, param);

			_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
		}
		/// <summary>
		/// 还原文件_高版本金税盘、税控盘专用
		/// 
		/// </summary>
		public void RestoreFileForHighDev(int count)
		{
			int nmajorCmd = 31;
			int nminorCmd = 0;
			List<string> param = new List<string>()
            { 
                "1",//还原
                count.ToString()//数量
            };

			byte[] reqPacket = BuildCommandBuffer(nmajorCmd, nminorCmd, param);

			_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
		}
		/// <summary>
		/// 报税处理
		/// </summary>
		/// <param name="yearmonth"></param>
		/// <param name="jsptype"></param>
		/// <param name="lasttimeflag"></param>
		/// <param name="jspcode"></param>
		/// <param name="taxReportResult"></param>
		/// <returns></returns>
		public RepResult TaxReport(int yearmonth, int jsptype, int lasttimeflag, string jspcode, out TaxReportResult taxReportResult)
		{
			// The result object is created before the try block, so the out parameter is set even
			// when the method returns rrFault.
			taxReportResult = new TaxReportResult();
			try
			{
				MessageShow.MsgWait("正在将税务资料写入金税设备 ...");
				int num = 11;
				int num2 = 0;
				List<string> list = new List<string>();
				list.Add(yearmonth.ToString());
				byte[] reqPacket = BuildCommandBuffer(num, num2, list);
                if (SQInfo.DHYBZ != "")
                {
					// The jsptype byte at 1000 is written only when SQInfo.DHYBZ is "Z" or "Y",
					// otherwise it keeps whatever BuildCommandBuffer put there.
					if (SQInfo.DHYBZ == "Z" || SQInfo.DHYBZ == "Y")
					{
						reqPacket[1000] = Convert.ToByte(jsptype);
					}
                }
				reqPacket[1001] = Convert.ToByte(lasttimeflag);
				byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(jspcode);
				byte[] bytes2 = BitConverter.GetBytes(bytes.Length);
				// The four bytes of the int length fill 1002–1005, then the code text copied at
				// 1004 overwrites the top two. Only the low 16 bits of the length are left at
				// 1002–1003.
				Array.Copy(bytes2, 0, reqPacket, 1002, bytes2.Length);
				Array.Copy(bytes, 0, reqPacket, 1004, bytes.Length);
				_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
				if (RetCode == 0)
				{
					// Types 11 and 12 skip the state block. For all other types the reply
					// refreshes the report date and the device state fields.
					if (jsptype != 11 && jsptype != 12)
					{
						_repDate = CommonTool.AcqTaxDateTime(responseBuffer[2], responseBuffer[4], responseBuffer[6], responseBuffer[8]);
						_stateInfo.IsInvEmpty = responseBuffer[9];
						_stateInfo.IsRepReached = responseBuffer[10];
						_stateInfo.IsLockReached = responseBuffer[11];
						_stateInfo.IsMainMachine = responseBuffer[12];
						_stateInfo.IsWithChild = responseBuffer[13];
						// The machine number takes byte 1 as its high byte and byte 14 as its low
						// byte. For example, 1 and 2 give 258.
						ushort num3 = Convert.ToUInt16(responseBuffer[1] * 256);
						_stateInfo.MachineNumber = Convert.ToUInt16(responseBuffer[14] + num3);
						_lastRepDate = CommonTool.AcqTaxDateTime(responseBuffer, 0x10, 6, 1);
						_stateInfo.CompanyType = responseBuffer[0x16];
						_stateInfo.TutorialFlag = responseBuffer[0x17];
						_stateInfo.BigAmountInvCount = responseBuffer[0x18];
						_stateInfo.ushort_4 = responseBuffer[0x19];
					}

					// The report month is decoded from the same bytes as _lastRepDate and
					// formatted as six digits, year then month.
					DateTime curDate = CommonTool.AcqTaxDateTime(responseBuffer, 0x10, 6, 1);
					taxReportResult.ReportDate = curDate.ToString("yyyyMM");
					taxReportResult.NewOldFlag = responseBuffer[346].ToString();
					taxReportResult.CurPeriod = responseBuffer[347].ToString();
					taxReportResult.Period = responseBuffer[348].ToString();

					TaxCardLogger.Debug(string.Format("抄税完成，返回抄税年月：{0}，新旧税标志：{1}，征期非征期：{2}，抄税期数：{3}"
											, taxReportResult.ReportDate, 
											taxReportResult.NewOldFlag, 
											taxReportResult.CurPeriod, 
											taxReportResult.Period));
				}
				// Code 0 refreshes state and report dates and resets pendingDeviceState and
				// invoiceVolumeIndex to -1. Code 0x26 maps to rrNextCard, any other code to
				// rrFault, and exceptions are logged as rrFault.
				switch (RetCode)
				{
					case 0:
						ReadStateInfo();
						ReadRepDates(lasttimeflag);
						pendingDeviceState = -1;
						invoiceVolumeIndex = -1;
						return RepResult.rrSuccess;
					case 0x26:
						return RepResult.rrNextCard;
					default:
						return RepResult.rrFault;
				}
			}
			catch (Exception exception)
			{
				TaxCardLogger.Error("抄税时错误: " + exception.ToString());
				return RepResult.rrFault;
			}
			finally
			{
				// This argumentless MsgWait call runs on every exit path and pairs with the call
				// that opened the try block.
				MessageShow.MsgWait();
			}
		}
		/// <summary>
		/// 发票读入
		/// </summary>
		/// <param name="invFuncKind"></param>
		/// <param name="byteFpls"></param>
		/// <param name="fplsLength"></param>
		/// <param name="fplsFlag"></param>
		/// <returns></returns>
		public InvReadReValue InvRead(string invFuncKind, byte[] byteFpls = null, int fplsLength = 0, int fplsFlag = 0)
		{
			try
			{
				InvReadReValue invReadReValue = new InvReadReValue();
				MessageShow.MsgWait("正在读入发票卷 ...");
				List<InvVolumeApp> list = new List<InvVolumeApp>();
				List<InvVolumeApp> list2 = new List<InvVolumeApp>();
				TaxCardLogger.Debug(">>>>>11...............");
				// GetInvStock can return null without touching _invVolumeAppList. In that case the
				// count taken next is whatever the list last held.
				GetInvStock();
				TaxCardLogger.Debug(">>>>>12...............");
				int nCurrStockCount = _invVolumeAppList.Count;
				if (_invVolumeAppList != null)
				{
					// The snapshot has to be a separate list because GetInvStock clears
					// _invVolumeAppList and refills it in place.
					foreach (InvVolumeApp _iva in _invVolumeAppList)
					{
						list.Add(_iva);
					}
				}
				bool bExist = false;
				string invFuncType = string.Empty;
				// Kinds "1" to "3" map to the function texts. Any other kind leaves the text
				// empty, so nothing is written at offset 1000.
				if (invFuncKind == "1")
				{
					invFuncType = "JSP";
				}
				else if (invFuncKind == "2")
				{
					invFuncType = "BSP";
				}
				else if (invFuncKind == "3")
				{
					invFuncType = "NInvoiceFunction";
				}
				List<string> lstParams = new List<string>();
				byte[] reqPacket = BuildCommandBuffer(9, 0, lstParams);
				byte[] invFuncBytes = System.Text.Encoding.GetEncoding("GBK").GetBytes(invFuncType);
				invFuncBytes.CopyTo(reqPacket, 2*500);
				if (invFuncKind == "3")
				{
					// For kind 3, the two-byte data length goes at 1016, the data at 1018 and the
					// flag byte right after the data. A 20-byte array with length 0 passed in
					// gives length 20, data at 1018–1037 and the flag at 1038.
					if (fplsLength == 0 && byteFpls != null)
					{
						fplsLength = byteFpls.Length;
					}
					if (byteFpls != null)
					{
						byte[] bytesLen = BitConverter.GetBytes((ushort)fplsLength);
						bytesLen.CopyTo(reqPacket, 2 * 508);
						byteFpls.CopyTo(reqPacket, 2 * 509);
						reqPacket[2 * 509 + fplsLength] = (byte)fplsFlag;
					}
				}

				TaxCardLogger.Debug(">>>>>13...............");
				_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
				TaxCardLogger.Debug(">>>>>14...............");
				// Code 0x1FE means only part of the volumes were read. Bytes 2, 4 and 6 hold the
				// failed, total and succeeded counts, and six reserved bytes follow.
				if (_retCode == 0 || _retCode == 0x1fe)
				{
					_stateInfo.IsInvEmpty = responseBuffer[0];
					if (_retCode == 0x1fe)
					{
						TaxCardLogger.Debug(">>>>>解析未读入的发票卷开始...............");
						ReadNewInfoTotal rnin = new ReadNewInfoTotal();
						rnin.InvFailed = BitConverter.ToUInt16(responseBuffer, 2);
						rnin.InvNum = BitConverter.ToUInt16(responseBuffer, 4);
						rnin.InvSucess = BitConverter.ToUInt16(responseBuffer, 6);
						Array.Copy(responseBuffer, 8, rnin.Reserve, 0, 6);
						for (int i = 0; i < rnin.InvFailed; i++)
						{
							// Failure records are 33 bytes each from byte 14: a type byte, a
							// two-byte error number, a 16-byte code, a four-byte number, a
							// four-byte count and six reserved bytes. Record 1 starts at byte 47.
							int offset = 33 * i;
							ErrInvFace eif = new ErrInvFace();
							eif.Type = responseBuffer[offset + 14];
							eif.ErrNo = BitConverter.ToUInt16(responseBuffer, offset + 15);
							eif.InvCode = Encoding.GetEncoding("GBK").GetString(responseBuffer, offset + 17, 16);
							eif.InvNo = BitConverter.ToUInt32(responseBuffer, offset + 33);
							eif.Count = (int)BitConverter.ToUInt32(responseBuffer, offset + 37);
							Array.Copy(responseBuffer, offset + 41, eif.Reserve, 0, 6);
							rnin.ErrInfo.Add(eif);
						}
						invReadReValue.NoReadInvStock = rnin;
						TaxCardLogger.Debug(">>>>>解析未读入的发票卷结束...............");
					}
					// The stock is read again after the command. A volume counts as new when its
					// InvType, TypeCode and HeadCode triple is absent from the earlier snapshot,
					// and the comparison runs only if the volume count grew.
					GetInvStock();
					int nNewStockCount = _invVolumeAppList.Count;
					if (nCurrStockCount < nNewStockCount)
					{
						foreach (InvVolumeApp iva in _invVolumeAppList)
						{
							bExist = false;
							foreach (InvVolumeApp _iva in list)
							{
								if (iva.InvType == _iva.InvType && iva.TypeCode == _iva.TypeCode && iva.HeadCode == _iva.HeadCode)
								{
									bExist = true;
									break;
								}
							}
							if (!bExist)
							{
								list2.Add(iva);
							}
						}
					}
					ReadStateInfo();
				}
				// ReadNewInvStock is an empty list when nothing new appeared or the command
				// failed.
				invReadReValue.ReadNewInvStock = list2;
				return invReadReValue;
			}
			catch (Exception exception)
			{
				TaxCardLogger.Error(exception.ToString());
				throw;
			}
			finally
			{
				MessageShow.MsgWait();
			}
		}

		/// <summary>
		/// 发票库存查询
		/// </summary>
		/// <returns></returns>
		public List<InvVolumeApp> GetInvStock()
		{
			// Null is returned when the drive is not open or the card reports an error, and in
			// both cases _invVolumeAppList is left as it was.
			if (ReadDriveState() != DrvState.dsOpen)
			{
				return null;
			}
            List<string> param = new List<string>();
            // Command 13/1 with the function text at 1000 requests the stock list. On success the
            // shared list is cleared and refilled by LoadInvVolumes.
            byte[] reqPacket = BuildCommandBuffer(13, 1, param);
            byte[] invFuncBytes = System.Text.Encoding.GetEncoding("GBK").GetBytes("JSP");
            invFuncBytes.CopyTo(reqPacket, 1000);
            _retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);

            if (RetCode == 0)
            {
                _stateInfo.IsInvEmpty = responseBuffer[0];
                _invVolumeAppList.Clear();
                LoadInvVolumes();
                // The shared list itself is returned, not a copy, so a later GetInvStock call
                // changes what callers hold.
                return _invVolumeAppList;
            }
            return null;
		}
		/// <summary>
		/// 发票退回交分开票机
		/// </summary>
		/// <param name="invFuncKind"></param>
		/// <returns></returns>
		public List<InvVolumeApp> InvReclaim(string invFuncKind)
		{
			try
			{
				MessageShow.MsgWait("正在读分开票机退票 ...");
				List<InvVolumeApp> list = new List<InvVolumeApp>();
				List<InvVolumeApp> list2 = new List<InvVolumeApp>();
				GetInvStock();
				int nCurrStockCount = _invVolumeAppList.Count;
				if (_invVolumeAppList != null)
				{
					foreach (InvVolumeApp _iva in _invVolumeAppList)
					{
						list.Add(_iva);
					}
				}
				bool bExist = false;
				string invFuncType = string.Empty;
				if (invFuncKind == "1")
				{
					invFuncType = "JSP";
				}
				else if (invFuncKind == "2")
				{
					invFuncType = "BSP";
				}
				else if (invFuncKind == "3")
				{
					invFuncType = "NInvoiceFunction";
				}

				List<string> param = new List<string>();
				// Command 10/0 carries the function text at 1000. Newly appearing volumes are
				// found with the same before-and-after comparison as in InvRead.
				byte[] reqPacket = BuildCommandBuffer(10, 0, param);
				byte[] invFuncBytes = System.Text.Encoding.GetEncoding("GBK").GetBytes(invFuncType);
				invFuncBytes.CopyTo(reqPacket, 1000);
				_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
				if (RetCode == 0)
				{
					_stateInfo.IsInvEmpty = responseBuffer[0];
					GetInvStock();
					int nNewStockCount = _invVolumeAppList.Count;
					if (nCurrStockCount < nNewStockCount)
					{
						foreach (InvVolumeApp iva in _invVolumeAppList)
						{
							bExist = false;
							foreach (InvVolumeApp _iva in list)
							{
								if (iva.InvType == _iva.InvType && iva.TypeCode == _iva.TypeCode && iva.HeadCode == _iva.HeadCode)
								{
									bExist = true;
									break;
								}
							}
							if (!bExist)
							{
								list2.Add(iva);
							}
						}
					}
					ReadStateInfo();
				}
				return list2;
			}
			catch (Exception exception)
			{
				TaxCardLogger.Error(exception.ToString());
				throw;
			}
			finally
			{
				MessageShow.MsgWait();
			}
		}
		/// <summary>
		/// 分开票机读取新票
		/// </summary>
		/// <param name="volumeCount"></param>
		/// <param name="invKind"></param>
		/// <returns></returns>
		public List<InvVolumeApp> ReadFJNewInv(int volumeCount, string invKind)
		{
			List<InvVolumeApp> list;
			try
			{
				MessageShow.MsgWait("正在读分开票机新购票 ...");
				List<InvVolumeApp> list2 = new List<InvVolumeApp>();
				List<InvVolumeApp> list3 = new List<InvVolumeApp>();
				GetInvStock();
				int nCurrStockCount = _invVolumeAppList.Count;
				if (_invVolumeAppList != null)
				{
					foreach (InvVolumeApp _iva in _invVolumeAppList)
					{
						list2.Add(_iva);
					}
				}

				List<string> param = new List<string>()
					{ 
						invKind,//票种
						volumeCount.ToString()//发票卷份数
					};
				// Command 12/0 takes the invoice kind and the number of volumes as text
				// parameters, with no function text in the packet.
				byte[] reqPacket = BuildCommandBuffer(12, 0, param);
				_retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);
				if (RetCode == 0)
				{
					GetInvStock();
					int nNewStockCount = _invVolumeAppList.Count;
					if (nCurrStockCount < nNewStockCount)
					{
						foreach (InvVolumeApp iva in _invVolumeAppList)
						{
							bool bExist = false;
							foreach (InvVolumeApp _iva in list2)
							{
								if (iva.InvType == _iva.InvType && iva.TypeCode == _iva.TypeCode && iva.HeadCode == _iva.HeadCode)
								{
									bExist = true;
									break;
								}
							}
							if (!bExist)
							{
								list3.Add(iva);
							}
						}
					}
					ReadStateInfo();
				}
				list = list3;
			}
			catch (Exception exception)
			{
				TaxCardLogger.Error(exception.ToString());
				throw;
			}
			finally
			{
				MessageShow.MsgWait();
			}
			return list;
		}
		/// <summary>
		/// 发票作废退票
		/// </summary>
		/// <param name="volumeIndex"></param>
		/// <param name="invFuncKind"></param>
		/// <returns></returns>
		public bool InvReturn(int volumeIndex, string invFuncKind)
		{
			try
			{
				MessageShow.MsgWait("正在将发票退回信息写入金税设备 ...");
				GetInvStock();
				// An index outside the refreshed stock throws ArgumentException, which the catch
				// below logs before returning false.
				if (volumeIndex > _invVolumeAppList.Count - 1 || volumeIndex < 0)
				{
					throw new System.ArgumentException("发票卷号超出库存");
				}
				else
				{
					InvVolumeApp invVolumeApp = _invVolumeAppList[volumeIndex];
					List<string> param = new List<string>();

                    // The command goes out only when the drive is not already in the return state.
                    // Otherwise the result depends on whatever RetCode an earlier call left.
                    if (ReadDriveState() != DrvState.dsInvReturn)
                    {
                        string invFuncType = string.Empty;
                        if (invFuncKind == "1")
                        {
                            invFuncType = "JSP";
                        }
                        else if (invFuncKind == "2")
                        {
                            invFuncType = "BSP";
                        }
                        else if (invFuncKind == "3")
                        {
                            invFuncType = "NInvoiceFunction";
                        }
                        param.Add(invFuncKind);//票种
                        param.Add(volumeIndex.ToString());//卷号：0~8

                        // The raw kind and the volume index are the text parameters, and the
                        // mapped function text goes at offset 1000.
                        byte[] reqPacket = BuildCommandBuffer(13, 0, param);
                        byte[] invFuncBytes = System.Text.Encoding.GetEncoding("GBK").GetBytes(invFuncType);
                        invFuncBytes.CopyTo(reqPacket, 2 * 500);
                        _retCode = ReadTaxCardIntoBuffer(reqPacket, responseBuffer);

						//兼容普通版
						if (RetCode == 0x83)
						{
							// A reply of 0x83 is replaced by 0x2522, so both codes reach callers
							// as the same failure.
							RetCode = 0x2522;
						}
                        if (RetCode == 0)
                        {
                            _stateInfo.IsInvEmpty = responseBuffer[0];
                        }
                    }


					if (ReadDriveState() == DrvState.dsInvReturn)
					{
						param.Clear();
						param.Add("50");
					}

                    // True is returned only when RetCode is 0.
                    if (RetCode == 0)
                        return true;
                    else
                        return false;
				}
			}
			catch (Exception exception)
			{
				TaxCardLogger.Error(exception.ToString());
				return false;
			}
			finally
			{
				MessageShow.MsgWait();
			}
		}
    }
}
