using System;
using System.Drawing;
using System.Drawing.Printing;

/// <summary>
/// The VAT invoice, printed onto the pre-printed 240 × 140 mm form: layout positions are in mm,
/// EP turns them into the page's hundredths of an inch.
/// </summary>
partial class InvoicePrinter
{
    public InvoicePrinter()
    {
        // Hundredths of an inch per mm: 10 mm becomes about 39.37.
        EP = 100f / 25.4f;
        ErrorMessage = "";
    }

    public override unsafe int ser(Json.Value* value)
    {
        try
        {
            printobj = new PrintJson();
            JsonFields.Fill(printobj, value);
            return 0;
        }
        catch (Exception ex)
        {
            ErrorMessage = "发票打印数据错误：" + ex.Message;
            return -1;
        }
    }

    private void Text(PrintPageEventArgs e, string text, float x, float y, float size = 9, StringFormat format = null)
    {
        // A font of the given size is made for each call and disposed after the draw.
        using (Font sized = new Font("SimSun", size))
            e.Graphics.DrawString(text, sized, brush, getPoint(EP * x, EP * y), format ?? StringFormat.GenericDefault);
    }

    /// <summary>The QR kind of the invoice: common paper "04", special "01", electronic "10".</summary>
    private string QRKind()
    {
        return printobj.invoiceType == 1 ? "01" : printobj.invoiceType == 2 ? "10" : "04";
    }

    private void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        JsonFields.HundredthsOfAnInch(e.Graphics);
        PrintJson p = printobj;
        // Keeps the first eight characters. A shorter date is kept whole.
        string date = p.invoiceDate.Length >= 8 ? p.invoiceDate.Substring(0, 8) : p.invoiceDate;
        JsonFields.DrawQRCode(e.Graphics, QRStr.GetContent(QRKind(), p.invoiceCode, p.invoiceNum, p.sumPriceExTax, date, p.verifyCode), getPoint(EP * 10, EP * 5), EP * 20, brush);
        Text(e, p.invoiceCode, 170, 10);
        Text(e, p.invoiceNum, 170, 15);
        // Only an exactly eight-character date is split into year, month and day. Anything else
        // prints as it stands.
        Text(e, date.Length == 8 ? date.Substring(0, 4) + "年" + date.Substring(4, 2) + "月" + date.Substring(6, 2) + "日" : date, 170, 20);
        Text(e, p.verifyCode, 170, 25);
        Text(e, p.buyName, 30, 31, getSize(p.buyName));
        Text(e, p.buyTaxNo, 30, 35);
        Text(e, p.buyAddressTelephone, 30, 39, getSize(p.buyAddressTelephone, 50, 70, 0));
        Text(e, p.buyBankAccount, 30, 43, getSize(p.buyBankAccount, 50, 70, 0));
        var cipher = getLineList(p.cipherText, 27);
        for (int i = 0; i < cipher.Count; ++i)
            Text(e, cipher[i], 130, 30 + 3.5f * i);
        // When the details go on the separate sales list, the form shows only a reference to it.
        if (p.printThem == 1)
            Text(e, "(详见销货清单)", 10, 49);
        else
            PrintMX(e, p.details);
        Text(e, "¥" + formatAmount(p.sumPriceExTax), 165, 87, 9, right);
        Text(e, "¥" + formatAmount(p.sumPriceTax), 203, 87, 9, right);
        Text(e, MoneyToUpper(p.sumPrice), 60, 93);
        Text(e, "¥" + formatAmount(p.sumPrice), 170, 93);
        Text(e, p.sellName, 30, 100, getSize(p.sellName));
        Text(e, p.sellTaxNo, 30, 104);
        Text(e, p.sellAddressTelephone, 30, 108, getSize(p.sellAddressTelephone, 50, 70, 0));
        Text(e, p.sellBankAccount, 30, 112, getSize(p.sellBankAccount, 50, 70, 0));
        var remarks = getLineList(p.remarks, 50);
        // At most four remark lines fit. The rest are not printed.
        for (int i = 0; i < remarks.Count && i < 4; ++i)
            Text(e, remarks[i], 130, 100 + 3.5f * i);
        Text(e, p.invoicePayee, 25, 120);
        Text(e, p.invoiceChecker, 80, 120);
        Text(e, p.invoiceOperator, 125, 120);
        // The invoice is always a single page.
        e.HasMorePages = false;
    }
}
