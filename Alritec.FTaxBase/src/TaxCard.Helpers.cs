using System;
using System.Collections.Generic;

namespace Alritec.FTaxBase
{
	public partial class TaxCard
	{
		/// <summary>
		/// Run before a query: once the day has changed since the card data was read, the card is
		/// restarted, which reloads its data and raises the date-change event.
		/// </summary>
		private void PrepareDevice()
		{
			if (_isTaxOpen && DateTime.Now.Date > _taxClock.Date)
			{
				ReStartTaxCard();
			}
		}

		/// <summary>
		/// Reads the volumes of a stock reply in responseBuffer: the count at 4 and 28-byte records
		/// from 8 (start number at 0, invoice code at 14, invoice type at 19), as in GetAllInvInfo.
		/// </summary>
		private void LoadInvVolumes()
		{
			uint count = BitConverter.ToUInt32(responseBuffer, 4);
			for (int i = 0; i < count; i++)
			{
				int offset = 8 + i * 0x1c;
				byte[] code = CommonTool.GetSubArray(responseBuffer, offset + 14, 5);
				InvVolumeApp volume = new InvVolumeApp();
				volume.HeadCode = BitConverter.ToUInt32(responseBuffer, offset);
				volume.TypeCode = ((code[0] & 0xc0) != 0xc0) ? ParseTypeCode(code, 5) : BuildInvoiceCode(code);
				volume.InvType = responseBuffer[offset + 19];
				_invVolumeAppList.Add(volume);
				RaiseWriteInvVolume(volume);
			}
		}

		private void ReadRepDates(int lastTimeFlag)
		{
			DateTime startTime;
			DateTime endTime;
			GetReportTimes(lastTimeFlag, out startTime, out endTime);
			if (_retCode == 0)
			{
				_lastRepDate = startTime;
				_repDate = endTime;
			}
		}

		/// <summary>
		/// Adds one rate line of an invoice to a bucket, counted as the invoice numbers are: a
		/// positive invoice in the sales totals, a negative one (with its sign) in the purchase
		/// totals, and a voided one in the void total of its side as well. Actual sales are the
		/// invoices that stand, positive and negative together.
		/// </summary>
		private void AccumulateAmounts(InvDetail inv, AmountTax bucket, double amount, double tax)
		{
			if (amount >= 0.0)
			{
				bucket.SalesPositiveAmount += amount;
				bucket.SalesPositiveTax += tax;
				if (inv.CancelFlag)
				{
					bucket.SalesVoidAmount += amount;
					bucket.SalesVoidTax += tax;
				}
			}
			else
			{
				bucket.PurchasePositiveAmount += amount;
				bucket.PurchasePositiveTax += tax;
				if (inv.CancelFlag)
				{
					bucket.PurchaseVoidAmount += amount;
					bucket.PurchaseVoidTax += tax;
				}
			}
			bucket.ActualSalesAmount = bucket.SalesPositiveAmount - bucket.SalesVoidAmount + bucket.PurchasePositiveAmount - bucket.PurchaseVoidAmount;
			bucket.ActualSalesTax = bucket.SalesPositiveTax - bucket.SalesVoidTax + bucket.PurchasePositiveTax - bucket.PurchaseVoidTax;
		}

		/// <summary>
		/// Adds a whole invoice to the bucket of its tax class (the rate step of ComputeTaxCode):
		/// 0 is 17 %, 1 is 13 %, 2 is 6 %, 3 is 4 %, any other the remaining rates.
		/// </summary>
		private void AccumulateByCategory(InvDetail inv, InvAmountTaxStati stat, int taxClass)
		{
			AmountTax bucket;
			switch (taxClass)
			{
				case 0:
					bucket = stat.TaxClass17;
					break;
				case 1:
					bucket = stat.TaxClass13;
					break;
				case 2:
					bucket = stat.TaxClass6;
					break;
				case 3:
					bucket = stat.TaxClass4;
					break;
				default:
					bucket = stat.TaxClassOther;
					break;
			}
			AccumulateAmounts(inv, bucket, inv.Amount, inv.Tax);
		}

		/// <summary>
		/// The invoices stored for a month on a small-storage card, which answers the month count
		/// command with them.
		/// </summary>
		private long GetInvCount(int year, int month)
		{
			return GetInvStockCount(year, month);
		}

		private bool RequiresSpecialTaxCode()
		{
			return IsSpecialTaxpayer;
		}

		/// <summary>
		/// Sets the card's clock ("21 T yyyyMMddHHmmss").
		/// </summary>
		private void SetCardClock(DateTime time)
		{
			List<string> list = new List<string>();
			list.Add("T");
			list.Add(time.ToString("yyyyMMddHHmmss"));
			_retCode = ReadTaxCardIntoBuffer(BuildCommandBuffer(0x15, 0, list), new byte[0x11800]);
		}

		/// <summary>
		/// The hash of the card's tax code that the platform checks: upper-case hex MD5 of its GBK text.
		/// </summary>
		public string GetHashTaxCode()
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.GetEncoding("GBK").GetBytes(TaxCode))).Replace("-", "");
			}
		}

		/// <summary>
		/// The card's clock as read when it was opened.
		/// </summary>
		public DateTime GetCardClock()
		{
			return TaxClock;
		}
	}
}
