using System;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// Invoice repair for old cards: finds a month's invoices in the card's storage and rebuilds
	/// the original-invoice field (OldTypeCode) of an invoice from the host's query numbers.
	/// </summary>
	internal class TaxCardHelper
	{
		private readonly TaxCard card;

		/// <summary>Storage index of the first invoice of the month being repaired.</summary>
		public long MonthStartIndex;

		/// <summary>Number of invoices of that month.</summary>
		public int MonthInvCount;

		private TaxCardHelper(TaxCard card)
		{
			this.card = card;
		}

		public static TaxCardHelper Create(TaxCard card)
		{
			return new TaxCardHelper(card);
		}

		public bool HasCard()
		{
			return card != null;
		}

		/// <summary>
		/// Finds the first storage index at or after indexOffset of an invoice issued in the month
		/// of monthStart; timeIndex gets that month as yyyyMM and count the invoices of it.
		/// </summary>
		public long FindMonthStart(DateTime monthStart, long indexOffset, ref ulong timeIndex, ref int count)
		{
			timeIndex = (ulong)(monthStart.Year * 100 + monthStart.Month);
			count = 0;
			long first = indexOffset;
			for (long i = 0; ; i++)
			{
				InvDetail detail = card.QueryInvDetailAdjusted(i);
				if (card.RetCode != 0 || detail == null)
				{
					break;
				}
				if (detail.Date.Year == monthStart.Year && detail.Date.Month == monthStart.Month)
				{
					if (count == 0)
					{
						first = i + indexOffset;
					}
					count++;
				}
			}
			MonthInvCount = count;
			return first;
		}

		public void Reset()
		{
			MonthStartIndex = 0L;
			MonthInvCount = 0;
		}

		public byte[] RebuildByDate(DateTime date, string typeCode, string invNo, ref string keyFlagNo, ref string invQryNo)
		{
			return Rebuild(typeCode, invNo, ref keyFlagNo, ref invQryNo);
		}

		public byte[] RebuildByIndex(long index, string typeCode, string invNo, ref string keyFlagNo, ref string invQryNo)
		{
			return Rebuild(typeCode, invNo, ref keyFlagNo, ref invQryNo);
		}

		/// <summary>
		/// Asks the host for the invoice's key flag and query numbers and returns the 12-byte
		/// original-invoice field built from the query number.
		/// </summary>
		private byte[] Rebuild(string typeCode, string invNo, ref string keyFlagNo, ref string invQryNo)
		{
			string[] numbers = card.QueryInvoiceNumber(typeCode, invNo, InvoiceType.special);
			keyFlagNo = numbers[0];
			invQryNo = numbers[1];
			byte[] field = new byte[12];
			byte[] text = System.Text.Encoding.GetEncoding("GBK").GetBytes(invQryNo);
			Array.Copy(text, field, Math.Min(text.Length, field.Length));
			return field;
		}
	}
}
