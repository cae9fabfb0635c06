/*
 * Pairs a tax item name with its numeric rate.
 */
namespace Alritec.FTaxBase
{
	public class TaxRateType
	{
		public string TaxItemName;

		public double Rate;
	}
}
