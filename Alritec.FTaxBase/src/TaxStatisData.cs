/*
 * Keeps one InvAmountTaxStati for each supported invoice type code (0, 2, 11, 12, 51, 41, 42), all
 * created in the constructor so lookups never add entries. InvTypeStatData maps a type code to its
 * list slot, and the indexer and Count expose the list by creation order.
 */
#region Using Directives
using System.Collections.Generic;
using StockCrypto;

#endregion

namespace Alritec.FTaxBase
{
	public class TaxStatisData
	{
		private List<InvAmountTaxStati> stats;

		internal TaxStatisData() {
			stats = new List<InvAmountTaxStati>();
			InvAmountTaxStati invAmountTaxStati = new InvAmountTaxStati(0);
			stats.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(2);
			stats.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(11);
			stats.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(12);
			stats.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(51);
			stats.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(41);
			stats.Add(invAmountTaxStati);
			invAmountTaxStati = new InvAmountTaxStati(42);
			stats.Add(invAmountTaxStati);
		}

		internal InvAmountTaxStati GetStatByInvoiceType(InvoiceType invoiceType)
		{
			return InvTypeStatData((int)invoiceType);
		}

		/// <summary>
		/// The slots must follow the constructor's Add order: 51 sits at slot 4 even though it is
		/// tested last. Any other code, such as 1, gives null rather than an exception.
		/// </summary>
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

			return stats[num];
		}

		public InvAmountTaxStati this[int index] => stats[index];

		public int Count => stats.Count;
	}
}
