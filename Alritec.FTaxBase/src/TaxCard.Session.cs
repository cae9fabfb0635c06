/*
 * Partial TaxCard class for session-level work with the tax device: password prompts, closing or
 * resetting the open state, reading and writing device records, and building invoice ciphers.
 * Nearly every operation follows the same path. BuildCommandBuffer takes a command number and
 * string arguments, some callers add binary fields from offset 1000, and ReadTaxCardIntoBuffer
 * runs the command and fills a reply buffer. Most replies begin with a two-byte length, and the
 * status of each call is left in _retCode for callers to read through RetCode or ErrCode.
 * GetCurrentInvCode stores currentInvCode and the per-type limit fields, and CreateInvCipher logs
 * that stored code, so it is meant to run after a current-code query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using StockCrypto;
namespace Alritec.FTaxBase
{
	public partial class TaxCard
	{
		/// <summary>
		/// Verifies the level-one password, returning false on success and true on failure or
		/// cancel, with the reason in _retCode (11114 for a user cancel). It first tries an empty
		/// password, goes straight to level two on 509, and otherwise loops on the dialog. Codes 4
		/// or 509 offer level-two unlock, 16 or 235 report a bad length and re-prompt, 522 offers a
		/// retry, and any other nonzero code returns true at once.
		/// </summary>
		private bool VerifyLevelOnePassword()
		{
			// A probe with an empty password; code 0 means no prompt is needed.
			this._retCode = this.RunCardCommand(1, "");
			if (this.RetCode == 0)
			{
				return false;
			}
			if (this.RetCode == 509)
			{
				return this.VerifyLevelTwoPassword();
			}
			while (true)
			{
				InputPasswordForm inputPasswordForm = new InputPasswordForm();
				if (inputPasswordForm.ShowDialog() != DialogResult.OK)
				{
					this._retCode = 11114;
					return true;
				}
				string text;
				// An empty entry is replaced by the fixed default password before it is sent.
				if (inputPasswordForm.GetPassword().Length == 0)
				{
					text = "23456789";
				}
				else
				{
					text = inputPasswordForm.GetPassword();
				}
				// This attempt's code is kept in a local, so _retCode still holds the probe's
				// result unless a cancel overwrites it.
				int num = this.RunCardCommand(1, text);
				if (num == 0)
				{
					return false;
				}
				if (num == 4 || num == 509)
				{
					if (!MessageShow.ConfirmDlg("口令输入错误次数太多造成金税设备\n锁止，请输入二级口令解锁 ...", "口令错误"))
					{
						this._retCode = 11114;
						return true;
					}
					return this.VerifyLevelTwoPassword();
				}
				if (num == 16 || num == 235)
				{
					MessageShow.PromptDlg("金税设备口令长度不正确，请重新输入", "口令错误");
					inputPasswordForm.SetPassword("");
					continue;
				}
				if (num != 522)
				{
					return true;
				}
				if (!MessageShow.ConfirmDlg("金税设备口令输入错误，请重新输入 ...", "口令错误"))
				{
					this._retCode = 11114;
					return true;
				}
				inputPasswordForm.SetPassword("");
			}
		}
		/// <summary>
		/// Prompts for the level-two password until the device accepts it or the user cancels. On
		/// acceptance the device has reset the level-one password, and control returns to
		/// VerifyLevelOnePassword, so the two methods can call each other in turn. The return
		/// convention is the same: false means verified, true means failed, and 11114 is stored on
		/// cancel.
		/// </summary>
		private bool VerifyLevelTwoPassword()
		{
			InputPasswordForm inputPasswordForm = new InputPasswordForm();
			inputPasswordForm.SetCaption("输入金税设备二级口令");
			bool result;
			while (inputPasswordForm.ShowDialog() == DialogResult.OK)
			{
				this._retCode = this.RunCardCommand(2, inputPasswordForm.GetPassword());
				if (this.RetCode == 0)
				{
					MessageShow.PromptDlg("二级口令已正确输入，金税设备\n已成功重置一级口令。", "口令正确");
					result = this.VerifyLevelOnePassword();
					return result;
				}
				if (!MessageShow.ConfirmDlg("金税设备口令输入错误，请重新输入 ...", "口令错误"))
				{
					this._retCode = 11114;
					result = true;
					return result;
				}
				inputPasswordForm.SetPassword("");
			}
			this._retCode = 11114;
			result = true;
			return result;
		}
		/// <summary>
		/// The input is data[0] = n, then n-1 values, then a checksum byte at data[n] that must
		/// equal their sum mod 256. On a match the values are sorted in descending order by
		/// selection sort and each one is written as value/10 followed by a comma. For example {4,
		/// 25, 73, 40, 138}: the sum 138 matches, the sorted values are 73, 40, 25, and the result
		/// is "7,4,2,".
		/// </summary>
		private string GetSortedTenthsString(byte[] data)
		{
			// n must be at most 31 because the work array holds 30 values; n = 0 gives an empty
			// string.
			int num = (int)data[0];
			byte[] array = new byte[30];
			byte b = 0;
			int i;
			for (i = 1; i < num; i++)
			{
				array[i - 1] = data[i];
				// The byte sum wraps at 256, which matches a one-byte checksum.
				b += data[i];
			}
			if (b != data[num])
			{
				// A checksum mismatch sets the count to zero, so the method returns an empty
				// string rather than throwing.
				num = 0;
			}
			else
			{
				num--;
			}
			for (int j = 0; j < num; j++)
			{
				byte b2 = array[j];
				i = j;
				for (int k = j + 1; k < num; k++)
				{
					if (array[k] > b2)
					{
						b2 = array[k];
						i = k;
					}
				}
				if (i != j)
				{
					byte b3 = array[j];
					array[j] = array[i];
					array[i] = b3;
				}
			}
			string text = "";
			for (i = 0; i < num; i++)
			{
				text = text + ((int)(array[i] / 10)).ToString() + ",";
			}
			return text;
		}
		/// <summary>
		/// Reads a length-prefixed GBK string with subcommand "B" of command 21 into _compressCode,
		/// which is left unchanged if the call fails.
		/// </summary>
		private void LoadCompressCode()
		{
			List<string> list = new List<string>();
			byte[] array = new byte[71680];
			list.Clear();
			list.Add("B");
			list.Add("1");
			byte[] array2 = this.BuildCommandBuffer(21, 0, list);
			this._retCode = this.ReadTaxCardIntoBuffer(array2, array);
			if (this._retCode == 0)
			{
				ushort num = BitConverter.ToUInt16(array, 0);
				// The two-byte length is read in the platform's byte order and gives the number of
				// bytes after the prefix.
				this._compressCode = Encoding.GetEncoding("GBK").GetString(array, 2, (int)num);
			}
		}
		/// <summary>
		/// Sends subcommand "A" and keeps only the status; the reply is discarded, and the command
		/// bytes are logged as GBK text.
		/// </summary>
		public void CheckInOutBSP()
		{
			List<string> list = new List<string>();
			byte[] array = new byte[71680];
			list.Clear();
			list.Add("A");
			list.Add("0");
			byte[] buf = this.BuildCommandBuffer(21, 0, list);
			this._retCode = this.ReadTaxCardIntoBuffer(buf, array);
			TaxCardLogger.Debug("调用接口：" + Encoding.GetEncoding("GBK").GetString(buf));
		}
		/// <summary>
		/// Issues the same "y" command three times and collects one ClearCardInfo from each
		/// successful reply whose kind and period bytes (2 and 3) are both not 255. A reply with
		/// either byte at 255 sets _retCode to -1, and _retCode ends up holding the last attempt's
		/// result, so earlier failures are only visible in the log.
		/// </summary>
		public List<ClearCardInfo> UpdateUpLoadFlag()
		{
			List<ClearCardInfo> list = new List<ClearCardInfo>();
			List<string> list2 = new List<string>();
			list2.Clear();
			list2.Add("y");
			list2.Add("1");
			byte[] buf = this.BuildCommandBuffer(21, 0, list2);
			for (int i = 0; i < 3; i++)
			{
				byte[] array = new byte[71680];
				this._retCode = this.ReadTaxCardIntoBuffer(buf, array);
				TaxCardLogger.Debug("调用更新发票上传标志" + i.ToString() + ":返回值-" + this._retCode.ToString());
				if (this._retCode == 0)
				{
					ClearCardInfo clearCardInfo = default(ClearCardInfo);
					if (array[2] != 255 && array[3] != 255)
					{
						clearCardInfo.InvKind = (ushort)array[2];
						clearCardInfo.InvPeriod = (ushort)array[3];
						// Bytes 4 and 5 pack a 12-bit value and a 4-bit value. For example 0x10
						// and 0x25 give 16*16+2 = 258 and 5, so CSTime is "25805".
						int num = (int)(array[4] * 16 + (array[5] >> 4));
						int num2 = (int)(array[5] & 15);
						clearCardInfo.CSTime = num.ToString() + num2.ToString("D2");
						list.Add(clearCardInfo);
						TaxCardLogger.Debug(string.Concat(new object[]
						{
							"调用更新发票上传标志",
							i.ToString(),
							":返回内容-",
							clearCardInfo.InvKind,
							"-",
							clearCardInfo.InvPeriod,
							"-",
							num,
							num2,
							clearCardInfo.CSTime
						}));
					}
					else
					{
						this._retCode = -1;
					}
				}
			}
			TaxCardLogger.Debug("更新发票上传标志,返回结果数：" + list.Count.ToString());
			return list;
		}
		/// <summary>
		/// Drops the session without user feedback. The close command 3 is sent only when the
		/// driver is not already closed, and its status is ignored. The flags and tax number are
		/// cleared even when the card was not open, and taxUtil.method_3 runs in finally whether or
		/// not an exception was thrown.
		/// </summary>
		private bool ResetOpenState()
		{
			bool result2;
			try
			{
				if (this._isTaxOpen)
				{
					bool flag = this.ReadDriveState() != DrvState.dsClose;
					if (flag)
					{
						byte[] buf = this.BuildCommandBuffer(3, 0, null);
						this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
					}
					this.CallTaxUtilNoArgs();
				}
				this._isTaxOpen = false;
				this.isCertLoggedIn = false;
				this._taxNumber = "";
				result2 = true;
			}
			catch (Exception value)
			{
				TaxCardLogger.Error(value.ToString());
				result2 = false;
			}
			finally
			{
				if (this.taxUtil != null)
				{
					this.taxUtil.method_3();
				}
			}
			return result2;
		}
		/// <summary>
		/// Like ResetOpenState, but it shows a wait message and keeps the status of close command 3
		/// in _retCode. For certificate sessions outside training mode it also closes the
		/// certificate device, and that step can replace _retCode. _taxNumber is cleared only when
		/// the card was open.
		/// </summary>
		public bool TaxCardClose()
		{
			bool result2;
			try
			{
				if (this._isTaxOpen)
				{
					MessageShow.MsgWait("正在关闭金税设备 ...");
					bool flag = this.ReadDriveState() != DrvState.dsClose;
					if (flag)
					{
						byte[] buf = this.BuildCommandBuffer(3, 0, null);
						this._retCode = this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
					}
					this.CallTaxUtilNoArgs();
					this._taxNumber = "";
					if (this.IsUseCert)
					{
						if (!this.IsTrain)
						{
							try
							{
								if (this.isCertLoggedIn)
								{
									this.CloseDevice();
									// A failed certificate close is reported as "777777" followed
									// by the code, with the raw code kept in caErrorCode. Example:
									// 5 becomes 7777775. A code of four or more digits, or a
									// negative one, makes Convert.ToInt32 throw, and the catch
									// below then keeps the raw code.
									if (this._retCode != 0)
									{
										this.caErrorCode = this._retCode;
										this._retCode = Convert.ToInt32("777777" + this._retCode.ToString());
									}
								}
							}
							catch
							{
								// Reached when CloseDevice or the conversion throws. TryParse is
								// used here so that a code that still cannot be prefixed leaves
								// _retCode as it is.
								int code;
								if (this._retCode != 0 && int.TryParse("777777" + this._retCode.ToString(), out code))
								{
									this.caErrorCode = this._retCode;
									this._retCode = code;
								}
							}
						}
					}
					MessageShow.MsgWait();
				}
				this._isTaxOpen = false;
				this.isCertLoggedIn = false;
				result2 = true;
			}
			catch (Exception value)
			{
				TaxCardLogger.Error(value.ToString());
				result2 = false;
			}
			finally
			{
				if (this.taxUtil != null)
				{
					this.taxUtil.method_3();
				}
			}
			return result2;
		}
		/// <summary>
		/// Returns a fixed status string and passes back the cached serial through machineNumber.
		/// </summary>
		public string GetInvControlNum(out string machineNumber, int reserved = 0)
		{
			machineNumber = this.GetInvControlNum();
			TaxCardLogger.Debug("取机器编号:" + machineNumber);
			return "TCD_0_21";
		}
		/// <summary>
		/// Does not query the device; it clears _retCode and returns the cardSerial value already
		/// held.
		/// </summary>
		public string GetInvControlNum()
		{
			this._retCode = 0;
			TaxCardLogger.Debug("取机器编号2:" + this.cardSerial);
			return this.cardSerial;
		}
		/// <summary>
		/// Builds "first,second" from reply fields at offsets 2 and 11, skipping byte 10. A 24-byte
		/// payload has a 12-character second field, and any other length takes 9 characters. An
		/// empty string comes back on failure.
		/// </summary>
		public string GetInvControlBSNum()
		{
			this.PrepareDevice();
			List<string> list = new List<string>();
			string text = string.Empty;
			list.Clear();
			list.Add("d");
			list.Add("0");
			byte[] buf = this.BuildCommandBuffer(21, 0, list);
			this._retCode = this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
			if (this._retCode == 0)
			{
				ushort num = BitConverter.ToUInt16(this.responseBuffer, 0);
				if (num == 24)
				{
					text += Encoding.Default.GetString(this.responseBuffer, 2, 8);
					text += ",";
					text += Encoding.Default.GetString(this.responseBuffer, 11, 12);
				}
				else
				{
					text += Encoding.Default.GetString(this.responseBuffer, 2, 8);
					text += ",";
					text += Encoding.Default.GetString(this.responseBuffer, 11, 9);
				}
			}
			return text;
		}
		/// <summary>
		/// Copies the length-prefixed payload of subcommand "r" without checking _retCode, so
		/// callers must check RetCode before trusting the bytes.
		/// </summary>
		public byte[] ReadCompanyInfo()
		{
			byte[] buf = this.BuildCommandBuffer(21, 0, new List<string>
			{
				"r",
				"0"
			});
			byte[] array = new byte[71680];
			this._retCode = this.ReadTaxCardIntoBuffer(buf, array);
			ushort num = BitConverter.ToUInt16(array, 0);
			byte[] array2 = new byte[(int)num];
			for (int i = 0; i < (int)num; i++)
			{
				array2[i] = array[i + 2];
			}
			return array2;
		}
		/// <summary>
		/// Queries subcommand "L" with the report type at command offset 1000, which is truncated
		/// to one byte. The reply holds two timestamps, each a two-byte year followed by month,
		/// day, hour and minute bytes at offsets 2 and 8. Out-of-range fields make the DateTime
		/// constructor throw, and on failure both outputs stay at default(DateTime).
		/// </summary>
		public void GetReportTimes(int reportType, out DateTime startTime, out DateTime endTime)
		{
			List<string> list = new List<string>();
			byte[] array = new byte[71680];
			startTime = default(DateTime);
			endTime = default(DateTime);
			list.Add("L");
			list.Add("1");
			byte[] buf = this.BuildCommandBuffer(21, 0, list);
			buf[1000] = (byte)reportType;
			this._retCode = this.ReadTaxCardIntoBuffer(buf, array);
			if (this._retCode == 0)
			{
				int year = (int)BitConverter.ToUInt16(array, 2);
				int month = (int)array[4];
				int day = (int)array[5];
				int hour = (int)array[6];
				int minute = (int)array[7];
				startTime = new DateTime(year, month, day, hour, minute, 0);
				year = (int)BitConverter.ToUInt16(array, 8);
				month = (int)array[10];
				day = (int)array[11];
				hour = (int)array[12];
				minute = (int)array[13];
				endTime = new DateTime(year, month, day, hour, minute, 0);
			}
		}
		/// <summary>
		/// Ignores both arguments and always returns the same success status string.
		/// </summary>
		public string GeneralCmdHandle(string command, string parameter)
		{
			return "TCD_0_0";
		}
		/// <summary>
		/// The ReadTaxCardWithRetry call with {4,1,0,0} yields a native pointer, and the payload is
		/// written there byte by byte before "s" is sent with the byte count. companyData must hold
		/// at least length bytes. After a successful update the card is restarted, and a failed
		/// restart is reported as 706.
		/// </summary>
		public void UpdateCompanyInfo(byte[] companyData, uint length)
		{
			byte[] rgb = new byte[]
			{
				4,
				1,
				0,
				0
			};
			IntPtr intPtr;
			this.ReadTaxCardWithRetry(rgb, out intPtr);
			for (int i = 0; (long)i < (long)((ulong)length); i++)
			{
				Marshal.WriteByte(intPtr, i, companyData[i]);
			}
			List<string> list = new List<string>();
			byte[] array = new byte[71680];
			list.Add("s");
			list.Add(length.ToString());
			byte[] buf = this.BuildCommandBuffer(21, 0, list);
			this._retCode = this.ReadTaxCardIntoBuffer(buf, array);
			if (this._retCode == 0)
			{
				this._retCode = this.ReStartTaxCard();
				if (this._retCode != 0)
				{
					this._retCode = 706;
				}
			}
		}
		/// <summary>
		/// Writes uploadData to the native buffer the same way as UpdateCompanyInfo, then sends "t"
		/// with the data length and puts uploadKind as two bytes at offset 1000. It returns 0 when
		/// the call fails or the payload is not exactly one byte, and otherwise returns that byte
		/// plus one, so a reply byte of 2 returns 3. The time taken is logged.
		/// </summary>
		public int UpdateInvUploadFlag(byte[] uploadData, int uploadKind, string reserved = "")
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			byte[] rgb = new byte[]
			{
				4,
				1,
				0,
				0
			};
			IntPtr intPtr;
			this.ReadTaxCardWithRetry(rgb, out intPtr);
			for (int i = 0; i < uploadData.Length; i++)
			{
				Marshal.WriteByte(intPtr, i, uploadData[i]);
			}
			List<string> list = new List<string>();
			byte[] array = new byte[71680];
			list.Add("t");
			list.Add(uploadData.Length.ToString());
			byte[] buf = this.BuildCommandBuffer(21, 0, list);
			byte[] bytes = BitConverter.GetBytes((ushort)uploadKind);
			bytes.CopyTo(buf, 1000);
			this._retCode = this.ReadTaxCardIntoBuffer(buf, array);
			int result = 0;
			if (this._retCode == 0)
			{
				ushort num = BitConverter.ToUInt16(array, 0);
				if (num == 1)
				{
					result = (int)array[2];
					result++;
				}
			}
			stopwatch.Stop();
			long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
			TaxCardLogger.Debug("=========21T花费时间：" + elapsedMilliseconds);
			return result;
		}
		/// <summary>
		/// Sends subcommand "u" and keeps only the status.
		/// </summary>
		public void SetOffLineState()
		{
			byte[] buf = this.BuildCommandBuffer(21, 0, new List<string>
			{
				"u",
				"0"
			});
			this._retCode = this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
		}
		/// <summary>
		/// True when the "n" reply has any of bytes 2–5 different from 255; 255 in all four bytes
		/// means no offline invoice.
		/// </summary>
		public bool IsOffLineInv()
		{
			byte[] buf = this.BuildCommandBuffer(21, 0, new List<string>
			{
				"n",
				"0"
			});
			this._retCode = this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
			if (this._retCode != 0)
			{
				return false;
			}
			for (int i = 0; i < 4; i++)
			{
				if (this.responseBuffer[i + 2] != 255)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Formats the first length bytes as upper-case hex, each followed by a space, so {0x0A,
		/// 0xFF} gives "0A FF ".
		/// </summary>
		public string ByteToString(byte[] data, int length)
		{
			string text = "";
			for (int i = 0; i < length; i++)
			{
				text += string.Format("{0:X2} ", data[i]);
			}
			return text;
		}
		/// <summary>
		/// Uses the same "n" query as IsOffLineInv, but also decodes the entry. A 4-byte payload
		/// holds only a packed time, and InvNo and TypeCode are then zeroed. A longer payload holds
		/// an index, an invoice number, a 5-byte code and a packed time. Payloads shorter than 4
		/// bytes, or bytes 2–5 all at 255, give false.
		/// </summary>
		public bool GetFirstOffLineInv(out InvSimpleDetail detail)
		{
			detail = default(InvSimpleDetail);
			List<string> list = new List<string>();
			bool result = false;
			list.Add("n");
			list.Add("0");
			byte[] buf = this.BuildCommandBuffer(21, 0, list);
			this._retCode = this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
			TaxCardLogger.Debug("GetFirstOffLineInv,return code:" + this._retCode.ToString() + "16进制:" + this.ByteToString(this.responseBuffer, 50));
			bool result2;
			if (this._retCode == 0)
			{
				for (int i = 0; i < 4; i++)
				{
					if (this.responseBuffer[i + 2] != 255)
					{
						result = true;
						ushort num = BitConverter.ToUInt16(this.responseBuffer, 0);
						if (num < 4)
						{
							result2 = false;
							return result2;
						}
						if (num == 4)
						{
							if (result)
							{
								// The packed time uses 12 bits for the year, 4 for the month, 5
								// for the day, 5 for the hour and 6 for the minute. For example,
								// byte 4 = 0x0D and byte 5 = 0x4A give day 1, hour 5*4+1 = 21 and
								// minute 10.
								int year = (int)(this.responseBuffer[2] * 16 + (this.responseBuffer[3] >> 4));
								int month = (int)(this.responseBuffer[3] & 15);
								int day = (int)(this.responseBuffer[4] >> 3);
								int hour = (int)((this.responseBuffer[4] & 7) * 4 + (this.responseBuffer[5] >> 6));
								int minute = (int)(this.responseBuffer[5] & 63);
								detail.InvNo = 0u;
								detail.TypeCode = "";
								detail.OffTime = new DateTime(year, month, day, hour, minute, 0);
								result2 = result;
								return result2;
							}
						}
						if (result)
						{
							if (this.responseBuffer[2] == 255 && this.responseBuffer[3] == 255 && this.responseBuffer[4] == 255 && this.responseBuffer[5] == 255)
							{
								detail.Index = "";
							}
							else
							{
								// The index is stored big-endian; the reversal changes the shared
								// responseBuffer in place before it is read as a little-endian
								// value.
								Array.Reverse(this.responseBuffer, 2, 4);
								detail.Index = BitConverter.ToUInt32(this.responseBuffer, 2).ToString();
							}
							detail.InvNo = BitConverter.ToUInt32(this.responseBuffer, 6);
							byte[] array = new byte[5];
							for (int j = 0; j < 5; j++)
							{
								array[j] = this.responseBuffer[j + 10];
							}
							// A code whose first byte has both top bits set goes through
							// BuildInvoiceCode; any other code goes through ParseTypeCode.
							if ((array[0] & 192) != 192)
							{
								detail.TypeCode = this.ParseTypeCode(array, 5);
							}
							else
							{
								detail.TypeCode = this.BuildInvoiceCode(array);
							}
							int year = (int)(this.responseBuffer[15] * 16 + (this.responseBuffer[16] >> 4));
							int month = (int)(this.responseBuffer[16] & 15);
							int day = (int)(this.responseBuffer[17] >> 3);
							int hour = (int)((this.responseBuffer[17] & 7) * 4 + (this.responseBuffer[18] >> 6));
							int minute = (int)(this.responseBuffer[18] & 63);
							detail.OffTime = new DateTime(year, month, day, hour, minute, 0);
							result2 = result;
							return result2;
						}
						result2 = result;
						return result2;
					}
				}
				result2 = result;
			}
			else
			{
				result2 = result;
			}
			return result2;
		}
		/// <summary>
		/// Reads two money values in cents from the "w" reply, with the invoice type at offset
		/// 1000; Convert.ToByte throws if the type is above 255. Both amounts stay 0 when the call
		/// fails.
		/// </summary>
		public OfflineInvAmount GetOfflineInvAmout(InvoiceType invoiceType)
		{
			List<string> list = new List<string>();
			OfflineInvAmount result;
			result = default(OfflineInvAmount);
			list.Add("w");
			list.Add("1");
			byte[] array = this.BuildCommandBuffer(21, 0, list);
			array[1000] = Convert.ToByte((int)invoiceType);
			byte[] array2 = new byte[71680];
			this._retCode = this.ReadTaxCardIntoBuffer(array, array2);
			if (this._retCode == 0)
			{
				// The eight-byte reads at offsets 2 and 8 overlap, so taking the value modulo 2^48
				// keeps only each field's own six bytes.
				ulong num = BitConverter.ToUInt64(array2, 2);
				string text;
				ulong num2 = num % 281474976710656uL;
				text = num2.ToString();
				// The digits are padded to three so that a decimal point can go before the last
				// two; 12345 becomes 123.45 and 7 becomes "007", which gives 0.07.
				while (text.Length < 3)
				{
					text = "0" + text;
				}
				result.InvTotalAmount = Convert.ToDouble(text.Substring(0, text.Length - 2) + "." + text.Substring(text.Length - 2, 2));
				num = BitConverter.ToUInt64(array2, 8);
				text = (num % 281474976710656uL).ToString();
				while (text.Length < 3)
				{
					text = "0" + text;
				}
				result.InvAmount = Convert.ToDouble(text.Substring(0, text.Length - 2) + "." + text.Substring(text.Length - 2, 2));
			}
			return result;
		}
		/// <summary>
		/// Wrapper that returns the status string after the query.
		/// </summary>
		public string GetCurrentInvCode(InvoiceType invoiceType, int reserved, out InvCodeNum invCode)
		{
			invCode = this.GetCurrentInvCode(invoiceType);
			return this.ErrCode;
		}
		/// <summary>
		/// Queries the current invoice number and code with command 5 and caches them in
		/// currentInvCode. For user-tax cards it also derives the per-type limit. When ISXGM is
		/// set, XGMKZPBZ is "0" and the type is special, it refuses with 1999. If the driver is not
		/// open, a default result is returned and the cached code is left unchanged.
		/// </summary>
		public InvCodeNum GetCurrentInvCode(InvoiceType invoiceType)
		{
			InvCodeNum result;
			if (this.QYLX.ISXGM && this._sqInfo.XGMKZPBZ == "0" && invoiceType == InvoiceType.special)
			{
				this._retCode = 1999;
				result = default(InvCodeNum);
			}
			else
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				InvCodeNum result2 = default(InvCodeNum);
				this.currentInvoiceType = invoiceType;
				if (this.ReadDriveState() == DrvState.dsOpen)
				{
					List<string> list = new List<string>();
					for (int i = 0; i < 7; i++)
					{
						list.Add("0");
					}
					// Only cards at or above tctUserTax get the invoice type as an eighth
					// argument.
					if (this.cardType >= CTaxCardType.tctUserTax)
					{
						int value = (int)this.currentInvoiceType;
						list.Add(value.ToString());
					}
					byte[] buf = this.BuildCommandBuffer(5, 0, list);
					if (this.SQInfo.DHYBZ != "")
					{
						// When DHYBZ is "Z" or "Y", the type is also placed at binary offset 1000.
						if (this.SQInfo.DHYBZ == "Z" || this.SQInfo.DHYBZ == "Y")
						{
							buf[1000] = Convert.ToByte((int)invoiceType);
						}
					}
					this._retCode = this.ReadTaxCardIntoBuffer(buf, this.responseBuffer);
					if (this._retCode == 0)
					{
						// Reply layout: a four-byte number at offset 0 padded to 8 digits, a
						// 5-byte code at 4–8, the limit byte at 9, and the end number at 10.
						uint num = BitConverter.ToUInt32(this.responseBuffer, 0);
						byte[] array = new byte[5];
						for (int j = 0; j < 5; j++)
						{
							array[j] = this.responseBuffer[j + 4];
						}
						string text = num.ToString();
						if (text.Length < 8)
						{
							text = text.PadLeft(8, '0');
						}
						result2.InvNum = text;
						// An all-zero number means no current invoice, and the code becomes ten
						// zeros without being decoded.
						if (result2.InvNum == "00000000")
						{
							result2.InvTypeCode = new string('0', 10);
						}
						else
						{
							if ((array[0] & 192) != 192)
							{
								result2.InvTypeCode = this.ParseTypeCode(array, 5);
							}
							else
							{
								result2.InvTypeCode = this.BuildInvoiceCode(array);
							}
						}
						result2.EndNum = BitConverter.ToUInt32(this.responseBuffer, 10).ToString();
					}
					if (this._retCode == 0 && this.cardType >= CTaxCardType.tctUserTax)
					{
						int num2 = (int)this.responseBuffer[9];
						int num3;
						// A limit byte of 0 gives exponent 8; any other value v gives v-46, so 53
						// gives 7. The result of ToPow10 becomes the limit text for this invoice
						// type.
						if (num2 == 0)
						{
							num3 = 8;
						}
						else
						{
							num3 = num2 - 46;
						}
						this._currentLimitText = CommonTool.ToPow10(num3).ToString();
						switch (invoiceType)
						{
						case InvoiceType.special:
							this._fixedLimitPrimary = this._currentLimitText;
							break;
						case InvoiceType.common:
							this._fixedLimitSecondary = this._currentLimitText;
							break;
						case InvoiceType.transportation:
							this._transportationLimit = this._currentLimitText;
							break;
						case InvoiceType.vehiclesales:
							this._vehicleSalesLimit = this._currentLimitText;
							break;
						case InvoiceType.volticket:
							this._volticketLimit = this._currentLimitText;
							break;
						case InvoiceType.Electronic:
							this._electronicLimit = this._currentLimitText;
							break;
						}
					}
					this.currentInvCode = result2;
					this.currentInvoiceType = invoiceType;
				}
				stopwatch.Stop();
				TaxCardLogger.Debug(string.Format("获取当前代码号码执行总时间========================================{0}", stopwatch.Elapsed.TotalMilliseconds.ToString()));
				result = result2;
			}
			return result;
		}
		/// <summary>
		/// Wrapper that returns the status string after building the cipher.
		/// </summary>
		public string CreateInvCipher(string buyerTaxCode, double amount, double taxRate, double taxAmount, string detail, string redNoticeNo, byte[] encryptData, InvoiceType invoiceType, object[] extendInfo, object[] reserveInfo, int reserved, out string cipher)
		{
			cipher = this.CreateInvCipher(buyerTaxCode, amount, taxRate, taxAmount, detail, redNoticeNo, encryptData, invoiceType, extendInfo, reserveInfo);
			return this.ErrCode;
		}
		/// <summary>
		/// Builds the argument list for cipher command 25 from the invoice figures and puts the GBK
		/// detail bytes after it: their length at offset 1000 and the bytes at 1004. The
		/// length-prefixed GBK reply is the cipher, and an empty string is returned on failure. The
		/// same small-taxpayer restriction as GetCurrentInvCode gives code 1999.
		/// </summary>
		public string CreateInvCipher(string buyerTaxCode, double amount, double taxRate, double taxAmount, string detail, string redNoticeNo, byte[] encryptData, InvoiceType invoiceType, object[] extendInfo, object[] reserveInfo)
		{
			string result;
			if (this.QYLX.ISXGM && this._sqInfo.XGMKZPBZ == "0" && invoiceType == InvoiceType.special)
			{
				this._retCode = 1999;
				result = "";
			}
			else
			{
				TaxCardLogger.Debug(string.Format("=============================================================生成密文开始", new object[0]));
				TaxCardLogger.Debug(string.Format("生成发票密文:购方税号{0},金额{1},税率{2},税额{3},发票明细串{4},红票通知单编号{5},汉字防伪加密串{6},发票种类{7}", new object[]
				{
					buyerTaxCode,
					amount.ToString(),
					taxRate.ToString(),
					taxAmount.ToString(),
					detail,
					redNoticeNo,
					(encryptData != null) ? ("[" + encryptData.Length.ToString() + "]") : "null",
					((int)invoiceType).ToString()
				}));
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				int length = redNoticeNo.Length;
				string text;
				// A red notice number of 16 or more characters is split: the last three characters
				// go into the third argument, and the rest replace the detail argument when the
				// detail is long.
				if (length < 16)
				{
					text = redNoticeNo;
				}
				else
				{
					int length2 = redNoticeNo.Length;
					text = redNoticeNo.Substring(length2 - 3, 3);
				}
				byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(detail);
				// A 32-byte block starting with "BarcodeKey" is prepended to the detail bytes,
				// except for transportation and vehicle-sales invoices.
				if (encryptData != null && encryptData.Length == 32 && Encoding.Default.GetString(encryptData, 0, 10) == "BarcodeKey" && invoiceType != InvoiceType.transportation && invoiceType != InvoiceType.vehiclesales)
				{
					bytes = CommonTool.ByteArrayMerge(encryptData, bytes);
				}
				int length3 = bytes.Length;
				string text2;
				// Detail of up to 20 bytes is passed inline; longer detail is sent only as the
				// binary payload, and this argument then carries ten zeros or the red notice
				// prefix.
				if (length3 > 20)
				{
					if (length < 16)
					{
						text2 = "0000000000";
					}
					else
					{
						int length4 = redNoticeNo.Length;
						text2 = redNoticeNo.Substring(0, length4 - 3);
					}
				}
				else
				{
					text2 = detail;
				}
				List<string> list = new List<string>();
				list.Add(this.ComputeTaxCode(false, amount < 0.0, taxRate).ToString());
				list.Add(taxRate.ToString("0.00"));
				list.Add(text);
				// Fuel cards send the buyer tax code as it is. Other cards encode it: each
				// character is XORed with 193 and with its position mod 16, and every character
				// except the last three is also XORed with one of the last three characters in
				// turn. Each result then becomes two letters, the high nibble added to 'a' and the
				// low nibble added to 'k'. A one-character code "1" gives 49^193 = 240, which
				// becomes "pk".
				if (this.cardType != CTaxCardType.tctFuelTax)
				{
					string text3 = "";
					int length5 = buyerTaxCode.Length;
					for (int i = 0; i < buyerTaxCode.Length; i++)
					{
						int num = (int)buyerTaxCode[i];
						num ^= 193;
						num ^= i % 16;
						if (i < length5 - 3)
						{
							num ^= (int)buyerTaxCode[length5 - 1 - i % 3];
						}
						text3 += (char)((num >> 4) + 97);
						text3 += (char)((num & 15) + 107);
					}
					list.Add(text3);
				}
				else
				{
					list.Add(buyerTaxCode);
				}
				// Amounts are sent as absolute values; the sign goes only into the ComputeTaxCode
				// argument.
				list.Add((taxAmount < 0.0) ? Math.Abs(taxAmount).ToString() : taxAmount.ToString());
				list.Add((amount < 0.0) ? Math.Abs(amount).ToString() : amount.ToString());
				list.Add(text2);
				if (this.cardType >= CTaxCardType.tctUserTax)
				{
					List<string> list2 = list;
					int value = (int)invoiceType;
					list2.Add(value.ToString());
				}
				if (invoiceType == InvoiceType.transportation)
				{
					list.Add("0");
				}
				else if (invoiceType == InvoiceType.vehiclesales)
				{
					string text4 = detail;
					for (int j = 0; j < 3; j++)
					{
						text4 = text4.Substring(text4.IndexOf("\n") + 1);
					}
					text4 = text4.Substring(0, text4.IndexOf("\n"));
					text4 = text4.Replace(" ", "[");
					if (text4.Length > 17)
					{
						text4 = text4.Substring(0, 17);
					}
					TaxCardLogger.Info("OldTypeCode" + detail);
					TaxCardLogger.Info("机动车销售统一发票需要解析车架号:" + text4);
					list.Add(text4);
				}
				else if (invoiceType == InvoiceType.secondhandcar)
				{
					string text5 = detail;
					for (int k = 0; k < 19; k++)
					{
						text5 = text5.Substring(text5.IndexOf("\n") + 1);
					}
					text5 = text5.Substring(0, text5.IndexOf("\n"));
					text5 = text5.Replace(" ", "[");
					TaxCardLogger.Debug("车架号：" + text5);
					list.Add(text5);
				}
				else
				{
					list.Add("0");
				}
				string item = "0";
				// The ncp flag is set only when the first extend item reads "NCPSG", ignoring
				// case.
				if (extendInfo != null && extendInfo.Length > 0 && extendInfo[0] != null && !string.IsNullOrEmpty(extendInfo[0].ToString()) && extendInfo[0].ToString().ToUpper() == "NCPSG")
				{
					item = "ncp";
				}
				list.Add(item);
				byte[] array = this.BuildCommandBuffer(25, 0, list);
				TaxCardLogger.Debug("生成密文参数：" + BitConverter.ToString(array, 0, 200));
				int num2 = bytes.Length;
				byte[] bytes2 = BitConverter.GetBytes((uint)num2);
				bytes2.CopyTo(array, 1000);
				bytes.CopyTo(array, 1004);
				Stopwatch stopwatch2 = new Stopwatch();
				stopwatch2.Start();
				this._retCode = this.ReadTaxCardIntoBuffer(array, this.responseBuffer);
				stopwatch2.Stop();
				TaxCardLogger.Debug(string.Format("调用底层生成密文执行时间========================================{0}", stopwatch2.Elapsed.TotalMilliseconds.ToString()));
				string text6 = string.Empty;
				if (this._retCode == 0)
				{
					ushort num3 = BitConverter.ToUInt16(this.responseBuffer, 0);
					text6 = Encoding.GetEncoding("GBK").GetString(this.responseBuffer, 2, (int)num3);
					TaxCardLogger.Debug(string.Format("生成密文：代码{0},号码{1},密文{2}", this.currentInvCode.InvTypeCode.ToString(), this.currentInvCode.InvNum.ToString(), text6));
				}
				TaxCardLogger.Debug(string.Format("=============================================================生成密文结束：返回值{0}", this._retCode));
				stopwatch.Stop();
				TaxCardLogger.Debug(string.Format("生成密文接口执行总时间========================================{0}", stopwatch.Elapsed.TotalMilliseconds.ToString()));
				result = text6;
			}
			return result;
		}
		/// <summary>
		/// Wrapper that returns "TCD_" followed by _retCode and CardSequence, separated by an
		/// underscore.
		/// </summary>
		public string Invoice(string nsrsbh, double sum, double taxRate, double taxSum, string detail, string redInv, byte[] encString, InvoiceType invoiceType, byte[] signature, string mw, string jym, InvCodeNum invCode, object[] extendInfo, object[] reserveInfo, int reserved, out InvoiceResult invoiceResult)
		{
			invoiceResult = this.Invoice(nsrsbh, sum, taxRate, taxSum, detail, redInv, encString, invoiceType, signature, mw, jym, extendInfo, reserveInfo);
			return "TCD_" + this._retCode.ToString() + "_" + this.CardSequence.ToString();
		}
	}
}
