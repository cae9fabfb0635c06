namespace Alritec.Fwkp.Log4Nets
{
	/// <summary>
	/// The card logger under the name part of the files use; it writes through Alritec.FTaxBase.TaxCardLogger.
	/// </summary>
	public static class LogHub
	{
		public static readonly CardLog TaxCardLogger = new CardLog();

		public class CardLog
		{
			public void Info(string message) { Alritec.FTaxBase.TaxCardLogger.Info(message); }

			public void Debug(string message) { Alritec.FTaxBase.TaxCardLogger.Debug(message); }
		}
	}
}
