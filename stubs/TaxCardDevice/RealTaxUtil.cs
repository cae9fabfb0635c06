// Stand-in for the tax card driver (RealTaxUtil) and the card behind it. No card is attached to
// these machines: TaxCardDevice plays the card that TaxCardDevice.xml describes, answering the
// driver's ASCII command frames with reply buffers in the layouts TaxCard reads.
using System;
using System.Runtime.InteropServices;
using System.Text;
using TaxCardStandIn;

namespace Alritec.FTaxBase
{
	public class RealTaxUtil
	{
		private const int ReplySize = 0x400000 + 0x10000;

		private static RealTaxUtil instance;

		private IntPtr reply;

		private IntPtr staging;

		private readonly byte[] buffer = new byte[ReplySize];

		private TaxCardDevice card;

		public static RealTaxUtil GetInstance(string taxCode)
		{
			return instance ?? (instance = new RealTaxUtil());
		}

		public bool Initialize()
		{
			if (reply == IntPtr.Zero)
			{
				reply = Marshal.AllocHGlobal(ReplySize);
				staging = Marshal.AllocHGlobal(ReplySize);
			}
			return true;
		}

		public void SetMode(Enum mode)
		{
		}

		public void method_3()
		{
		}

		/// <summary>Opens the driver; a missing card shows in the card's commands (903).</summary>
		public int method_4(int cardType, string taxCode, int machine)
		{
			card = TaxCardDevice.Attached();
			return 0;
		}

		public int method_5(int code)
		{
			return 0;
		}

		public int method_6()
		{
			return 0;
		}

		public int method_7(byte[] command, out IntPtr result)
		{
			if (command.Length == 4 && command[0] == 4 && command[1] == 1)
			{
				result = staging;
				return 0;
			}
			int end = Array.IndexOf(command, (byte)0);
			string text = Encoding.GetEncoding(28591).GetString(command, 0, end < 0 ? command.Length : end);
			Array.Clear(buffer, 0, ReplySize);
			int ret = card == null ? 903 : card.Execute(text, command, buffer, staging);
			Marshal.Copy(buffer, 0, reply, ReplySize);
			result = reply;
			return ret;
		}

		public int Execute(byte[] command, out IntPtr result)
		{
			return method_7(command, out result);
		}
	}
}
