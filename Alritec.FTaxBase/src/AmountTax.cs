namespace Alritec.FTaxBase
{
	/// <summary>
	/// Plain field container; every total stays 0 until a caller assigns it.
	/// </summary>
	public class AmountTax
	{
		public double SalesVoidAmount;

		public double SalesPositiveAmount;

		public double PurchaseVoidAmount;

		public double PurchasePositiveAmount;

		public double ActualSalesAmount;

		public double SalesVoidTax;

		public double SalesPositiveTax;

		public double PurchaseVoidTax;

		public double PurchasePositiveTax;

		public double ActualSalesTax;

		public double XXZSJE;

		public double XXZSSE;

		public double XXFSJE;

		public double XXFSSE;

		public double SJXSJE;

		public double SJXXSE;
	}
}
