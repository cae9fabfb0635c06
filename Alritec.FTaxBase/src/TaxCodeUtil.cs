namespace Alritec.FTaxBase
{
	/// <summary>
	/// Compresses a tax code to the 15 characters the card is opened with.
	/// </summary>
	public class TaxCodeUtil
	{
		public static TaxCodeUtil CreateInstance()
		{
			return new TaxCodeUtil();
		}

		/// <summary>
		/// A 15-character code stays as it is. An 18-character code (a unified social credit code) is
		/// the 6-character organisation region followed by its 9-character organisation code
		/// (characters 9 to 17); a 20-character code is its first 15. Other lengths give "".
		/// </summary>
		public string CompressTaxCode(string taxCode, string org)
		{
			switch (taxCode.Length)
			{
				case 15:
					return taxCode;
				case 18:
					return org.Substring(0, 6) + taxCode.Substring(8, 9);
				case 20:
					return taxCode.Substring(0, 15);
				default:
					return "";
			}
		}
	}
}
