// Stand-in for the tax card driver.
using System;

namespace Alritec.FTaxBase
{
	public class RealTaxUtil
	{
		public static RealTaxUtil GetInstance(string taxCode) { return new RealTaxUtil(); }
		public bool Initialize() { return true; }
		public void SetMode(Enum mode) { }
		public void method_3() { }
		public int method_4(int cardType, string taxCode, int machine) { return 0; }
		public int method_5(int code) { return 0; }
		public int method_6() { return 0; }
		public int method_7(byte[] command, out IntPtr reply) { reply = IntPtr.Zero; return 1; }
		public int Execute(byte[] command, out IntPtr reply) { reply = IntPtr.Zero; return 1; }
	}
}
