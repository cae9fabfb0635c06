namespace Alritec.FTaxBase
{
	/// <summary>
	/// Dates are held as strings, and no format is checked here.
	/// </summary>
	public class CertInfo
	{
		public string TaxpayerId;

		public string StartDate;

		public string EndDate;
	}
}
