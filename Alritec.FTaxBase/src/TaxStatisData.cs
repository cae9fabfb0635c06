#region Using Directives
using System.Collections.Generic;
using StockCrypto;

#endregion

namespace Alritec.FTaxBase
{
	public class TaxStatisData
	{
		private List<InvAmountTaxStati> list_0;

		internal TaxStatisData() {
			list_0 = new List<InvAmountTaxStati>();
			InvAmountTaxStati invAmountTaxStati = new InvAmountTaxStati(0);
			list_0.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(2);
			list_0.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(11);
			list_0.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(12);
			list_0.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(51);
			list_0.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(41);
			list_0.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(42);
			list_0.Add(invAmountTaxStati);
		}

		internal InvAmountTaxStati GetStatByInvoiceType(InvoiceType invoiceType)
		{
			return InvTypeStatData((int)invoiceType);
		}

		public InvAmountTaxStati InvTypeStatData(int invType)
		{
			int num;
			switch (invType) {
				case 0:
					num = 0;
					break;
				case 2:
					num = 1;
					break;
				default:
					switch (invType) {
						case 11:
							num = 2;
							break;
						case 12:
							num = 3;
							break;
						default:
							switch (invType) {
								case 41:
									num = 5;
									break;
								case 42:
									num = 6;
									break;
								default:
									num = ((invType == 51) ? 4 : (-1));
									break;
							}
							break;
					}
					break;
			}

			if (num == -1) {
				return null;
			}

			return list_0[num];
		}

		public InvAmountTaxStati this[int index] => list_0[index];

		public int Count => list_0.Count;
	}
}
