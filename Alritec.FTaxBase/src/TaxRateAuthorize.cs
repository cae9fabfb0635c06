/*
 * Holds two lists of tax rates, TaxRateNoTax and TaxRateTax, both empty at first.
 */
#region Using Directives
using System.Collections.Generic;
using StockCrypto;

#endregion

namespace Alritec.FTaxBase
{
	public class TaxRateAuthorize
	{
		public List<double> TaxRateNoTax;

		public List<double> TaxRateTax;

		public TaxRateAuthorize() {
			TaxRateNoTax = new List<double>();
			TaxRateTax = new List<double>();
		}
	}
}
