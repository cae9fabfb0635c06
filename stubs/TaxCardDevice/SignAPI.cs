// Stand-in for the certificate device (the signing CSP on the tax disk) and for the remote signing
// server: both sign with the certificate of the card that the tax card stand-in plays.
using System;
using TaxCardStandIn;

namespace Alritec.FWPT.Util.Des
{
	public interface ISignAPI
	{
		int OpenDevice(ref IntPtr handle, string password, string certId, string appName);
		int CloseDevice(IntPtr handle);
		int SignData(IntPtr handle, string data, string password, out string signature, uint flags);
		int VerifySignedData(IntPtr handle, string data, string signedData, uint flags);
		int GetCertInfo(IntPtr handle, object certInfo);
	}

	public class SignAPI : ISignAPI
	{
		private const int WrongPassword = unchecked((int)0x8010006B);

		private const int NoDevice = 37;

		private const int BadSignature = 39;

		/// <summary>Opens the certificate with its password; the handle is never zero.</summary>
		public int OpenDevice(ref IntPtr handle, string password, string certId, string appName)
		{
			TaxCardDevice card = TaxCardDevice.Attached();
			if (card == null)
			{
				return NoDevice;
			}
			if (password != card.CertPassword)
			{
				return WrongPassword;
			}
			handle = new IntPtr(0x5A1);
			return 0;
		}

		public int CloseDevice(IntPtr handle)
		{
			return handle == IntPtr.Zero ? NoDevice : 0;
		}

		public int SignData(IntPtr handle, string data, string password, out string signature, uint flags)
		{
			TaxCardDevice card = TaxCardDevice.Attached();
			signature = null;
			if (handle == IntPtr.Zero || card == null)
			{
				return NoDevice;
			}
			signature = card.Sign(data);
			return 0;
		}

		public int VerifySignedData(IntPtr handle, string data, string signedData, uint flags)
		{
			TaxCardDevice card = TaxCardDevice.Attached();
			if (handle == IntPtr.Zero || card == null)
			{
				return NoDevice;
			}
			return card.Sign(data) == signedData ? 0 : BadSignature;
		}

		/// <summary>Fills the certificate's taxpayer id and its validity (yyMMddHHmmss).</summary>
		public int GetCertInfo(IntPtr handle, object certInfo)
		{
			TaxCardDevice card = TaxCardDevice.Attached();
			if (handle == IntPtr.Zero || card == null)
			{
				return NoDevice;
			}
			Type type = certInfo.GetType();
			type.GetField("TaxpayerId").SetValue(certInfo, card.Text("taxCode"));
			type.GetField("StartDate").SetValue(certInfo, card.Text("certStart"));
			type.GetField("EndDate").SetValue(certInfo, card.Text("certEnd"));
			return 0;
		}
	}

	public class SignSvrAPI : SignAPI
	{
	}
}
