/*
 * Wraps the tax card's signing device and its raw command channel for the TaxCard class. On each
 * call a signing backend is picked from _invSignServer: "CARD" (in any case) uses the card
 * certificate API, and any other value uses the signing server API. OpenDevice stores the handle
 * that every later signing call needs until CloseDevice clears it; with no handle those calls give
 * 37. Results land in _retCode, and the sign and verify calls also return them as "CA_<code>_4".
 * Card reads run under cardLock and retry once after a card restart on code 706, while two events
 * let callers supply confirmation prompts and invoice number lookups.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using StockCrypto;
using Alritec.Fwkp.Fplygl;
using Alritec.FTaxBase.Messages;
using Alritec.FWPT.Util.Des;
using MiscHelper;

#endregion

namespace Alritec.FTaxBase
{
	public partial class TaxCard
	{
		/// <summary>
		/// Sets up the shared statics, including the lock objects used to serialize card access,
		/// before any TaxCard member runs.
		/// </summary>
		static TaxCard()
		{
			testmw = "";
			TestVerifyCode = "";
			currentOilInventory = null;
			readLock = new object();
			syncRootSecondary = new object();
			cardLock = new object();
			instance = null;
		}

		/// <summary>
		/// Writes two characters per byte, the high nibble plus '0' and then the low nibble plus
		/// '0', so nibbles 10 to 15 become ':' to '?'; for example 0x3A gives "3:".
		/// </summary>
		private string ToNibbleString(byte[] data, int offset, int length)
		{
			string text = "";
			for (int i = offset; i < length + offset; i++) {
				text += (char)((data[i] >> 4) + 48);
				text += (char)(data[i] % 16 + 48);
			}

			return text;
		}

		/// <summary>
		/// Returns "" unless compressedTaxCode has exactly 15 characters. Table entries below 15
		/// are replaced by the code character at that index, then four 5-byte slices are XORed with
		/// slices of the code, and each byte becomes two NibbleToAscii characters. The result is 41
		/// characters long, the last one being a NUL char.
		/// </summary>
		private string BuildDeviceKey()
		{
			byte[] array = new byte[20]
			{
				55,
				6,
				11,
				55,
				8,
				0,
				10,
				4,
				55,
				12,
				1,
				5,
				55,
				9,
				2,
				13,
				7,
				14,
				55,
				3
			};
			byte[] array2 = new byte[41];
			string text1 = compressedTaxCode;
			string text = "";
			if (text1.Length != 15) {
				return "";
			}

			for (int i = 0; i < 20; i++) {
				if (array[i] < 15) {
					array[i] = (byte)text1[array[i]];
				}
			}

			for (int j = 0; j < 5; j++) {
				array[j] ^= (byte)text1[j];
				array[j + 5] ^= (byte)text1[j + 10];
				array[j + 10] ^= (byte)text1[j + 10];
				array[j + 15] ^= (byte)text1[j + 5];
			}

			for (int j = 0; j < 20; j++) {
				array2[j * 2] = NibbleToAscii(array[j] >> 4);
				array2[j * 2 + 1] = NibbleToAscii(array[j] & 0xF);
			}

			array2[40] = 0;
			for (int j = 0; j < 41; j++) {
				text += (char)array2[j];
			}

			return text;
		}

		/// <summary>
		/// Maps 0 to 9 to digits and 10 to 15 to '+', '-', '*', '/', '&lt;' and '&gt;'; any larger
		/// value gives '0'.
		/// </summary>
		private byte NibbleToAscii(int value)
		{
			if (value <= 9) {
				return (byte)(value + 48);
			}

			switch (value) {
				case 10:
					return 43;
				case 11:
					return 45;
				case 12:
					return 42;
				case 13:
					return 47;
				case 14:
					return 60;
				case 15:
					return 62;
				default:
					return 48;
			}
		}

		/// <summary>
		/// Reads a uint from data[1..4] in the machine's byte order and treats it as a 10-digit
		/// decimal padded with leading '0'. The result is five digits, then the low 6 bits of
		/// data[0] as two digits, then the other five digits. For example, value 1234567 with
		/// data[0]=0x45 gives "00123" + "05" + "34567".
		/// </summary>
		private string BuildInvoiceCode(byte[] data)
		{
			byte[] array = new byte[12];
			uint value = BitConverter.ToUInt32(data, 1);
			byte[] bytes2 = Encoding.GetEncoding("GBK").GetBytes(value.ToString());
			int num = 10 - bytes2.Length;
			for (int i = 0; i < 5; i++) {
				array[i] = ((i >= num) ? bytes2[i - num] : ((byte)48));
			}

			value = (uint)(data[0] & 0x3F);
			array[5] = (byte)(value / 10 + 48);
			array[6] = (byte)(value % 10 + 48);
			for (int i = 5; i < 10; i++) {
				array[i + 2] = ((i >= num) ? bytes2[i - num] : ((byte)48));
			}

			return Encoding.Default.GetString(array);
		}

		private string GetDiskInfoField()
		{
			// The wanted field is the twelfth semicolon-separated part; fewer parts yield "".
			string[] array = corpAgentName.Split(';');
			if (array.Length > 11) {
				return array[11];
			}

			return "";
		}

		/// <summary>
		/// Adds and removes handlers without a lock: if another thread swaps the delegate between
		/// the read and CompareExchange, the loop retries with the newer value.
		/// </summary>
		public event CustomMsgBox CustomMessageBox {
			add {
				CustomMsgBox customMsgBox = customMessageBoxHandler;
				CustomMsgBox customMsgBox2;
				do {
					customMsgBox2 = customMsgBox;
					CustomMsgBox value2 = (CustomMsgBox)Delegate.Combine(customMsgBox2, value);
					customMsgBox = Interlocked.CompareExchange(ref customMessageBoxHandler, value2, customMsgBox2);
				} while (customMsgBox != customMsgBox2);
			}
			remove {
				CustomMsgBox customMsgBox = customMessageBoxHandler;
				CustomMsgBox customMsgBox2;
				do {
					customMsgBox2 = customMsgBox;
					CustomMsgBox value2 = (CustomMsgBox)Delegate.Remove(customMsgBox2, value);
					customMsgBox = Interlocked.CompareExchange(ref customMessageBoxHandler, value2, customMsgBox2);
				} while (customMsgBox != customMsgBox2);
			}
		}

		/// <summary>
		/// With a handler attached its answer decides; otherwise a standard confirm dialog is
		/// shown.
		/// </summary>
		internal bool ConfirmWithCustomBox(string message)
		{
			if (customMessageBoxHandler != null) {
				return customMessageBoxHandler(message);
			}

			return MessageShow.ConfirmDlg(message, "金税设备提示");
		}

		public event GetInvQryNo GetInvoiceQryNo {
			add {
				GetInvQryNo getInvQryNo = invQryNoProvider;
				GetInvQryNo getInvQryNo2;
				do {
					getInvQryNo2 = getInvQryNo;
					GetInvQryNo value2 = (GetInvQryNo)Delegate.Combine(getInvQryNo2, value);
					getInvQryNo = Interlocked.CompareExchange(ref invQryNoProvider, value2, getInvQryNo2);
				} while (getInvQryNo != getInvQryNo2);
			}
			remove {
				GetInvQryNo getInvQryNo = invQryNoProvider;
				GetInvQryNo getInvQryNo2;
				do {
					getInvQryNo2 = getInvQryNo;
					GetInvQryNo value2 = (GetInvQryNo)Delegate.Remove(getInvQryNo2, value);
					getInvQryNo = Interlocked.CompareExchange(ref invQryNoProvider, value2, getInvQryNo2);
				} while (getInvQryNo != getInvQryNo2);
			}
		}

		/// <summary>
		/// Without a subscriber the result defaults to {"0", "0"}.
		/// </summary>
		internal string[] QueryInvoiceNumber(string invTypeCode, string invNum, InvoiceType invType)
		{
			if (invQryNoProvider != null) {
				return invQryNoProvider(invTypeCode, invNum, invType);
			}

			return new string[2] {"0", "0"};
		}

		private bool CheckCompanyCard()
		{
			bool result = true;
			// Repair belongs to the card just opened, not to one opened before it.
			IsRepairSupported = false;
			// A card type still at its default value, with a company type above zero, needs a
			// helper; when the helper finds no card, the card is closed and the check fails.
			if (ECardType == default(ECardType) && StateInfo.CompanyType > 0) {
				_cardHelper = TaxCardHelper.Create(this);
				if (!_cardHelper.HasCard()) {
					TaxCardClose();
					result = false;
					_cardHelper = null;
					IsRepairSupported = false;
				} else {
					IsRepairSupported = true;
				}
			} else if (StateInfo.CompanyType > 0 && (_ecardType == ECardType.ectSK || _ecardType == ECardType.ectNewBulky)) {
				isBulkyCard = true;
			}

			return result;
		}

		public void OpenDevice(string password, string certId = "")
		{
			string appStr = "Alritec Cryptographic Service Provider V1.0";
			// The provider name depends on _isLoaded and is passed to the device open call.
			if (_isLoaded) {
				appStr = "ComyiSafe ZXGJ CSP V3.0";
			}

			TaxCardLogger.Debug("打开加密设备，_signDevFlag=" + _invSignServer);
			ISignAPI signAPI;
			// The server backend signs as the taxpayer, so the caller's certId is replaced by
			// _taxCode.
			if (_invSignServer.ToUpper() != "CARD") {
				TaxCardLogger.Debug("打开加密设备，使用验签服务器");
				signAPI = new SignSvrAPI();
				certId = _taxCode;
			} else {
				TaxCardLogger.Debug("打开加密设备，使用金税盘证书");
				signAPI = new SignAPI();
			}

			IntPtr devicehand = IntPtr.Zero;
			int ret = signAPI.OpenDevice(ref devicehand, password, certId, appStr);
			TaxCardLogger.Debug(string.Format("打开设备,返回值：{0},句柄：{1}", ret, devicehand));
			// The handle is kept only on success, and the password used for later signing is
			// stored only when _isLoaded.
			if (ret == 0) {
				deviceHandle = devicehand;
				if (_isLoaded) {
					_certPassWord = password;
				}

				_retCode = ret;
			} else {
				_retCode = ret;
			}
		}

		public void CloseDevice()
		{
			// Closing with no open handle counts as success.
			if (deviceHandle == IntPtr.Zero) {
				_retCode = 0;
				return;
			}

			ISignAPI signAPI;
			if (_invSignServer.ToUpper() != "CARD") {
				signAPI = new SignSvrAPI();
			} else {
				signAPI = new SignAPI();
			}

			int ret = signAPI.CloseDevice(deviceHandle);
			// On failure the handle is kept, so a later close can try again.
			if (ret != 0) {
				_retCode = ret;
				return;
			}

			deviceHandle = IntPtr.Zero;
		}

		public int SignChangePassword(string oldPassword, string newPassword)
		{
			// 37 means no device is open.
			if (deviceHandle == IntPtr.Zero) {
				return _retCode = 37;
			}

			// The stored signing password changes only once the card accepts the new one.
			int ret = ChangeCertPwd(oldPassword, newPassword);
			if (ret == 0) {
				_certPassWord = newPassword;
			}

			_retCode = ret;
			return _retCode;
		}

		public string SignData(string data, out string signature)
		{
			TaxCardLogger.Debug("加签方法，_signDevFlag=" + _invSignServer);
			signature = "";
			ISignAPI signAPI;
			// Early returns leave signature as "". Return strings look like "CA_0_4" on success
			// and "CA_101_4" for an expired certificate.
			if (deviceHandle == IntPtr.Zero) {
				_retCode = 37;
				return "CA_" + _retCode + "_" + 4;
			}

			// Only the card certificate path, when not _isLoaded, checks TaxClock against the
			// certificate window: 100 before it starts, 101 after it ends.
			if (_invSignServer.ToUpper() == "CARD" && !_isLoaded) {
				if (DateTime.Compare(TaxClock, certStartTime) < 0) {
					_retCode = 100;
					return "CA_" + _retCode + "_" + 4;
				}

				if (DateTime.Compare(TaxClock, certEndTime) > 0) {
					_retCode = 101;
					return "CA_" + _retCode + "_" + 4;
				}
			}

			if (_invSignServer.ToUpper() != "CARD") {
				TaxCardLogger.Debug("加签方法，使用验签服务器加签");
				signAPI = new SignSvrAPI();
			} else {
				TaxCardLogger.Debug("加签方法，使用金税盘证书加签");
				signAPI = new SignAPI();
			}

			int ret = signAPI.SignData(deviceHandle, data, _certPassWord, out signature, 0U);
			_retCode = ret;
			return "CA_" + _retCode + "_" + 4;
		}

		/// <summary>
		/// Works like SignData but passes the caller's flags to the backend instead of 0.
		/// </summary>
		public string SignData2(string data, out string signature, uint flags = 0U)
		{
			TaxCardLogger.Debug("加签方法，_signDevFlag=" + _invSignServer);
			signature = "";
			ISignAPI signAPI;
			if (deviceHandle == IntPtr.Zero) {
				_retCode = 37;
				return "CA_" + _retCode + "_" + 4;
			}

			if (_invSignServer.ToUpper() == "CARD" && !_isLoaded) {
				if (DateTime.Compare(TaxClock, certStartTime) < 0) {
					_retCode = 100;
					return "CA_" + _retCode + "_" + 4;
				}

				if (DateTime.Compare(TaxClock, certEndTime) > 0) {
					_retCode = 101;
					return "CA_" + _retCode + "_" + 4;
				}
			}

			if (_invSignServer.ToUpper() != "CARD") {
				TaxCardLogger.Debug("加签方法，使用验签服务器加签");
				signAPI = new SignSvrAPI();
			} else {
				TaxCardLogger.Debug("加签方法，使用金税盘证书加签");
				signAPI = new SignAPI();
			}

			int ret = signAPI.SignData(deviceHandle, data, _certPassWord, out signature, flags);
			_retCode = ret;
			return "CA_" + _retCode + "_" + 4;
		}

		/// <summary>
		/// Verifies with the open handle and reports the result in the same "CA_&lt;code&gt;_4"
		/// form.
		/// </summary>
		public string VerifySignedData(string data, string signedData)
		{
			ISignAPI signAPI;
			if (deviceHandle == IntPtr.Zero) {
				_retCode = 37;
				return "CA_" + _retCode + "_" + 4;
			}

			if (_invSignServer.ToUpper() != "CARD") {
				signAPI = new SignSvrAPI();
			} else {
				signAPI = new SignAPI();
			}

			int ret = signAPI.VerifySignedData(deviceHandle, data, signedData, 0u);
			_retCode = ret;
			return "CA_" + _retCode + "_" + 4;
		}

		public int GetCertInfo(CertInfo certInfo)
		{
			// Fields are cleared first, so on the 37 return the caller sees empty strings, not
			// stale values.
			certInfo.TaxpayerId = string.Empty;
			certInfo.StartDate = string.Empty;
			certInfo.EndDate = string.Empty;
			if (deviceHandle == IntPtr.Zero) {
				TaxCardLogger.Debug("=========================句柄为空==========================");
				return 37;
			}

			ISignAPI signAPI;
			if (_invSignServer.ToUpper() != "CARD") {
				signAPI = new SignSvrAPI();
			} else {
				signAPI = new SignAPI();
			}

			return signAPI.GetCertInfo(deviceHandle, certInfo);
		}

		/// <summary>
		/// Forwards the command, string and length to taxUtil unchanged and returns its code.
		/// </summary>
		private int CallTaxUtilWithString(int command, string parameter, int length)
		{
			int result = taxUtil.method_4(command, parameter, length);
			return result;
		}

		private int CallTaxUtilByCode(int command)
		{
			return taxUtil.method_5(command);
		}

		private int CallTaxUtilNoArgs()
		{
			return taxUtil.method_6();
		}

		/// <summary>
		/// Holding cardLock across the restart keeps other threads from sending commands to a card
		/// that is restarting. When the restart fails, 706 is returned instead of the restart's own
		/// code.
		/// </summary>
		private int ReadTaxCardWithRetry(byte[] command, out IntPtr result)
		{
			lock (cardLock) {
				int num = taxUtil.method_7(command, out result);
				if (num == 706) {
					num = ReStartTaxCard();
					if (num != 0) {
						return 706;
					}

					num = taxUtil.method_7(command, out result);
				}

				return num;
			}
		}

		/// <summary>
		/// Copies buffer.Length bytes from the native result, so the buffer must be no longer than
		/// the data returned; a zero pointer leaves the buffer untouched.
		/// </summary>
		private int ReadTaxCardIntoBuffer(byte[] command, byte[] buffer)
		{
			lock (cardLock) {
				IntPtr zero = IntPtr.Zero;
				int num = taxUtil.method_7(command, out zero);
				if (num == 706) {
					num = ReStartTaxCard();
					if (num != 0) {
						return 706;
					}

					num = taxUtil.method_7(command, out zero);
				}

				if (zero != IntPtr.Zero) {
					for (int i = 0; i < buffer.Length; i++) {
						buffer[i] = Marshal.ReadByte(zero, i);
					}
				}

				return num;
			}
		}

		/// <summary>
		/// Records the command in CardSequence and builds the text "command [parameter-1] args..."
		/// as NUL-terminated bytes. A parameter of 0 or less is left out, so it is 1-based. For
		/// example, command 16, parameter 3 and args ["A"] give "16 2 A\0".
		/// </summary>
		private byte[] BuildCommandBuffer(int command, int parameter, List<string> args)
		{
			CardSequence = command;
			int num = 66560;
			// Commands 5, 6 and 25 get a buffer of about 4 MB; all others get 66560 bytes, and the
			// text plus its NUL must fit.
			if (command == 5 || command == 6 || command == 25) {
				num = 4196304;
			}

			byte[] array = new byte[num];
			for (int i = 0; i < num; i++) {
				array[0] = Convert.ToByte(0);
			}

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(command);
			if (parameter > 0) {
				stringBuilder.Append(" ");
				stringBuilder.Append(parameter - 1);
			}

			if (args != null && args.Count > 0) {
				for (int i = 0; i < args.Count; i++) {
					stringBuilder.Append(" ");
					stringBuilder.Append(args[i]);
				}
			}

			int length = stringBuilder.Length;
			for (int j = 0; j < length; j++) {
				// Each char is cut to its low byte, so only single-byte characters pass through
				// unchanged.
				array[j] = (byte)stringBuilder[j];
			}

			array[length] = 0;
			if (TaxCardLogger.TraceCommands) {
				TaxCardLogger.Debug(string.Format("InPara={0} ", stringBuilder));
			}

			return array;
		}

		/// <summary>
		/// A confirmation handler; true means the user agreed.
		/// </summary>
		public delegate bool CustomMsgBox(string retCode);

		/// <summary>
		/// Supplies invoice numbers for a type code and number; QueryInvoiceNumber returns its
		/// array as is.
		/// </summary>
		public delegate string[] GetInvQryNo(string InvTypeCode, string InvNum, InvoiceType InvType);

		public delegate bool WriteInvVolumn(InvVolumeApp volumn);
	}
}
