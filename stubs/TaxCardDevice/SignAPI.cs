// Stand-in for the certificate device (the signing CSP on the tax disk) and the remote signing server.
using System;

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
}

namespace Alritec.FWPT.Util.Des
{
	public class SignAPI : ISignAPI
	{
		public int OpenDevice(ref IntPtr handle, string password, string certId, string appName) { return 1; }
		public int CloseDevice(IntPtr handle) { return 0; }
		public int SignData(IntPtr handle, string data, string password, out string signature, uint flags) { signature = null; return 1; }
		public int VerifySignedData(IntPtr handle, string data, string signedData, uint flags) { return 1; }
		public int GetCertInfo(IntPtr handle, object certInfo) { return 1; }
	}

	public class SignSvrAPI : SignAPI
	{
	}
}
