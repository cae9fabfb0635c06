namespace Alritec.FTaxBase
{
	/// <summary>
	/// The card's log, written through Logger when the log configuration asks for it (WriteLog);
	/// Record lines always. Command traces only when TraceCommands is set.
	/// </summary>
	public static class TaxCardLogger
	{
		public static bool WriteLog;

		public static bool TraceCommands;

		public static void Initialize()
		{
			TraceCommands = WriteLog;
		}

		public static void Debug(string message)
		{
			if (WriteLog)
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
