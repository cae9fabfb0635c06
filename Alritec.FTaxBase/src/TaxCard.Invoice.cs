/*
 * Builds and sends the card commands that issue invoices, void them, read them back and bracket
 * repair reads. Each public operation first runs its checks, then packs a string list through
 * BuildCommandBuffer and writes raw fields at fixed offsets from 997 upward. It sends the buffer
 * with ReadTaxCardIntoBuffer and decodes the shared responseBuffer, storing the card's code in
 * _retCode. For oil-product invoices, Invoice and InvWaste call ApplyOilStockChange twice: once
 * with true before the card command, and again with false only after the card accepts it. The
 * repair reads rely on RepairOpen having set _cardHelper.MonthStartIndex and on RepairClose
 * clearing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using StockCrypto;

namespace Alritec.FTaxBase
{
	public partial class TaxCard
	{
		public InvoiceResult Invoice(string nsrsbh, double sum, double taxRate, double taxSum, string detail, string redInv, byte[] encriptString, InvoiceType invoiceType, byte[] signature, string mw, string jym, object[] cloudPara, object[] cpyTypeAndFlagAndlist)
		{
			InvoiceResult result = new InvoiceResult();
			// When QYLX.ISXGM is set and _sqInfo.XGMKZPBZ is "0", a special invoice is refused
			// with code 1999, and the caller gets an empty result without the card being touched.
			if (QYLX.ISXGM && _sqInfo.XGMKZPBZ == "0" && invoiceType == InvoiceType.special)
			{
				_retCode = 1999;
				return result;
			}
			TaxCardLogger.Debug("=============================================================金税设备开具发票开始");
			TaxCardLogger.Debug(string.Format("金税设备开具发票:购方税号{0},金额{1},税率{2},税额{3},发票明细串{4},红票通知单编号{5},汉字防伪加密串{6},发票种类{7},签名{8},密文{9}，校验码{10}", new object[11]
			{
				nsrsbh,
				sum,
				taxRate,
				taxSum,
				detail,
				redInv,
				(encriptString == null) ? "null" : Encoding.GetEncoding("GBK").GetString(encriptString),
				(int)invoiceType,
				(signature == null) ? "null" : Encoding.GetEncoding("GBK").GetString(signature),
				mw,
				jym
			}));
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			byte lROPTION = 0;
			// Element 0 of cpyTypeAndFlagAndlist is the flag and element 1 the List<string> of
			// stock lines. Only the flag "1" triggers the checks below.
			if (cpyTypeAndFlagAndlist != null && cpyTypeAndFlagAndlist.Length >= 2)
			{
				string text2 = ((cpyTypeAndFlagAndlist[0] != null) ? cpyTypeAndFlagAndlist[0].ToString() : "");
				List<string> list = ((cpyTypeAndFlagAndlist[1] != null) ? (cpyTypeAndFlagAndlist[1] as List<string>) : null);
				if (text2 == "1")
				{
					_retCode = 0;
					// With neither ISCPYSC nor ISCPYJX set, the call ends with 12005. With only
					// ISCPYSC set, lROPTION stays 0, no stock call is made and the invoice
					// proceeds.
					if (!_sqxxlist.ISCPYSC && !_sqxxlist.ISCPYJX)
					{
						_retCode = 12005;
						return result;
					}
					if (_sqxxlist.ISCPYJX)
					{
						lROPTION = 1;
						// A non-negative sum uses stock mode 1 and a negative sum mode 2. The
						// success branch below repeats the same choice.
						if (sum >= 0.0)
						{
							_retCode = ApplyOilStockChange(1, list, true);
						}
						else
						{
							_retCode = ApplyOilStockChange(2, list, true);
						}
					}
					if (_retCode != 0)
					{
						return result;
					}
				}
				else
				{
					TaxCardLogger.Debug("成品油标识为空，无法进行成品油发票校验或非成品油开成品油发票的校验。");
				}
			}
			int length = redInv.Length;
			// A red-note number shorter than 16 characters is passed whole. Otherwise only its
			// last three characters go here; for a 20-character number, characters 17 to 19.
			string text3 = (length < 16) ? redInv : redInv.Substring(redInv.Length - 3, 3);
			byte[] array = Encoding.GetEncoding("GBK").GetBytes(detail);
			// A 32-byte block starting with "BarcodeKey" is merged with the detail bytes, except
			// for transportation and vehicle-sales invoices. This makes the merged payload longer
			// than the detail alone.
			if (encriptString != null && encriptString.Length == 32 && Encoding.Default.GetString(encriptString, 0, 10) == "BarcodeKey" && invoiceType != InvoiceType.transportation && invoiceType != InvoiceType.vehiclesales)
			{
				array = CommonTool.ByteArrayMerge(encriptString, array);
			}
			int num = array.Length;
			string text4;
			// When the payload exceeds 20 bytes, this field carries the first 16 characters of the
			// red-note number, or ten zeros if it is shorter. Otherwise it carries the detail text
			// itself.
			if (num > 20)
			{
				text4 = ((length < 16) ? "0000000000" : redInv.Substring(0, 16));
			}
			else
			{
				text4 = detail;
			}
			List<string> list2 = new List<string>();
			// List order is fixed for the card. It runs: tax code, rate with two decimals,
			// red-note tail, buyer ID, absolute tax, absolute amount, the field chosen above, the
			// invoice type (only for card types ordered at or after tctAgentInv), a type-specific
			// field, and the "0"/"ncp" marker.
			list2.Add(ComputeTaxCode(false, sum < 0.0, taxRate).ToString());
			list2.Add(taxRate.ToString("0.00"));
			list2.Add(text3);
			if (cardType != CTaxCardType.tctFuelTax)
			{
				string text5 = "";
				int length2 = nsrsbh.Length;
				// Each character of the buyer ID is XORed with 0xC1, with its position modulo 16
				// and, except for the last three positions, with one of the last three ID
				// characters in rotation. The resulting byte is written as two letters: the high
				// nibble plus 97 and the low nibble plus 107. An 18-character ID therefore becomes
				// 36 lowercase letters.
				for (int i = 0; i < nsrsbh.Length; i++)
				{
					int num2 = (byte)nsrsbh[i];
					num2 = (byte)(num2 ^ 0xC1);
					num2 ^= i % 16;
					if (i < length2 - 3)
					{
						num2 ^= nsrsbh[length2 - 1 - i % 3];
					}
					text5 = text5 + (char)((num2 >> 4) + 97);
					text5 = text5 + (char)((num2 & 0xF) + 107);
				}
				list2.Add(text5);
			}
			else
			{
				list2.Add(nsrsbh);
			}
			list2.Add((taxSum < 0.0) ? Math.Abs(taxSum).ToString() : taxSum.ToString());
			list2.Add((sum < 0.0) ? Math.Abs(sum).ToString() : sum.ToString());
			list2.Add(text4);
			if (cardType >= CTaxCardType.tctAgentInv)
			{
				list2.Add(((int)invoiceType).ToString());
			}
			if (invoiceType == InvoiceType.transportation)
			{
				list2.Add("0");
			}
			else if (invoiceType == InvoiceType.vehiclesales)
			{
				// For vehicle sales, the fourth line of the detail text is used, meaning the text
				// after the third newline. Spaces become '[' and the value is cut to 17
				// characters. The text must contain at least four newlines, or Substring throws.
				string text6 = detail;
				for (int j = 0; j < 3; j++)
				{
					text6 = text6.Substring(text6.IndexOf("\n") + 1);
				}
				text6 = text6.Substring(0, text6.IndexOf("\n"));
				text6 = text6.Replace(" ", "[");
				if (text6.Length > 17)
				{
					text6 = text6.Substring(0, 17);
				}
				TaxCardLogger.Debug("车架号：" + text6);
				list2.Add(text6);
			}
			else if (invoiceType == InvoiceType.secondhandcar)
			{
				// For second-hand cars, the twentieth detail line is used with the same space
				// replacement and no length cut.
				string text7 = detail;
				for (int k = 0; k < 19; k++)
				{
					text7 = text7.Substring(text7.IndexOf("\n") + 1);
				}
				text7 = text7.Substring(0, text7.IndexOf("\n"));
				text7 = text7.Replace(" ", "[");
				TaxCardLogger.Debug("车架号：" + text7);
				list2.Add(text7);
			}
			else
			{
				list2.Add("0");
			}
			string item = "0";
			// The marker is "ncp" only when the first cloud parameter equals "NCPSG" ignoring
			// case; in every other case it stays "0".
			if (cloudPara != null && cloudPara.Length > 0 && cloudPara[0] != null && !string.IsNullOrEmpty(cloudPara[0].ToString()) && cloudPara[0].ToString().ToUpper() == "NCPSG")
			{
				item = "ncp";
			}
			list2.Add(item);
			byte[] array2 = BuildCommandBuffer(5, 0, list2);
			TaxCardLogger.Debug("开票参数：" + BitConverter.ToString(array2, 0, 200));
			// Fields past the string area are written at fixed offsets: the stock option at 997,
			// then the payload length as a 4-byte little-endian value at 1000 and the payload at
			// 1004.
			array2[997] = lROPTION;
			int num3 = array.Length;
			byte[] bytes = BitConverter.GetBytes((uint)num3);
			bytes.CopyTo(array2, 1000);
			array.CopyTo(array2, 1004);
			// The tail is "sign", a 2-byte signature length, the signature, a 2-byte length with
			// the mw bytes, and a 2-byte length with the jym bytes. For a 100-byte payload and a
			// 64-byte signature, "sign" sits at 1104, the signature at 1110–1173 and the mw length
			// at 1174.
			byte[] array3 = Encoding.GetEncoding("GBK").GetBytes("sign");
			array3.CopyTo(array2, 1004 + num3);
			byte[] bytes2 = BitConverter.GetBytes((ushort)signature.Length);
			bytes2.CopyTo(array2, 1004 + num3 + 4);
			signature.CopyTo(array2, 1004 + num3 + 6);
			byte[] bytes3 = Encoding.GetEncoding("GBK").GetBytes(mw);
			byte[] bytes4 = BitConverter.GetBytes((ushort)bytes3.Length);
			bytes4.CopyTo(array2, 1004 + num3 + signature.Length + 6);
			bytes3.CopyTo(array2, 1004 + num3 + signature.Length + 8);
			byte[] bytes5 = Encoding.GetEncoding("GBK").GetBytes(jym);
			byte[] bytes6 = BitConverter.GetBytes((ushort)bytes5.Length);
			bytes6.CopyTo(array2, 1004 + num3 + signature.Length + bytes3.Length + 8);
			bytes5.CopyTo(array2, 1004 + num3 + signature.Length + bytes3.Length + 10);
			TaxCardLogger.Debug(BitConverter.ToString(array2, 1000, 1000));
			TaxCardLogger.Debug(string.Format("开票传入参数，调用接口前：代码{0},号码{1},密文{2},校验码{3}", currentInvCode.InvTypeCode, currentInvCode.InvNum, mw, jym));
			Stopwatch stopwatch2 = new Stopwatch();
			stopwatch2.Start();
			_retCode = ReadTaxCardIntoBuffer(array2, responseBuffer);
			stopwatch2.Stop();
			long num4 = stopwatch2.ElapsedMilliseconds;
			// InvoiceCount and TotalElapsedMs accumulate across calls, so the log shows running
			// totals next to the time of this call.
			InvoiceCount++;
			TotalElapsedMs += num4;
			TaxCardLogger.Debug(string.Format("调用底层接口开票总数:{0},总时间:{1},当时时间:{2}", InvoiceCount, TotalElapsedMs, num4));
			TaxCardLogger.Debug(string.Format("开票{0}； 代码:{1}  号码:{2}", RetCode, currentInvCode.InvTypeCode, currentInvCode.InvNum));
			switch (RetCode)
			{
			// The response is decoded for codes 0 and 539, but only 0 is later reported as
			// irSuccess. Any other code leaves the result fields at their defaults.
			case 0:
			case 539:
			{
				// The card's code is put back after the second stock call, so the result built
				// below reflects the card's code and not the stock call's.
				if (lROPTION == 1)
				{
					int cardCode = _retCode;
					if (sum >= 0.0)
					{
						ApplyOilStockChange(1, cpyTypeAndFlagAndlist[1] as List<string>, false);
					}
					else
					{
						ApplyOilStockChange(2, cpyTypeAndFlagAndlist[1] as List<string>, false);
					}
					_retCode = cardCode;
				}
				int index = 0;
				// The cipher string is read from offset 0 up to the position returned in index,
				// and one is added before reading the date. Flags and the cipher version follow at
				// fixed distances: index+12 and index+15.
				result.InvCipher = CommonTool.GetStingByteArray(responseBuffer, 0, out index);
				index++;
				result.InvDate = CommonTool.AcqTaxDateTime(responseBuffer, index, 6, 2);
				_stateInfo.IsInvEmpty = responseBuffer[index + 12];
				result.CipherVersion = Convert.ToString(responseBuffer[index + 15]);
				_cipherVersion = result.CipherVersion;
				TaxCardLogger.Debug(string.Format("开票以后获取加密版本号：{0}，位置：{1}", result.CipherVersion, index + 15));
				int index2 = 0;
				// The check string starts at index+16, and its end position index2 anchors the tax
				// period byte and the two 4-byte numbers after it.
				result.InvVerify = CommonTool.GetStingByteArray(responseBuffer, index + 16, out index2);
				result.RapPeriod = responseBuffer[index2 + 1];
				TaxCardLogger.Debug("开票以后返回抄税期：" + result.RapPeriod);
				// Four 0xFF bytes mean there is no value. The index is stored big-endian and
				// reversed in place, while the sequence number is read without reversal.
				// QueryInvInfo writes them back in the same two orders.
				if (responseBuffer[index2 + 6] != 255 || responseBuffer[index2 + 7] != 255 || responseBuffer[index2 + 8] != 255 || responseBuffer[index2 + 9] != 255)
				{
					Array.Reverse(responseBuffer, index2 + 6, 4);
					uint num5 = BitConverter.ToUInt32(responseBuffer, index2 + 6);
					result.InvIndex = num5.ToString();
				}
				if (responseBuffer[index2 + 10] != 255 || responseBuffer[index2 + 11] != 255 || responseBuffer[index2 + 12] != 255 || responseBuffer[index2 + 13] != 255)
				{
					uint num6 = BitConverter.ToUInt32(responseBuffer, index2 + 10);
					result.InvSeqNo = num6.ToString();
				}
				TaxCardLogger.Debug(string.Format("金税设备开具发票成功：开票日期{0},剩余发票是否为空{1},已到抄税期{2},已到锁死期{3}，密文{4}，校验码{5}", result.InvDate.ToLongTimeString(), _stateInfo.IsInvEmpty, (invoiceType == InvoiceType.transportation || invoiceType == InvoiceType.vehiclesales) ? _stateInfo.GetInvTypeInfo(invoiceType).IsRepTime : _stateInfo.IsRepReached, (invoiceType == InvoiceType.transportation || invoiceType == InvoiceType.vehiclesales) ? _stateInfo.GetInvTypeInfo(invoiceType).IsLockTime : _stateInfo.IsLockReached, result.InvCipher, result.InvVerify));
				break;
			}
			}
			result.InvResultEnum = InvResult.irSuccess;
			// Code 507 is reported as irWaste. Every other non-zero code, 539 included, is
			// reported as irFault.
			if (RetCode != 0)
			{
				result.InvResultEnum = InvResult.irFault;
				if (RetCode == 507)
				{
					result.InvResultEnum = InvResult.irWaste;
				}
			}
			TaxCardLogger.Debug(string.Format("=============================================================金税设备开具发票结束：返回值{0}", RetCode));
			stopwatch.Stop();
			TaxCardLogger.Debug(string.Format("开票接口执行总时间{0}========================================", stopwatch.Elapsed.TotalMilliseconds));
			return result;
		}

		/// <summary>
		/// The code starts at 80. A voided invoice adds 32, or subtracts 64 for a special taxpayer,
		/// and a negative invoice adds 16. Examples on an added-tax card: a negative invoice at
		/// 0.13 gives 80+16+1 = 97, and a special taxpayer voiding a positive invoice at 0.17 gives
		/// 80-64 = 16.
		/// </summary>
		private int ComputeTaxCode(bool isWaste, bool isNegative, double taxRate)
		{
			int num = 80;
			if (isWaste)
			{
				num += ((!IsSpecialTaxpayer) ? 32 : (-64));
			}
			if (isNegative)
			{
				num += 16;
			}
			switch (cardType)
			{
			case CTaxCardType.tctAddedTax:
			case CTaxCardType.tctAgentInv:
				// Rates are compared within 0.001. 0.17 adds nothing and 0.13 adds 1. For a
				// special taxpayer, any rate other than 0.06 adds 3 when it is 0.04 and 4
				// otherwise. Every remaining case adds 2.
				if (Math.Abs(taxRate - 0.17) >= 0.001)
				{
					if (Math.Abs(taxRate - 0.13) < 0.001)
					{
						num++;
					}
					else if (Math.Abs(taxRate - 0.06) >= 0.001 && IsSpecialTaxpayer)
					{
						num += (Math.Abs(taxRate - 0.04) < 0.001) ? 3 : 4;
					}
					else
					{
						num += 2;
					}
				}
				break;
			case CTaxCardType.tctFuelTax:
				// On fuel cards, the rate minus 0.5 is rounded by Convert.ToInt32. A rate of 0.17
				// gives -0.33, which adds 0.
				num += Convert.ToInt32(taxRate - 0.5);
				break;
			case CTaxCardType.tctWasteOld:
				num += 4;
				break;
			}
			return num;
		}

		public string PreMakeInvoice(byte[] cipher, int option = 0)
		{
			// Command 4/1 returns a device buffer pointer. The cipher bytes are written there
			// directly before command 21 tells the card their length.
			byte[] array = new byte[4]
			{
				4,
				1,
				0,
				0
			};
			IntPtr buffer;
			ReadTaxCardWithRetry(array, out buffer);
			int num = cipher.Length;
			for (int i = 0; i < num; i++)
			{
				Marshal.WriteByte(buffer, i, cipher[i]);
			}
			byte[] inData = BuildCommandBuffer(21, 0, new List<string>
			{
				"8",
				num.ToString()
			});
			_retCode = ReadTaxCardIntoBuffer(inData, responseBuffer);
			return "TCD_" + _retCode + "_" + CardSequence;
		}

		public string InvWaste(string invCode, string invNum, InvoiceType invoiceType, DateTime invDate, string purchaserRegistrationNo, double sum, double taxRate, double taxSum, byte[] signature, string addrIndex, object[] cpyTypeAndFlagAndlist, int option, out InvWasteResult result)
		{
			TaxCardLogger.Debug("=============================================================已开发票作废开始");
			TaxCardLogger.Debug(string.Format("金税设备开具发票:发票代码{0},发票号码{1},发票种类{2},开票日期{3},购方税号{4},不含税金额{5},税率{6},税额{7},签名{8},索引号{9}", invCode, invNum, (int)invoiceType, invDate.ToLongDateString(), purchaserRegistrationNo, sum, taxRate, taxSum, (signature == null) ? "null" : Encoding.GetEncoding("GBK").GetString(signature), addrIndex));
			result = new InvWasteResult();
			byte lROPTION = 0;
			// Voiding uses the same stock checks as issuing, with mode 3 for a non-negative sum
			// and 4 for a negative one.
			if (cpyTypeAndFlagAndlist != null && cpyTypeAndFlagAndlist.Length >= 2)
			{
				string text = (cpyTypeAndFlagAndlist[0] != null) ? cpyTypeAndFlagAndlist[0].ToString() : "";
				List<string> list = (cpyTypeAndFlagAndlist[1] != null) ? (cpyTypeAndFlagAndlist[1] as List<string>) : null;
				if (text == "1")
				{
					_retCode = 0;
					if (!_sqxxlist.ISCPYSC && !_sqxxlist.ISCPYJX)
					{
						_retCode = 12005;
						return "TCD_" + _retCode + "_" + CardSequence;
					}
					if (_sqxxlist.ISCPYJX)
					{
						lROPTION = 1;
						if (sum >= 0.0)
						{
							_retCode = ApplyOilStockChange(3, list, true);
						}
						else
						{
							_retCode = ApplyOilStockChange(4, list, true);
						}
					}
					if (_retCode != 0)
					{
						return "TCD_" + _retCode + "_" + CardSequence;
					}
				}
				else
				{
					TaxCardLogger.Debug("成品油标识为空，无法进行成品油发票校验或非成品油开成品油发票的校验。");
				}
			}
			List<string> list2 = new List<string>();
			list2.Add(invCode);
			list2.Add(invNum);
			list2.Add(ComputeTaxCode(true, sum < 0.0, taxRate).ToString());
			list2.Add(invDate.ToString("yyyyMMdd"));
			list2.Add(purchaserRegistrationNo);
			if (taxSum < 0.0)
			{
				double num = Math.Abs(taxSum);
				list2.Add(num.ToString());
			}
			else
			{
				list2.Add(taxSum.ToString());
			}
			if (sum < 0.0)
			{
				double num2 = Math.Abs(sum);
				list2.Add(num2.ToString());
			}
			else
			{
				list2.Add(sum.ToString());
			}
			byte[] array = BuildCommandBuffer(6, 0, list2);
			// The invoice type byte at 1000 is set only when SQInfo.DHYBZ is "Z" or "Y". The
			// signature length goes at 1001 and the signature at 1003, which differs from the
			// layout used by Invoice.
			if (SQInfo.DHYBZ != "" && (SQInfo.DHYBZ == "Z" || SQInfo.DHYBZ == "Y"))
			{
				array[1000] = Convert.ToByte((int)invoiceType);
			}
			byte[] bytes = BitConverter.GetBytes((ushort)signature.Length);
			bytes.CopyTo(array, 1001);
			signature.CopyTo(array, 1003);
			if (!string.IsNullOrEmpty(addrIndex))
			{
				// The address index is written big-endian right after the signature.
				byte[] bytes2 = BitConverter.GetBytes(Convert.ToUInt32(addrIndex));
				Array.Reverse(bytes2, 0, bytes2.Length);
				bytes2.CopyTo(array, 1003 + signature.Length);
			}
			array[997] = lROPTION;
			_retCode = ReadTaxCardIntoBuffer(array, responseBuffer);
			if (_retCode == 0)
			{
				if (lROPTION == 1)
				{
					if (sum >= 0.0)
					{
						ApplyOilStockChange(3, cpyTypeAndFlagAndlist[1] as List<string>, false);
					}
					else
					{
						ApplyOilStockChange(4, cpyTypeAndFlagAndlist[1] as List<string>, false);
					}
					_retCode = 0;
				}
				// On success, the first four response bytes are a big-endian address index, with
				// four 0xFF bytes meaning none.
				if (responseBuffer[0] != 255 || responseBuffer[1] != 255 || responseBuffer[2] != 255 || responseBuffer[3] != 255)
				{
					Array.Reverse(responseBuffer, 0, 4);
					uint num3 = BitConverter.ToUInt32(responseBuffer, 0);
					result.AddrIndex = num3.ToString();
				}
				try
				{
					// The void time is bit-packed. The year is 12 bits (byte 4 times 16 plus the
					// high nibble of byte 5) and the month is the low nibble of byte 5. The day is
					// the top 5 bits of byte 6, the hour is the low 3 bits of byte 6 followed by
					// the top 2 bits of byte 7, and the minute is the low 6 bits of byte 7.
					int num4 = responseBuffer[4] * 16 + (responseBuffer[5] >> 4);
					int num5 = responseBuffer[5] & 0xF;
					int num6 = responseBuffer[6] >> 3;
					int num7 = ((responseBuffer[6] & 7) << 2) + (responseBuffer[7] >> 6);
					int num8 = responseBuffer[7] & 0x3F;
					TaxCardLogger.Debug(string.Format("作废时间:年{0}月{1}日{2},时{3}分{4}", num4, num5, num6, num7, num8));
					// An out-of-range field makes the DateTime constructor throw. The exception is
					// swallowed, so WasteTime keeps its default.
					result.WasteTime = new DateTime(num4, num5, num6, num7, num8, 0);
				}
				catch (Exception)
				{
				}
			}
			TaxCardLogger.Debug(string.Format("=============================================================已开发票作废结束：返回值{0}", _retCode));
			return "TCD_" + _retCode + "_" + CardSequence;
		}

		public void RepairOpen(int month)
		{
			TaxCardLogger.Debug("开始发票修复 月" + month);
			if (IsRepairSupported && UseNewRepairRules)
			{
				// A month of zero or less counts back from December of the previous year: 0 gives
				// December and -1 gives November of SysYear-1.
				DateTime monthStart = (month <= 0) ? new DateTime(SysYear - 1, 12 + month, 1) : new DateTime(SysYear, month, 1);
				ulong timeIndex = 0uL;
				int num = 0;
				long num2 = _cardHelper.FindMonthStart(monthStart, IndexOffset, ref timeIndex, ref num);
				_cardHelper.MonthStartIndex = num2;
			}
		}

		public void RepairClose()
		{
			if (IsRepairSupported && UseNewRepairRules)
			{
				_cardHelper.Reset();
				_cardHelper.MonthStartIndex = 0L;
				_cardHelper.MonthInvCount = 0;
			}
			TaxCardLogger.Debug("发票修复结束");
		}

		public InvDetail GetInvDetail(long index)
		{
			TaxCardLogger.Debug(string.Format(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>发票修复开始，参数：Index={0}>>>>>>>>>>>>>>>>>>>>>>>>>>", index));
			// Cards whose _ecardType is above ECT_None shift the caller's index by IndexOffset
			// before reading.
			if (_ecardType > ECardType.ECT_None)
			{
				index += IndexOffset;
			}
			return QueryInvDetailRaw(index);
		}

		public InvDetail QueryInvDetailAdjusted(long index)
		{
			if (_ecardType > ECardType.ECT_None)
			{
				index += IndexOffset;
			}
			return ReadInvDetail(index, read_support_import: true);
		}

		private InvDetail QueryInvDetailRaw(long index)
		{
			return ReadInvDetail(index, read_support_import: true);
		}

		public string QueryInvInfo(string invCode, int invNum, string invIndex, string invSeqNo, DateTime invDate, out InvDetail invDetail, int option = 0)
		{
			TaxCardLogger.Debug(string.Format(">>>>>>>>>>>>>读取发票：发票代码{0}，发票号码{1}", invCode, invNum));
			invDetail = QueryInvInfo(invCode, invNum, invIndex, invSeqNo, invDate);
			return "TCD_" + _retCode + "_" + CardSequence;
		}

		private InvDetail QueryInvDetailByCode(string invCode, int invNum, double taxRate, bool isNegative, bool isWaste)
		{
			try
			{
				PrepareDevice();
				string item = ComputeTaxCode(isWaste, isNegative, taxRate).ToString();
				List<string> list = new List<string>();
				list.Add(invCode);
				list.Add(invNum.ToString());
				list.Add(item);
				byte[] inData = BuildCommandBuffer(4, 0, list);
				_retCode = ReadTaxCardIntoBuffer(inData, responseBuffer);
				return ParseInvDetail(true);
			}
			catch (Exception ex)
			{
				TaxCardLogger.Error(ex.ToString());
				throw;
			}
		}

		public InvDetail QueryInvInfo(string invCode, int invNum, string invIndex, string invSeqNo, DateTime invDate)
		{
			try
			{
				PrepareDevice();
				List<string> list = new List<string>();
				list.Add(invCode);
				list.Add(invNum.ToString());
				list.Add("F");
				byte[] array = BuildCommandBuffer(4, 0, list);
				// The optional index is written big-endian at 1000 and the sequence number in host
				// order at 1004. These are the same orders that Invoice used when decoding them.
				// The year follows as 2 bytes at 1008 and the month as one byte at 1010.
				if (!string.IsNullOrEmpty(invIndex))
				{
					uint value = Convert.ToUInt32(invIndex);
					byte[] bytes = BitConverter.GetBytes(value);
					Array.Reverse(bytes, 0, bytes.Length);
					bytes.CopyTo(array, 1000);
				}
				if (!string.IsNullOrEmpty(invSeqNo))
				{
					uint value2 = Convert.ToUInt32(invSeqNo);
					byte[] bytes2 = BitConverter.GetBytes(value2);
					bytes2.CopyTo(array, 1004);
				}
				byte[] bytes3 = BitConverter.GetBytes((ushort)invDate.Year);
				bytes3.CopyTo(array, 1008);
				array[1010] = (byte)invDate.Month;
				TaxCardLogger.Debug("发票查询接口,输入参数：" + BitConverter.ToString(array, 1000, 20));
				_retCode = ReadTaxCardIntoBuffer(array, responseBuffer);
				return ParseInvDetail(true);
			}
			catch (Exception ex)
			{
				TaxCardLogger.Error(ex.ToString());
				throw;
			}
		}

		public InvDetail GetOffLineInvDetial(int arg1, int arg2, int arg3)
		{
			PrepareDevice();
			List<string> list = new List<string>();
			list.Add(arg1.ToString());
			list.Add(arg2.ToString());
			list.Add(arg3.ToString());
			list.Add("1");
			byte[] inData = BuildCommandBuffer(4, 0, list);
			_retCode = ReadTaxCardIntoBuffer(inData, responseBuffer);
			return ParseInvDetail(true);
		}

		private InvDetail ReadInvDetail(long index, bool read_support_import)
		{
			try
			{
				TaxCardLogger.Debug(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>发票修复-1>>>>>>>>>>>>>>>>>>>>>>>>>");
				PrepareDevice();
				TaxCardLogger.Debug(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>发票修复-2>>>>>>>>>>>>>>>>>>>>>>>>>");
				List<string> list = new List<string>();
				list.Add(index.ToString());
				TaxCardLogger.Debug(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>发票修复-3>>>>>>>>>>>>>>>>>>>>>>>>>");
				// Subfunction 2 of command 4 reads by stored index, unlike subfunction 0, which
				// reads by code and number.
				byte[] inData = BuildCommandBuffer(4, 2, list);
				TaxCardLogger.Debug(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>发票修复-4>>>>>>>>>>>>>>>>>>>>>>>>>");
				TaxCardLogger.Debug("===============调用4功能号获取发票明细开始================");
				_retCode = ReadTaxCardIntoBuffer(inData, responseBuffer);
				TaxCardLogger.Debug("===============调用4功能号获取发票明细结束================");
				TaxCardLogger.Debug("===============解析发票明细开始================");
				InvDetail invDetail = ParseInvDetail(read_support_import);
				TaxCardLogger.Debug("===============解析发票明细结束================");
				// When repair is supported, OldTypeCode is rebuilt from the stored index under the
				// new rules or from the invoice date otherwise. The invoice number is padded to
				// eight digits, so 123 becomes "00000123", and KeyFlagNo and InvQryNo are updated
				// by reference.
				if (read_support_import && IsRepairSupported)
				{
					if (UseNewRepairRules)
					{
						invDetail.OldTypeCode = _cardHelper.RebuildByIndex(index, invDetail.TypeCode, invDetail.InvNo.ToString("00000000"), ref invDetail.KeyFlagNo, ref invDetail.InvQryNo);
					}
					else
					{
						invDetail.OldTypeCode = _cardHelper.RebuildByDate(invDetail.Date, invDetail.TypeCode, invDetail.InvNo.ToString("00000000"), ref invDetail.KeyFlagNo, ref invDetail.InvQryNo);
					}
				}
				GC.Collect();
				return invDetail;
			}
			catch (Exception ex)
			{
				TaxCardLogger.Error(ex.ToString());
				throw;
			}
		}
	}
}
