/*
 * Builds one month's invoice statistics for the card, with one InvAmountTaxStati entry per invoice
 * type, and then folds in stock figures from AcqTaxHistStaticsInfo. There are two reading paths.
 * When _isLargeStorage is set, the month is read block by block through GetInvStockCount and
 * GetStockInvCount, and the store is emptied with ClearInvStore afterwards. Otherwise GetInvCount
 * gives one flat count. Either path fetches each invoice with QueryInvDetailAdjusted and checks
 * _retCode after the device calls. It counts the invoice as positive or negative and voided or
 * not, splits its GBK-decoded detail text to add numbers into per-rate buckets, and rebuilds the
 * Total bucket.
 */
using System;
using System.Text;
using StockCrypto;

namespace Alritec.FTaxBase
{
	public partial class TaxCard
	{
		/// <summary>
		/// Returns statistics for the given year and month. A repPeriod above zero keeps only
		/// invoices whose InvRepPeriod matches it, unless the card type is CTYPE_MEMORY. A month
		/// outside 1 to 12 throws ArgumentException, and every exception is logged and rethrown. A
		/// non-zero _retCode while fetching an invoice returns a new, empty TaxStatisData instead
		/// of partial figures.
		/// </summary>
		public TaxStatisData GetMonthStatistics(int year, int month, int repPeriod)
		{
			// Counts invoices as the storage reports them, not as they are processed, and feeds
			// only the summary log lines. In the block path a block's count is added before its
			// _retCode is checked, so a failed block still adds whatever it reported.
			long totalInvCount = 0L;
			// Assigned before each exit from the try: the empty object on a fetch failure, or the
			// filled data at the end.
			TaxStatisData result;
			try
			{
				TaxCardLogger.Debug("月度统计资料 " + year + "," + month + "," + repPeriod);
				// Only the month is range-checked here; year and repPeriod are passed on as given.
				if (month > 12 || month < 1)
				{
					throw new System.ArgumentException("月份不能大于12或小于1");
				}
				int sysYear = this.SysYear;
				// Collects counts and amounts for every invoice type met. InvTypeStatData below
				// hands back the entry for a given InvType from this object, so all tallies land
				// inside it.
				TaxStatisData taxStatisData = new TaxStatisData();
				// The large-storage path first asks for the number of blocks in the month, then
				// for each block's invoice count, and then reads that block's invoices by
				// position.
				if (this._isLargeStorage)
				{
					TaxCardLogger.Info("大容量盘月统>>>>>>>>>>>>>>>>>>>>>>>");
					// Gives the month's block count and sets _retCode. If the call fails or there
					// are no blocks, no invoice is read and ClearInvStore is not called on this
					// path.
					int invStockCount = this.GetInvStockCount(year, month);
					if (this._retCode == 0 && invStockCount > 0)
					{
						TaxCardLogger.Debug(string.Format("取出{0}年{1}月，共{2}块", year, month, invStockCount));
						// Records whether ClearInvStore already ran inside the block loop, so it
						// is not called a second time after the loop.
						bool storeCleared = false;
						for (int i = 0; i < invStockCount; i++)
						{
							// The same block index i goes into both trailing arguments.
							// QueryInvDetailAdjusted is then called with positions 0 to count
							// minus 1 for this block.
							long stockInvCount = this.GetStockInvCount(year, month, i, i);
							totalInvCount += stockInvCount;
							// A failed block is skipped and the loop moves on to the next one,
							// keeping figures from earlier blocks.
							if (this._retCode != 0)
							{
								continue;
							}
							// A block reporting zero or fewer invoices ends the block loop: the
							// store is cleared at once and later blocks are never asked for.
							// Example: blocks 0 and 1 report 5 and 0 invoices. Block 0 is tallied,
							// and block 1 triggers ClearInvStore and the break.
							if (stockInvCount <= 0L)
							{
								this.ClearInvStore();
								storeCleared = true;
								break;
							}
							TaxCardLogger.Debug(string.Format("取出{0}年{1}月第{2}块，共{3}张发票", new object[]
							{
								year,
								month,
								i,
								stockInvCount
							}));
							TaxCardLogger.Debug("invCount： " + year + "," + month + "," + stockInvCount.ToString());
							// The long count is narrowed to int for the loop bound; j is the
							// position inside the current block.
							for (int j = 0; j < (int)stockInvCount; j++)
							{
								// Fetches the invoice at position j. A non-zero _retCode right
								// after aborts the whole method with an empty result, discarding
								// everything tallied so far, and the ClearInvStore calls further
								// down are not reached.
								InvDetail invInStore = this.QueryInvDetailAdjusted(j);
								if (this._retCode != 0)
								{
									result = new TaxStatisData();
									return result;
								}
								// The concatenated string is never null, so this writes the
								// non-null message for every invoice whatever invInStore holds.
								TaxCardLogger.Debug((("获取发票对象：" + invInStore) != null) ? "发票对象不为空" : "发票对象为空");
								// An invoice passes this filter when the card type is
								// CTYPE_MEMORY, when repPeriod is zero or negative, or when its
								// InvRepPeriod equals repPeriod. Example: repPeriod 2 on another
								// card type keeps only invoices with InvRepPeriod 2; repPeriod 0
								// keeps all.
								if (this._ecardType == ECardType.CTYPE_MEMORY || repPeriod <= 0 || invInStore.InvRepPeriod == repPeriod)
								{
									TaxCardLogger.Debug("发票对象的发票种类：" + invInStore.InvType.ToString());
									InvAmountTaxStati invAmountTaxStati = taxStatisData.InvTypeStatData(invInStore.InvType);
									if (invAmountTaxStati == null)
									{
										TaxCardLogger.Debug("InvAmountTaxStati对象为空");
									}
									else
									{
										TaxCardLogger.Debug("InvAmountTaxStati对象不为空");
									}
									// The sign of Amount picks the counter: zero or more counts as
									// a positive invoice and below zero as a negative one. A set
									// CancelFlag also bumps the matching void counter, so
									// PlusInvoiceNum and NegativeInvoiceNum include voided
									// invoices.
									if (invInStore.Amount >= 0.0)
									{
										invAmountTaxStati.PlusInvoiceNum++;
										if (invInStore.CancelFlag)
										{
											invAmountTaxStati.PlusInvWasteNum++;
										}
									}
									else
									{
										invAmountTaxStati.NegativeInvoiceNum++;
										if (invInStore.CancelFlag)
										{
											invAmountTaxStati.NegativeInvWasteNum++;
										}
									}
									string detailText = string.Empty;
									// OldTypeCode holds the invoice's detail as GBK bytes. When
									// the first 10 bytes read as the marker BarcodeKey, the first
									// 32 bytes are skipped and decoding starts at byte 32;
									// otherwise the whole array is decoded.
									if (System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode, 0, 10) == "BarcodeKey")
									{
										detailText = System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode, 32, invInStore.OldTypeCode.Length - 32);
									}
									else
									{
										detailText = System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode);
									}
									// An empty detail gives no amount tallies for this invoice,
									// but it has already been counted above, and Total is not
									// rebuilt for it.
									if (string.IsNullOrEmpty(detailText))
									{
										TaxCardLogger.Info("：：：：：：：：：：：明细为空，跳过发票统计：：：：：：");
									}
									else
									{
										string[] lines = detailText.Split(new string[]
										{
											"\n"
										}, System.StringSplitOptions.None);
										// Split never returns null. Fewer than three lines means
										// there is no line at index 2 to read rates from, so only
										// the counts above apply to this invoice.
										if (lines == null || lines.Length < 3)
										{
											TaxCardLogger.Info("：：：：：：：：：：：明细为空，跳过发票统计：：：：：：");
										}
										else
										{
											TaxCardLogger.Info("：：：：：：：：：：：发票数据正常，进行分类统计：：：：：：");
											// The third line carries a rate list after a V marker,
											// made of semicolon-separated items in the form
											// rate,number,number. Example:
											// ...V0.13,100,13;0.06,50,3; yields two items.
											string taxRateLine = lines[2];
											TaxCardLogger.Info(">>>>>：" + taxRateLine);
											// markIndex has to be above zero. A V at the very
											// start of the line is treated like a missing V and
											// falls back to AccumulateByCategory. Only the first V
											// on the line counts.
											int markIndex = taxRateLine.IndexOf("V");
											if (markIndex > 0)
											{
												// Takes everything after the V to the end of the
												// line.
												string rateText = taxRateLine.Substring(markIndex + 1, taxRateLine.Length - markIndex - 1);
												if (!string.IsNullOrEmpty(rateText))
												{
													// Trailing semicolons are trimmed before the split,
													// so a closing semicolon does not leave an empty
													// last item. Example: 0.13,100,13;0.06,50,3; becomes
													// two items, not three.
													string[] rateItems = rateText.TrimEnd(new char[]
													{
														';'
													}).Split(new char[]
													{
														';'
													});
													if (rateItems.Length > 0)
													{
														for (int k = 0; k < rateItems.Length; k++)
														{
															string rateItem = rateItems[k];
															// fields[0] is the rate. fields[1] and fields[2]
															// must exist and parse as doubles for every item;
															// otherwise the indexer or double.Parse throws into
															// the outer catch.
															string[] fields = rateItem.Split(new char[]
															{
																','
															});
															// An empty rate field leaves rate at 0. That gives
															// key 0, and the item goes to TaxClassOther.
															double rate = 0.0;
															if (fields[0] != null && fields[0] != "")
															{
																rate = System.Convert.ToDouble(fields[0]);
															}
															// Scaling by 1000 and rounding with Convert.ToInt32
															// turns the decimal rate into a whole-number key, so
															// a product that lands slightly off a whole number
															// still rounds onto it. Example: 0.13 gives 130 and
															// selects TaxClass13, and 0.03 gives 30 for
															// TaxClass3. Any other rate, such as 0.05 giving 50,
															// falls to TaxClassOther.
															int rateKey = System.Convert.ToInt32(rate * 1000.0);
															switch (rateKey)
															{
															case 30:
																// AccumulateAmounts receives the invoice, the bucket
																// for this item's rate and the item's two parsed
																// numbers. Each item of a multi-rate invoice goes to
																// its own bucket, so one invoice can feed several
																// buckets.
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass3, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 40:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass4, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 60:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass6, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 100:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass10, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 110:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass11, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 130:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass13, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 160:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass16, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															case 170:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass17, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															default:
																this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClassOther, double.Parse(fields[1]), double.Parse(fields[2]));
																break;
															}
														}
													}
													else
													{
														// Same fallback as when the text after V is empty:
														// the invoice's stored TaxClass chooses where its
														// figures go.
														this.AccumulateByCategory(invInStore, invAmountTaxStati, invInStore.TaxClass);
													}
												}
												else
												{
													this.AccumulateByCategory(invInStore, invAmountTaxStati, invInStore.TaxClass);
												}
											}
											else
											{
												// When there is no V after position 0,
												// AccumulateByCategory routes the invoice by its own
												// TaxClass instead of the rate list.
												this.AccumulateByCategory(invInStore, invAmountTaxStati, invInStore.TaxClass);
											}
											// Total is rebuilt from scratch as the sum of all nine
											// buckets, for each of ten figures, after every
											// invoice that reached this branch. It therefore
											// matches the bucket sums instead of adding the same
											// amounts twice. A new bucket would have to be added
											// to all ten sums here and in the small-storage path.
											invAmountTaxStati.Total.ActualSalesAmount = invAmountTaxStati.TaxClass17.ActualSalesAmount + invAmountTaxStati.TaxClass16.ActualSalesAmount + invAmountTaxStati.TaxClass13.ActualSalesAmount + invAmountTaxStati.TaxClass11.ActualSalesAmount + invAmountTaxStati.TaxClass10.ActualSalesAmount + invAmountTaxStati.TaxClass6.ActualSalesAmount + invAmountTaxStati.TaxClass4.ActualSalesAmount + invAmountTaxStati.TaxClass3.ActualSalesAmount + invAmountTaxStati.TaxClassOther.ActualSalesAmount;
											invAmountTaxStati.Total.ActualSalesTax = invAmountTaxStati.TaxClass17.ActualSalesTax + invAmountTaxStati.TaxClass16.ActualSalesTax + invAmountTaxStati.TaxClass13.ActualSalesTax + invAmountTaxStati.TaxClass11.ActualSalesTax + invAmountTaxStati.TaxClass10.ActualSalesTax + invAmountTaxStati.TaxClass6.ActualSalesTax + invAmountTaxStati.TaxClass4.ActualSalesTax + invAmountTaxStati.TaxClass3.ActualSalesTax + invAmountTaxStati.TaxClassOther.ActualSalesTax;
											invAmountTaxStati.Total.PurchaseVoidAmount = invAmountTaxStati.TaxClass17.PurchaseVoidAmount + invAmountTaxStati.TaxClass16.PurchaseVoidAmount + invAmountTaxStati.TaxClass13.PurchaseVoidAmount + invAmountTaxStati.TaxClass11.PurchaseVoidAmount + invAmountTaxStati.TaxClass10.PurchaseVoidAmount + invAmountTaxStati.TaxClass6.PurchaseVoidAmount + invAmountTaxStati.TaxClass4.PurchaseVoidAmount + invAmountTaxStati.TaxClass3.PurchaseVoidAmount + invAmountTaxStati.TaxClassOther.PurchaseVoidAmount;
											invAmountTaxStati.Total.PurchaseVoidTax = invAmountTaxStati.TaxClass17.PurchaseVoidTax + invAmountTaxStati.TaxClass16.PurchaseVoidTax + invAmountTaxStati.TaxClass13.PurchaseVoidTax + invAmountTaxStati.TaxClass11.PurchaseVoidTax + invAmountTaxStati.TaxClass10.PurchaseVoidTax + invAmountTaxStati.TaxClass6.PurchaseVoidTax + invAmountTaxStati.TaxClass4.PurchaseVoidTax + invAmountTaxStati.TaxClass3.PurchaseVoidTax + invAmountTaxStati.TaxClassOther.PurchaseVoidTax;
											invAmountTaxStati.Total.PurchasePositiveAmount = invAmountTaxStati.TaxClass17.PurchasePositiveAmount + invAmountTaxStati.TaxClass16.PurchasePositiveAmount + invAmountTaxStati.TaxClass13.PurchasePositiveAmount + invAmountTaxStati.TaxClass11.PurchasePositiveAmount + invAmountTaxStati.TaxClass10.PurchasePositiveAmount + invAmountTaxStati.TaxClass6.PurchasePositiveAmount + invAmountTaxStati.TaxClass4.PurchasePositiveAmount + invAmountTaxStati.TaxClass3.PurchasePositiveAmount + invAmountTaxStati.TaxClassOther.PurchasePositiveAmount;
											invAmountTaxStati.Total.PurchasePositiveTax = invAmountTaxStati.TaxClass17.PurchasePositiveTax + invAmountTaxStati.TaxClass16.PurchasePositiveTax + invAmountTaxStati.TaxClass13.PurchasePositiveTax + invAmountTaxStati.TaxClass11.PurchasePositiveTax + invAmountTaxStati.TaxClass10.PurchasePositiveTax + invAmountTaxStati.TaxClass6.PurchasePositiveTax + invAmountTaxStati.TaxClass4.PurchasePositiveTax + invAmountTaxStati.TaxClass3.PurchasePositiveTax + invAmountTaxStati.TaxClassOther.PurchasePositiveTax;
											invAmountTaxStati.Total.SalesVoidAmount = invAmountTaxStati.TaxClass17.SalesVoidAmount + invAmountTaxStati.TaxClass16.SalesVoidAmount + invAmountTaxStati.TaxClass13.SalesVoidAmount + invAmountTaxStati.TaxClass11.SalesVoidAmount + invAmountTaxStati.TaxClass10.SalesVoidAmount + invAmountTaxStati.TaxClass6.SalesVoidAmount + invAmountTaxStati.TaxClass4.SalesVoidAmount + invAmountTaxStati.TaxClass3.SalesVoidAmount + invAmountTaxStati.TaxClassOther.SalesVoidAmount;
											invAmountTaxStati.Total.SalesVoidTax = invAmountTaxStati.TaxClass17.SalesVoidTax + invAmountTaxStati.TaxClass16.SalesVoidTax + invAmountTaxStati.TaxClass13.SalesVoidTax + invAmountTaxStati.TaxClass11.SalesVoidTax + invAmountTaxStati.TaxClass10.SalesVoidTax + invAmountTaxStati.TaxClass6.SalesVoidTax + invAmountTaxStati.TaxClass4.SalesVoidTax + invAmountTaxStati.TaxClass3.SalesVoidTax + invAmountTaxStati.TaxClassOther.SalesVoidTax;
											invAmountTaxStati.Total.SalesPositiveAmount = invAmountTaxStati.TaxClass17.SalesPositiveAmount + invAmountTaxStati.TaxClass16.SalesPositiveAmount + invAmountTaxStati.TaxClass13.SalesPositiveAmount + invAmountTaxStati.TaxClass11.SalesPositiveAmount + invAmountTaxStati.TaxClass10.SalesPositiveAmount + invAmountTaxStati.TaxClass6.SalesPositiveAmount + invAmountTaxStati.TaxClass4.SalesPositiveAmount + invAmountTaxStati.TaxClass3.SalesPositiveAmount + invAmountTaxStati.TaxClassOther.SalesPositiveAmount;
											invAmountTaxStati.Total.SalesPositiveTax = invAmountTaxStati.TaxClass17.SalesPositiveTax + invAmountTaxStati.TaxClass16.SalesPositiveTax + invAmountTaxStati.TaxClass13.SalesPositiveTax + invAmountTaxStati.TaxClass11.SalesPositiveTax + invAmountTaxStati.TaxClass10.SalesPositiveTax + invAmountTaxStati.TaxClass6.SalesPositiveTax + invAmountTaxStati.TaxClass4.SalesPositiveTax + invAmountTaxStati.TaxClass3.SalesPositiveTax + invAmountTaxStati.TaxClassOther.SalesPositiveTax;
										}
									}
								}
							}
							// This sits inside the block loop, so after each block it logs the
							// totals gathered so far, not per-block figures. The labels pair
							// TaxClass17 with 17, TaxClass16 with 16, TaxClass13 with 13,
							// TaxClass11 with 11 and TaxClass10 with 10, as the switch does.
							for (int typeIndex = 0; typeIndex < taxStatisData.Count; typeIndex++)
							{
								InvAmountTaxStati invAmountTaxStati = taxStatisData[typeIndex];
								// This summary is written at Error level, unlike the Info-level
								// summary in the small-storage path.
								TaxCardLogger.Error("票种：" + invAmountTaxStati.InvTypeStr + "的统计情况===============================");
								AmountTax amountTax = invAmountTaxStati.TaxClass17;
								// The ten placeholders take the Sales figures first and the
								// Purchase figures next. The labels call the Sales figures
								// positive and positive-void amounts, and the Purchase figures
								// negative and negative-void amounts. The last two placeholders
								// are ActualSalesAmount and ActualSalesTax.
								TaxCardLogger.Error(string.Format("TaxClass17：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass16;
								TaxCardLogger.Error(string.Format("TaxClass16：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass13;
								TaxCardLogger.Error(string.Format("TaxClass13：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass11;
								TaxCardLogger.Error(string.Format("TaxClass11：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass10;
								TaxCardLogger.Error(string.Format("TaxClass10：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass6;
								TaxCardLogger.Error(string.Format("TaxClass6：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass4;
								TaxCardLogger.Error(string.Format("TaxClass4：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClass3;
								TaxCardLogger.Error(string.Format("TaxClass3：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
								amountTax = invAmountTaxStati.TaxClassOther;
								TaxCardLogger.Error(string.Format("TaxClassOther：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
								{
									amountTax.SalesPositiveAmount,
									amountTax.SalesVoidAmount,
									amountTax.PurchasePositiveAmount,
									amountTax.PurchaseVoidAmount,
									amountTax.SalesPositiveTax,
									amountTax.SalesVoidTax,
									amountTax.PurchasePositiveTax,
									amountTax.PurchaseVoidTax,
									amountTax.ActualSalesAmount,
									amountTax.ActualSalesTax
								}));
							}
						}
						// Runs when the block loop ends without meeting an empty block, including
						// when some blocks failed, so the store is cleared exactly once here.
						if (!storeCleared)
						{
							this.ClearInvStore();
						}
					}
					// Logs the block count and the summed reported invoice count. It also runs
					// when GetInvStockCount failed, using whatever count that call returned.
					TaxCardLogger.Info(string.Format("===============大盘修复，年{0}，月{1}，总块数{2}，总张数{3}", new object[]
					{
						year,
						month,
						invStockCount,
						totalInvCount
					}));
				}
				else
				{
					TaxCardLogger.Info("小容量盘月统>>>>>>>>>>>>>>>>>>>>>>>");
					// Small-storage cards report a single invoice count for the month with no
					// blocks, and this path makes no ClearInvStore call.
					long invCount = this.GetInvCount(year, month);
					totalInvCount += invCount;
					// totalInvCount equals invCount here, since nothing else adds to it on this
					// path.
					TaxCardLogger.Info(string.Format("===============小容量修复，年{0}，月{1}，发票总数{2}", year, month, totalInvCount));
					TaxCardLogger.Debug("invCount： " + year + "," + month + "," + invCount.ToString());
					for (int i = 0; i < (int)invCount; i++)
					{
						// Same per-invoice abort as the block path: a non-zero _retCode returns an
						// empty result at once.
						InvDetail invInStore = this.QueryInvDetailAdjusted(i);
						if (this._retCode != 0)
						{
							result = new TaxStatisData();
							return result;
						}
						TaxCardLogger.Debug((("获取发票对象：" + invInStore) != null) ? "发票对象不为空" : "发票对象为空");
						if (this._ecardType == ECardType.CTYPE_MEMORY || repPeriod <= 0 || invInStore.InvRepPeriod == repPeriod)
						{
							TaxCardLogger.Debug("发票对象的发票种类：" + invInStore.InvType.ToString());
							InvAmountTaxStati invAmountTaxStati = taxStatisData.InvTypeStatData(invInStore.InvType);
							// This needs the decoded detail to be at least 100 characters long,
							// because Substring(0, 100) throws otherwise and the catch below
							// rethrows. The whole array is decoded here, including any BarcodeKey
							// prefix.
							TaxCardLogger.Info(">>>>>发票修复：" + System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode).Substring(0, 100));
							if (invAmountTaxStati == null)
							{
								TaxCardLogger.Debug("InvAmountTaxStati对象为空");
							}
							else
							{
								TaxCardLogger.Debug("InvAmountTaxStati对象不为空");
							}
							// Counting by sign and CancelFlag works exactly as in the block path.
							if (invInStore.Amount >= 0.0)
							{
								invAmountTaxStati.PlusInvoiceNum++;
								if (invInStore.CancelFlag)
								{
									invAmountTaxStati.PlusInvWasteNum++;
								}
							}
							else
							{
								invAmountTaxStati.NegativeInvoiceNum++;
								if (invInStore.CancelFlag)
								{
									invAmountTaxStati.NegativeInvWasteNum++;
								}
							}
							string detailText = string.Empty;
							// Same BarcodeKey rule as the block path: the first 32 bytes are
							// skipped when the marker is present.
							if (System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode, 0, 10) == "BarcodeKey")
							{
								detailText = System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode, 32, invInStore.OldTypeCode.Length - 32);
							}
							else
							{
								detailText = System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode);
							}
							if (string.IsNullOrEmpty(detailText))
							{
								TaxCardLogger.Info("：：：：：：：：：：：明细为空，跳过发票统计：：：：：：");
							}
							else
							{
								string[] lines = detailText.Split(new string[]
								{
									"\n"
								}, System.StringSplitOptions.None);
								// Fewer than three lines means there is no rate line, so the
								// counts stay but no amounts are added.
								if (lines == null || lines.Length < 3)
								{
									TaxCardLogger.Info("：：：：：：：：：：：明细为空，跳过发票统计：：：：：：");
								}
								else
								{
									TaxCardLogger.Info("：：：：：：：：：：：发票数据正常，进行正分类统计：：：：：");
									string taxRateLine = lines[2];
									TaxCardLogger.Info(">>>>>slvStr：" + taxRateLine);
									// The V marker rules match the block path: it must appear
									// after the first character, and the text after it lists
									// rate,number,number items.
									int markIndex = taxRateLine.IndexOf("V");
									if (markIndex > 0)
									{
										string rateText = taxRateLine.Substring(markIndex + 1, taxRateLine.Length - markIndex - 1);
										if (!string.IsNullOrEmpty(rateText))
										{
											string[] rateItems = rateText.TrimEnd(new char[]
											{
												';'
											}).Split(new char[]
											{
												';'
											});
											if (rateItems.Length > 0)
											{
												// Logs the raw rate text before the items are
												// tallied.
												TaxCardLogger.Info(">>>>>发票修复1：" + rateText);
												for (int j = 0; j < rateItems.Length; j++)
												{
													string rateItem = rateItems[j];
													string[] fields = rateItem.Split(new char[]
													{
														','
													});
													double rate = 0.0;
													if (fields[0] != null && fields[0] != "")
													{
														rate = System.Convert.ToDouble(fields[0]);
													}
													// Same rounding rule as the large-storage path: 0.13
													// gives key 130 and goes to TaxClass13.
													int rateKey = System.Convert.ToInt32(rate * 1000.0);
													switch (rateKey)
													{
													case 30:
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass3, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 40:
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass4, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 60:
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass6, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 100:
														// The 0.10, 0.11 and 0.13 buckets also log the first
														// 100 decoded characters, with the same
														// 100-character requirement as above.
														TaxCardLogger.Info(">>>>>0.10税档：" + System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode).Substring(0, 100));
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass10, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 110:
														TaxCardLogger.Info(">>>>>0.11税档：" + System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode).Substring(0, 100));
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass11, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 130:
														TaxCardLogger.Info(">>>>>0.13税档：" + System.Text.Encoding.GetEncoding("GBK").GetString(invInStore.OldTypeCode).Substring(0, 100));
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass13, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 160:
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass16, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													case 170:
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClass17, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													default:
														this.AccumulateAmounts(invInStore, invAmountTaxStati.TaxClassOther, double.Parse(fields[1]), double.Parse(fields[2]));
														break;
													}
												}
											}
											else
											{
												// The numbers 2, 3 and 4 in these log labels tell
												// which fallback ran: an empty item list, empty text
												// after V, or no V after the first character.
												TaxCardLogger.Info(">>>>>发票修复2：" + invInStore.TaxClass.ToString());
												this.AccumulateByCategory(invInStore, invAmountTaxStati, invInStore.TaxClass);
											}
										}
										else
										{
											TaxCardLogger.Info(">>>>>发票修复3：" + invInStore.TaxClass.ToString());
											this.AccumulateByCategory(invInStore, invAmountTaxStati, invInStore.TaxClass);
										}
									}
									else
									{
										TaxCardLogger.Info(">>>>>发票修复4：" + invInStore.TaxClass.ToString());
										this.AccumulateByCategory(invInStore, invAmountTaxStati, invInStore.TaxClass);
									}
									// Rebuilds Total from the nine buckets exactly as the block
									// path does; the two must be kept in step.
									invAmountTaxStati.Total.ActualSalesAmount = invAmountTaxStati.TaxClass17.ActualSalesAmount + invAmountTaxStati.TaxClass16.ActualSalesAmount + invAmountTaxStati.TaxClass13.ActualSalesAmount + invAmountTaxStati.TaxClass11.ActualSalesAmount + invAmountTaxStati.TaxClass10.ActualSalesAmount + invAmountTaxStati.TaxClass6.ActualSalesAmount + invAmountTaxStati.TaxClass4.ActualSalesAmount + invAmountTaxStati.TaxClass3.ActualSalesAmount + invAmountTaxStati.TaxClassOther.ActualSalesAmount;
									invAmountTaxStati.Total.ActualSalesTax = invAmountTaxStati.TaxClass17.ActualSalesTax + invAmountTaxStati.TaxClass16.ActualSalesTax + invAmountTaxStati.TaxClass13.ActualSalesTax + invAmountTaxStati.TaxClass11.ActualSalesTax + invAmountTaxStati.TaxClass10.ActualSalesTax + invAmountTaxStati.TaxClass6.ActualSalesTax + invAmountTaxStati.TaxClass4.ActualSalesTax + invAmountTaxStati.TaxClass3.ActualSalesTax + invAmountTaxStati.TaxClassOther.ActualSalesTax;
									invAmountTaxStati.Total.PurchaseVoidAmount = invAmountTaxStati.TaxClass17.PurchaseVoidAmount + invAmountTaxStati.TaxClass16.PurchaseVoidAmount + invAmountTaxStati.TaxClass13.PurchaseVoidAmount + invAmountTaxStati.TaxClass11.PurchaseVoidAmount + invAmountTaxStati.TaxClass10.PurchaseVoidAmount + invAmountTaxStati.TaxClass6.PurchaseVoidAmount + invAmountTaxStati.TaxClass4.PurchaseVoidAmount + invAmountTaxStati.TaxClass3.PurchaseVoidAmount + invAmountTaxStati.TaxClassOther.PurchaseVoidAmount;
									invAmountTaxStati.Total.PurchaseVoidTax = invAmountTaxStati.TaxClass17.PurchaseVoidTax + invAmountTaxStati.TaxClass16.PurchaseVoidTax + invAmountTaxStati.TaxClass13.PurchaseVoidTax + invAmountTaxStati.TaxClass11.PurchaseVoidTax + invAmountTaxStati.TaxClass10.PurchaseVoidTax + invAmountTaxStati.TaxClass6.PurchaseVoidTax + invAmountTaxStati.TaxClass4.PurchaseVoidTax + invAmountTaxStati.TaxClass3.PurchaseVoidTax + invAmountTaxStati.TaxClassOther.PurchaseVoidTax;
									invAmountTaxStati.Total.PurchasePositiveAmount = invAmountTaxStati.TaxClass17.PurchasePositiveAmount + invAmountTaxStati.TaxClass16.PurchasePositiveAmount + invAmountTaxStati.TaxClass13.PurchasePositiveAmount + invAmountTaxStati.TaxClass11.PurchasePositiveAmount + invAmountTaxStati.TaxClass10.PurchasePositiveAmount + invAmountTaxStati.TaxClass6.PurchasePositiveAmount + invAmountTaxStati.TaxClass4.PurchasePositiveAmount + invAmountTaxStati.TaxClass3.PurchasePositiveAmount + invAmountTaxStati.TaxClassOther.PurchasePositiveAmount;
									invAmountTaxStati.Total.PurchasePositiveTax = invAmountTaxStati.TaxClass17.PurchasePositiveTax + invAmountTaxStati.TaxClass16.PurchasePositiveTax + invAmountTaxStati.TaxClass13.PurchasePositiveTax + invAmountTaxStati.TaxClass11.PurchasePositiveTax + invAmountTaxStati.TaxClass10.PurchasePositiveTax + invAmountTaxStati.TaxClass6.PurchasePositiveTax + invAmountTaxStati.TaxClass4.PurchasePositiveTax + invAmountTaxStati.TaxClass3.PurchasePositiveTax + invAmountTaxStati.TaxClassOther.PurchasePositiveTax;
									invAmountTaxStati.Total.SalesVoidAmount = invAmountTaxStati.TaxClass17.SalesVoidAmount + invAmountTaxStati.TaxClass16.SalesVoidAmount + invAmountTaxStati.TaxClass13.SalesVoidAmount + invAmountTaxStati.TaxClass11.SalesVoidAmount + invAmountTaxStati.TaxClass10.SalesVoidAmount + invAmountTaxStati.TaxClass6.SalesVoidAmount + invAmountTaxStati.TaxClass4.SalesVoidAmount + invAmountTaxStati.TaxClass3.SalesVoidAmount + invAmountTaxStati.TaxClassOther.SalesVoidAmount;
									invAmountTaxStati.Total.SalesVoidTax = invAmountTaxStati.TaxClass17.SalesVoidTax + invAmountTaxStati.TaxClass16.SalesVoidTax + invAmountTaxStati.TaxClass13.SalesVoidTax + invAmountTaxStati.TaxClass11.SalesVoidTax + invAmountTaxStati.TaxClass10.SalesVoidTax + invAmountTaxStati.TaxClass6.SalesVoidTax + invAmountTaxStati.TaxClass4.SalesVoidTax + invAmountTaxStati.TaxClass3.SalesVoidTax + invAmountTaxStati.TaxClassOther.SalesVoidTax;
									invAmountTaxStati.Total.SalesPositiveAmount = invAmountTaxStati.TaxClass17.SalesPositiveAmount + invAmountTaxStati.TaxClass16.SalesPositiveAmount + invAmountTaxStati.TaxClass13.SalesPositiveAmount + invAmountTaxStati.TaxClass11.SalesPositiveAmount + invAmountTaxStati.TaxClass10.SalesPositiveAmount + invAmountTaxStati.TaxClass6.SalesPositiveAmount + invAmountTaxStati.TaxClass4.SalesPositiveAmount + invAmountTaxStati.TaxClass3.SalesPositiveAmount + invAmountTaxStati.TaxClassOther.SalesPositiveAmount;
									invAmountTaxStati.Total.SalesPositiveTax = invAmountTaxStati.TaxClass17.SalesPositiveTax + invAmountTaxStati.TaxClass16.SalesPositiveTax + invAmountTaxStati.TaxClass13.SalesPositiveTax + invAmountTaxStati.TaxClass11.SalesPositiveTax + invAmountTaxStati.TaxClass10.SalesPositiveTax + invAmountTaxStati.TaxClass6.SalesPositiveTax + invAmountTaxStati.TaxClass4.SalesPositiveTax + invAmountTaxStati.TaxClass3.SalesPositiveTax + invAmountTaxStati.TaxClassOther.SalesPositiveTax;
								}
							}
						}
					}
					// After all invoices are read, writes one Info-level summary per invoice type,
					// with the same field order and labels as the block path.
					for (int i = 0; i < taxStatisData.Count; i++)
					{
						InvAmountTaxStati invAmountTaxStati = taxStatisData[i];
						TaxCardLogger.Info("票种：" + invAmountTaxStati.InvTypeStr + "的统计情况===============================");
						AmountTax amountTax = invAmountTaxStati.TaxClass17;
						TaxCardLogger.Info(string.Format("TaxClass17：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass16;
						TaxCardLogger.Info(string.Format("TaxClass16：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass13;
						TaxCardLogger.Info(string.Format("TaxClass13：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass11;
						TaxCardLogger.Info(string.Format("TaxClass11：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass10;
						TaxCardLogger.Info(string.Format("TaxClass10：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass6;
						TaxCardLogger.Info(string.Format("TaxClass6：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass4;
						TaxCardLogger.Info(string.Format("TaxClass4：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClass3;
						TaxCardLogger.Info(string.Format("TaxClass3：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
						amountTax = invAmountTaxStati.TaxClassOther;
						TaxCardLogger.Info(string.Format("TaxClassOther：正数金额{0},正废金额{1},负数金额{2}，负废金额{3},正数税额{4},正废税额{5},负数税额{6}，负废税额{7},实际销售金额{8}，实际销售税额{9}", new object[]
						{
							amountTax.SalesPositiveAmount,
							amountTax.SalesVoidAmount,
							amountTax.PurchasePositiveAmount,
							amountTax.PurchaseVoidAmount,
							amountTax.SalesPositiveTax,
							amountTax.SalesVoidTax,
							amountTax.PurchasePositiveTax,
							amountTax.PurchaseVoidTax,
							amountTax.ActualSalesAmount,
							amountTax.ActualSalesTax
						}));
					}
				}
				// The stock figures come from the history query. Its arguments are month first,
				// then year, the reverse of this method's parameters.
				TaxStatisData histStatisData = this.AcqTaxHistStaticsInfo(month, year);
				// Entries are matched by position. The history result must list invoice types in
				// the same order and have at least as many entries as taxStatisData, or the
				// indexer throws into the catch.
				for (int j = 0; j < taxStatisData.Count; j++)
				{
					// Opening stock, bought count and closing stock are replaced by the history
					// values. Returned, allotted and reclaimed counts are added to what
					// taxStatisData already holds. Example: ReturnInvNum 2 here and 3 in history
					// gives 5, while BuyNum 4 here and 3 in history gives 3.
					taxStatisData[j].PeriodEarlyStockNum = histStatisData[j].PeriodEarlyStockNum;
					taxStatisData[j].BuyNum = histStatisData[j].BuyNum;
					taxStatisData[j].ReturnInvNum += histStatisData[j].ReturnInvNum;
					taxStatisData[j].AllotInvNum += histStatisData[j].AllotInvNum;
					taxStatisData[j].ReclaimStockNum += histStatisData[j].ReclaimStockNum;
					taxStatisData[j].PeriodEndStockNum = histStatisData[j].PeriodEndStockNum;
				}
				TaxCardLogger.Debug("月统完成>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>.");
				result = taxStatisData;
			}
			catch (System.Exception ex)
			{
				// Logs the full exception text. The bare throw then keeps the original stack trace
				// for the caller.
				TaxCardLogger.Error(ex.ToString());
				throw;
			}
			// Reached only on the normal path; the empty-result exits return from inside the
			// loops.
			return result;
		}
	}
}
