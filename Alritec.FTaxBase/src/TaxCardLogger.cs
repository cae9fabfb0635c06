namespace Alritec.FTaxBase
{
	/// <summary>
	/// The card's log, written through Logger when the log configuration asks for it (bool_0);
	/// Record lines always. Command traces only when bool_1 is set.
	/// </summary>
	public static class TaxCardLogger
	{
		public static bool bool_0;

		public static bool bool_1;

		public static void Initialize()
		{
			bool_1 = bool_0;
		}

		public static void Debug(string message)
		{
			if (bool_0)
			{
				Logger.Log(message);
			}
		}

		public static void Info(string message)
		{
			Debug(message);
		}

		public static void Error(string message)
		{
			Debug(message);
		}

		public static void Record(string message)
		{
			Logger.LogAlways(message);
		}
	}
}
