using System;
using System.Text;
using Alritec.FTaxBase;
using Xunit;

public class InvoiceTests
{
    const string Buyer = "91110108MA01ABCD2X";

    /// <summary>Issues an invoice as a host does: current number, cipher, signature, then the card.</summary>
    internal static InvDetail Issue(TaxCard card, InvoiceType type, double amount, double tax, string notice = "")
    {
        // One line with the rate after the name, then amount and tax at two decimals, ended by
        // ";".
        string detail = "商品明细\n单位,1\n货物V0.13," + amount.ToString("0.00") + "," + tax.ToString("0.00") + ";\n";
        InvCodeNum current = card.GetCurrentInvCode(type);
        string mw = card.CreateInvCipher(Buyer, amount, 0.13, tax, detail, notice, null, type, null, null);
        Assert.Equal(0, card.RetCode);
        string signature;
        card.SignData(current.InvTypeCode + current.InvNum + mw, out signature);
        // Ten fixed digits plus the number padded to ten: "00000001" gives "12345678900000000001".
        string jym = "1234567890" + current.InvNum.PadLeft(10, '0');
        InvoiceResult result = card.Invoice(Buyer, amount, 0.13, tax, detail, notice, null, type, Encoding.ASCII.GetBytes(signature), mw, jym, null, null);
        Assert.Equal(InvResult.irSuccess, result.InvResultEnum);
        Assert.Equal(mw, result.InvCipher);
        Assert.Equal(jym, result.InvVerify);
        Assert.Equal(DateTime.Now.Date, result.InvDate.Date);
        InvDetail stored = card.QueryInvInfo(current.InvTypeCode, int.Parse(current.InvNum), null, null, result.InvDate);
        Assert.Equal(0, card.RetCode);
        Assert.Equal(current.InvTypeCode, stored.TypeCode);
        Assert.Equal(result.InvIndex, stored.Index);
        return stored;
    }

    [Fact]
    public void IssuedInvoicesAreStoredVoidedAndCounted()
    {
        TaxCard card = Card.Open();
        DateTime now = DateTime.Now;
        // Statistics are read first so the checks below compare changes, which lets earlier tests
        // leave invoices on the card.
        TaxStatisData before = card.GetMonthStatistics(now.Year, now.Month, 0);
        double negativeBefore = card.AcqTaxHistStaticsInfo(now.Month, now.Year).InvTypeStatData(0).Total.XXFSJE;
        InvCodeNum first = card.GetCurrentInvCode(InvoiceType.special);

        InvDetail blue = Issue(card, InvoiceType.special, 1000.5, 130.07);
        Assert.Equal(first.InvNum, blue.InvNo.ToString("00000000"));
        // Issuing advances the current number by one, kept at eight digits.
        Assert.Equal((int.Parse(first.InvNum) + 1).ToString("00000000"), card.GetCurrentInvCode(InvoiceType.special).InvNum);
        Assert.Equal(1000.5, blue.Amount);
        Assert.Equal(130.07, blue.Tax);
        Assert.Equal(Buyer, blue.BuyTaxCode);
        Assert.Equal(108, blue.MW.Length);
        Assert.False(blue.CancelFlag);

        // The red invoice carries the notice number and a negative amount and tax.
        InvDetail red = Issue(card, InvoiceType.special, -200, -26, "1100194130123456");
        Assert.Equal(-200, red.Amount);
        Assert.Equal(-26, red.Tax);

        InvWasteResult waste;
        // Voiding hands back the stored sign buffer and index, and the card answers with the same
        // index.
        card.InvWaste(blue.TypeCode, blue.InvNo.ToString("00000000"), InvoiceType.special, blue.Date, Buyer, blue.Amount, 0.13, blue.Tax, blue.SignBuffer, blue.Index, null, 0, out waste);
        Assert.Equal(0, card.RetCode);
        Assert.Equal(blue.Index, waste.AddrIndex);
        InvDetail voided = card.QueryInvInfo(blue.TypeCode, (int)blue.InvNo, null, null, blue.Date);
        Assert.True(voided.CancelFlag);
        Assert.Equal(waste.WasteTime, voided.WasteTime);

        InvAmountTaxStati was = before.InvTypeStatData(0), now0 = card.GetMonthStatistics(now.Year, now.Month, 0).InvTypeStatData(0);
        Assert.Equal(was.PlusInvoiceNum + 1, now0.PlusInvoiceNum);
        Assert.Equal(was.PlusInvWasteNum + 1, now0.PlusInvWasteNum);
        Assert.Equal(was.NegativeInvoiceNum + 1, now0.NegativeInvoiceNum);
        // At the 13 rate the blue 1000.5 is cancelled by its void, leaving the red -200 as the
        // only change.
        Assert.Equal(was.TaxClass13.ActualSalesAmount - 200, now0.TaxClass13.ActualSalesAmount, 2);
        // This total grows by 200 for the red invoice, so negative amounts are counted as positive
        // here.
        Assert.Equal(negativeBefore + 200, card.AcqTaxHistStaticsInfo(now.Month, now.Year).InvTypeStatData(0).Total.XXFSJE, 2);
    }

    [Fact]
    public void UnknownInvoiceGivesTheCardsErrorCode()
    {
        TaxCard card = Card.Open();
        InvDetail detail;
        // An unknown number returns "TCD_603_4" as status and 603 in RetCode.
        string status = card.QueryInvInfo("1100194130", 99999999, null, null, DateTime.Now, out detail);
        Assert.Equal("TCD_603_4", status);
        Assert.Equal(603, card.RetCode);
    }
}

public class InvoiceStateTests
{
    [Fact]
    public void OfflineInvoicesStayUntilTheirUploadIsFlagged()
    {
        TaxCard card = Card.Open();
        InvDetail e = InvoiceTests.Issue(card, InvoiceType.Electronic, 88, 11.44);
        // Electronic type codes have 12 characters, unlike the 10 of "1100194130".
        Assert.Equal(12, e.TypeCode.Length);
        Assert.False(e.IsUpload);
        // An electronic invoice counts as offline until its upload flag is set.
        Assert.True(card.IsOffLineInv());
        Assert.True(card.GetOfflineInvAmout(InvoiceType.Electronic).InvAmount >= 88);

        // The flag names one invoice as "code,number" in GBK; the return is the number of invoices
        // updated.
        byte[] flag = System.Text.Encoding.GetEncoding("GBK").GetBytes(e.TypeCode + "," + e.InvNo.ToString("00000000"));
        Assert.Equal(1, card.UpdateInvUploadFlag(flag, 0));
        Assert.True(card.QueryInvInfo(e.TypeCode, (int)e.InvNo, null, null, e.Date).IsUpload);
        // "0,0" matches no invoice, so nothing is updated.
        Assert.Equal(0, card.UpdateInvUploadFlag(System.Text.Encoding.ASCII.GetBytes("0,0"), 0));
    }

    [Fact]
    public void TaxReportMovesTheReportDates()
    {
        TaxCard card = Card.Open();
        DateTime now = DateTime.Now;
        TaxReportResult report;
        // The period is year * 100 + month, so a May report reads yyyy05; the next month is
        // refused.
        Assert.Equal(RepResult.rrSuccess, card.TaxReport(now.Year * 100 + now.Month, 0, 0, "", out report));
        Assert.Equal(now.ToString("yyyyMM"), report.ReportDate);
        Assert.Equal(RepResult.rrFault, card.TaxReport(now.AddMonths(1).Year * 100 + now.AddMonths(1).Month, 0, 0, "", out report));
        // The reported month then appears as CSTime in yyyyMM form.
        Assert.Contains(card.UpdateUpLoadFlag(), c => c.CSTime == now.ToString("yyyyMM"));
    }
}
