using System;
using System.Drawing;
using System.Drawing.Printing;

/// <summary>
/// The sales list that goes with an invoice whose lines don't fit on it: RowsPerPage lines a
/// page, each page with its subtotal and page count, the last with the invoice's total.
/// </summary>
partial class DetailPrinter
{
    const int RowsPerPage = 10;

    public DetailPrinter()
    {
        ErrorMessage = "";
    }

    /// <summary>
    /// Fills printobj from the JSON and sets count to its number of detail rows. Returns 0, or -1
    /// with error 1 and ErrorMessage set.
    /// </summary>
    public override unsafe int ser(Json.Value* value)
    {
        try
        {
            printobj = new PrintJson();
            JsonFields.Fill(printobj, value);
            count = printobj.details.Count;
            error = 0;
            return 0;
        }
        catch (Exception ex)
        {
            error = 1;
            ErrorMessage = "清单打印数据错误：" + ex.Message;
            return -1;
        }
    }

    /// <summary>
    /// Far alignment puts the text's right edge at x, so the x of a numeric column is its right
    /// edge.
    /// </summary>
    private void Cell(PrintPageEventArgs e, string text, float x, float y, bool alignRight = false)
    {
        StringFormat format = new StringFormat();
        if (alignRight)
            format.Alignment = StringAlignment.Far;
        e.Graphics.DrawString(text, TableFont, brush, getPoint(x, y), format);
    }

    private void Line(PrintPageEventArgs e, float y)
    {
        e.Graphics.DrawLine(pen, getPoint(10, y), getPoint(190, y));
    }

    private void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        JsonFields.HundredthsOfAnInch(e.Graphics);
        PrintJson p = printobj;
        // Rounds up, with at least one page: 0 or 10 rows give 1 page, 11 give 2, 25 give 3.
        int pages = Math.Max(1, (count + RowsPerPage - 1) / RowsPerPage);
        // OnPrintPage runs once per page, so the subtotals restart on each page.
        pageSum = 0;
        pageTaxSum = 0;
        e.Graphics.DrawString("销售货物或者提供应税劳务、服务清单", TitleFont, brush, getPoint(55, 8));
        e.Graphics.DrawString("购买方名称：" + p.buyName, ContentFont, brush, getPoint(11, 18));
        e.Graphics.DrawString("销售方名称：" + p.sellName, ContentFont, brush, getPoint(11, 23));
        e.Graphics.DrawString("所属增值税发票代码：" + p.invoiceCode + "  号码：" + p.invoiceNum, ContentFont, brush, getPoint(11, 28));
        e.Graphics.DrawString("共" + pages + "页  第" + (printpage + 1) + "页", ContentFont, brush, getPoint(160, 28));
        float y = 34;
        Line(e, y);
        Cell(e, "序号", 11, y + 1);
        Cell(e, "货物（劳务）名称", 21.5f, y + 1);
        Cell(e, "规格型号", 62.6f, y + 1);
        Cell(e, "单位", 81.3f, y + 1);
        Cell(e, "数量", 104, y + 1, true);
        Cell(e, "单价", 124, y + 1, true);
        Cell(e, "金额", 148, y + 1, true);
        Cell(e, "税率", 151, y + 1);
        Cell(e, "税额", 189, y + 1, true);
        y += 5;
        Line(e, y);
        // Takes only this page's rows: printpage 1 gives rows 10 to 19, stopping at count.
        for (int i = printpage * RowsPerPage; i < count && i < (printpage + 1) * RowsPerPage; ++i)
        {
            InvoiceDetail d = p.details[i];
            float row = y + 1.5f;
            Cell(e, (i + 1).ToString(), 11, row);
            nameFix(e, "*" + d.taxSortName + "*" + d.productName, row);
            modelFix(e, d.model, row);
            unitFix(e, d.unit, row);
            Cell(e, d.amount, 104, row, true);
            Cell(e, Convert.ToDouble(d.priceExTax).ToString("0.00"), 124, row, true);
            Cell(e, Convert.ToDouble(d.sumExTax).ToString("0.00"), 148, row, true);
            // The rate is a fraction: 0.13 prints as "13%".
            Cell(e, (Convert.ToDouble(d.taxRate) * 100).ToString("0") + "%", 151, row);
            Cell(e, Convert.ToDouble(d.taxAmount).ToString("0.00"), 189, row, true);
            // The subtotal adds the unrounded values, not the two-decimal text shown.
            pageSum += Convert.ToDouble(d.sumExTax);
            pageTaxSum += Convert.ToDouble(d.taxAmount);
            y += 6;
            Line(e, y);
        }
        Cell(e, "小计", 21.5f, y + 1.5f);
        Cell(e, pageSum.ToString("0.00"), 148, y + 1.5f, true);
        Cell(e, pageTaxSum.ToString("0.00"), 189, y + 1.5f, true);
        y += 6;
        Line(e, y);
        // Advanced before HasMorePages is set, so the check compares the next page against the
        // total.
        printpage++;
        e.HasMorePages = printpage < pages;
        if (!e.HasMorePages)
        {
            Cell(e, "总计", 21.5f, y + 1.5f);
            Cell(e, Convert.ToDouble(p.sumPriceExTax).ToString("0.00"), 148, y + 1.5f, true);
            Cell(e, Convert.ToDouble(p.sumPriceTax).ToString("0.00"), 189, y + 1.5f, true);
            Line(e, y + 6);
            // Reset after the last page so the next print job starts at page 1.
            printpage = 0;
        }
    }
}
