namespace Alritec.FTaxBase
{
	/// <summary>
	/// The one-byte machine code of the card: the high nibble is the compress code (one hex digit),
	/// the low nibble the machine number; 0xFF is no code.
	/// </summary>
	public static class MachineCodeParser
	{
		public static string GetCompressCode(byte code)
		{
			return code == 0xFF ? "" : (code >> 4).ToString("X");
		}

		public static int GetMachine(byte code)
		{
			return code == 0xFF ? -1 : code & 15;
		}
	}
}
