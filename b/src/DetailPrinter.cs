/*
 * Holds invoice data as plain string fields and prints its item table through the .NET printing
 * classes. InvoiceDetail is one item line and PrintJson the whole invoice with its item list; both
 * start every string field empty, so drawing code does not meet an unset text field.
 * DetailPrinter's print creates the fonts, brush and pen, hooks OnPrintPage and runs the job, and
 * the page handler depends on those objects while Print runs. The cell helpers fit text into fixed
 * columns by counting its bytes in the system default encoding, and getPoint turns layout units
 * plus the setPosition offset into drawing coordinates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Printing;
using System.Drawing;

/// <summary>
/// One item line of an invoice; every field is text, numbers included, and starts as an empty
/// string rather than null.
/// </summary>
class InvoiceDetail
{
    public InvoiceDetail()
    {
        string NONE = "";
        productName = NONE;
        productTax = NONE;
        model = NONE;
        unit = NONE;

        amount = NONE;
        sum = NONE;
        sumExTax = NONE;
        price = NONE;
        priceExTax = NONE;
        taxRate = NONE;
        taxAmount = NONE;

        productCode = NONE;
        taxSortCode = NONE;
        taxSortName = NONE;
        policies = NONE;

        zeroRate = NONE;
        specialManage = NONE;
    }

    public string productName;
    public string productTax;
    public string model;
    public string unit;

    public string amount;
    public string sum;
    public string sumExTax;
    public string price;
    public string priceExTax;
    public string taxRate;
    public string taxAmount;

    public string productCode;
    public string taxSortCode;
    public string taxSortName;
    public string policies;

    public string zeroRate;
    public string specialManage;
}

/// <summary>
/// Whole invoice: seller, buyer, totals, codes and the item list. The constructor sets each string
/// field to empty and creates an empty details list; printThem, invoiceType and printType keep the
/// int default of 0.
/// </summary>
class PrintJson
{
    public PrintJson()
    {
        details = new List<InvoiceDetail>();
        string NONE = "";
        productCodeVersion  = NONE;
        invoicePayee        = NONE;
        sellAddressTelephone= NONE;
        sellBankAccount     = NONE;
        sellName            = NONE;
        sellTaxNo           = NONE;
        remarks             = NONE;
        invoiceChecker      = NONE;
        invoiceNum          = NONE;
        invoiceCode         = NONE;
        buyAddressTelephone = NONE;
        buyBankAccount      = NONE;
        buyName             = NONE;
        buyTaxNo            = NONE;
        sumPriceExTax       = NONE;
        sumPrice            = NONE;
        sumPriceTax         = NONE;
        invoiceOperator     = NONE;
        cipherText          = NONE;
        verifyCode          = NONE;
        sign                = NONE;
        invoiceDate         = NONE;
    }

    public int printThem        ;
    public string productCodeVersion;
    public string invoicePayee  ;
    public string sellAddressTelephone;
    public string sellBankAccount;
    public string sellName      ;
    public string sellTaxNo     ;
    public string remarks       ;
    public string invoiceChecker;
    public string invoiceNum    ;
    public string invoiceCode   ;
    public int    invoiceType   ;
    public string buyAddressTelephone;
    public string buyBankAccount;
    public string buyName       ;
    public string buyTaxNo      ;
    public string sumPriceExTax ;
    public string sumPrice      ;
    public string sumPriceTax   ;
    public string invoiceOperator;
    public string cipherText    ;
    public string verifyCode    ;
    public string sign          ;
    public string invoiceDate   ;
    public List<InvoiceDetail> details;
    public int printType;
}

partial class DetailPrinter : Printer
{
    int count;
    PrintDocument pd;
    int printpage = 0;
    Font TitleFont, ContentFont, TableFont, SmallFont;
    SolidBrush brush;
    Pen pen;

    /// <summary>
    /// Adds the offset, shifts x left by 10 and scales both axes by 4.5. With no offset,
    /// getPoint(81.3, 10) gives (71.3 × 4.5, 10 × 4.5) = (320.85, 45).
    /// </summary>
    private PointF getPoint(float x, float y)
    {
        return new PointF((xfix + x - 10) * 4.5f, (yfix + y) * 4.5f);
    }
    /// <summary>
    /// Draws a unit cell at column x = 81.3. Up to 6 bytes use TableFont at y. 7 to 10 bytes use
    /// SmallFont, moved down 0.55 to sit mid-row. Longer text is split into two SmallFont lines at
    /// y - 0.1 and y + 1.4. For example, 8 ASCII letters take the middle case.
    /// </summary>
    private void unitFix(PrintPageEventArgs e, string content, float y)
    {
        byte[] bytes = Encoding.Default.GetBytes(content);
        int length = bytes.Length;
        if (length > 10)
        {
            // The flag turns false on a lead byte (above 128 at a character's start) and true again
            // on the byte after it. False after the first 10 means byte 10 is the first half of a
            // double-byte character, so the cut moves back to 9 to keep the character whole.
            bool flag = true;
            for (int i = 0; i < 10; ++ i)
            {
                if (!flag || bytes[i] > 128)
                    flag = !flag;
            }
            int cut = flag ? 10 : 9;
            byte[] firstBytes = new byte[cut];
            // The second line takes every byte after the cut, so text longer than twice the limit
            // is not wrapped a third time.
            byte[] secondBytes = new byte[length - cut];
            Array.Copy(bytes, firstBytes, cut);
            int next = cut;
            if(cut<bytes.Length)
            for (int i = 0; i < bytes.Length - cut; ++ i)
            {
                secondBytes[i] = bytes[next++];
            }
            string firstLine = Encoding.Default.GetString(firstBytes);
            string secondLine = Encoding.Default.GetString(secondBytes);
            PointF point;
            point = getPoint(81.3f, y - 0.1f);
            e.Graphics.DrawString(firstLine, SmallFont, brush, point);
            point = getPoint(81.3f, y + 1.4f);
            e.Graphics.DrawString(secondLine, SmallFont, brush, point);
        }
        else if (length > 6)
        {
            PointF point = getPoint(81.3f, y + 0.55f);
            e.Graphics.DrawString(content, SmallFont, brush, point);
        }
        else
        {
            PointF point = getPoint(81.3f, y);
            e.Graphics.DrawString(content, TableFont, brush, point);
        }
    }
    /// <summary>
    /// Same scheme as unitFix for the column at x = 62.6, with thresholds of 13 and 18 bytes
    /// instead of 6 and 10.
    /// </summary>
    private void modelFix(PrintPageEventArgs e, string content, float y)
    {
        byte[] bytes = Encoding.Default.GetBytes(content);
        int length = bytes.Length;
        if (length > 18)
        {
            bool flag = true;
            for (int i = 0; i < 18; ++i)
            {
                if (!flag || bytes[i] > 128)
                    flag = !flag;
            }
            // A false flag means the cut would split a double-byte character, so it backs off one
            // byte.
            int cut = flag ? 18 : 17;
            byte[] firstBytes = new byte[cut];
            byte[] secondBytes = new byte[length-cut];
            Array.Copy(bytes, firstBytes, cut);
            int next = cut;
            if(cut<bytes.Length)
            for (int i = 0; i < bytes.Length - cut; ++i)
            {
                secondBytes[i] = bytes[next++];
            }
            string firstLine = Encoding.Default.GetString(firstBytes);
            string secondLine = Encoding.Default.GetString(secondBytes);
            PointF point;
            point = getPoint(62.6f, y - 0.1f);
            e.Graphics.DrawString(firstLine, SmallFont, brush, point);
            point = getPoint(62.6f, y + 1.4f);
            e.Graphics.DrawString(secondLine, SmallFont, brush, point);
        }
        else if (length > 13)
        {
            PointF point = getPoint(62.6f, y + 0.55f);
            e.Graphics.DrawString(content, SmallFont, brush, point);
        }
        else
        {
            PointF point = getPoint(62.6f, y);
            e.Graphics.DrawString(content, TableFont, brush, point);
        }
    }
    /// <summary>
    /// Same scheme for the widest column, at x = 21.5. Up to 30 bytes use TableFont and 31 to 42
    /// bytes a single SmallFont line. Beyond that the text splits after 42 bytes, or after 41 when
    /// the 42nd byte is the first half of a double-byte character.
    /// </summary>
    private void nameFix(PrintPageEventArgs e, string content, float y)
    {
        byte[] bytes = Encoding.Default.GetBytes(content);
        int length = bytes.Length;
        if (length > 42)
        {
            bool flag = true;
            for (int i = 0; i < 42; ++i)
            {
                if (!flag || bytes[i] > 128)
                    flag = !flag;
            }
            int cut = flag ? 42 : 41;
            byte[] firstBytes = new byte[cut];
            byte[] secondBytes = new byte[length - cut];
            Array.Copy(bytes, firstBytes, cut);
            int next = cut;
            if(cut<bytes.Length)
            for (int i = 0; i < bytes.Length - cut; ++i)
            {
                secondBytes[i] = bytes[next++];
            }
            string firstLine = Encoding.Default.GetString(firstBytes);
            string secondLine = Encoding.Default.GetString(secondBytes);
            PointF point;
            point = getPoint(21.5f, y - 0.1f);
            e.Graphics.DrawString(firstLine, SmallFont, brush, point);
            point = getPoint(21.5f, y + 1.4f);
            e.Graphics.DrawString(secondLine, SmallFont, brush, point);
        }
        else if (length > 30)
        {
            PointF point = getPoint(21.5f, y + 0.55f);
            e.Graphics.DrawString(content, SmallFont, brush, point);
        }
        else
        {
            PointF point = getPoint(21.5f, y);
            e.Graphics.DrawString(content, TableFont, brush, point);
        }
    }
    /// <summary>
    /// Runs one print job with a new PrintDocument and returns 0 in every case; nothing here
    /// catches an exception from Print.
    /// </summary>
    public override int print()
    {
        pd = new PrintDocument();
        // Fonts and brushes are created anew on each call, before Print raises the page events
        // that use them, and released after it.
        TitleFont = new Font("SimSun", 18, FontStyle.Bold);
        ContentFont = new Font("SimSun", 10);
        TableFont = new Font("SimSun", 9);
        SmallFont = new Font("SimSun", 6f);
        brush = new SolidBrush(Color.Black);
        pen = new Pen(new SolidBrush(Color.Black));

        // OnPrintPage must be attached before Print, because Print raises the page events.
        pd.PrintPage += new PrintPageEventHandler(this.OnPrintPage);

        pd.Print();
        pd.Dispose();
        TitleFont.Dispose();
        ContentFont.Dispose();
        TableFont.Dispose();
        SmallFont.Dispose();
        brush.Dispose();
        pen.Dispose();

        return 0;
    }

    /// <summary>
    /// Replaces the offset, in layout units before getPoint's 4.5 scaling; a second call overrides
    /// the first rather than adding to it.
    /// </summary>
    public override void setPosition(float x, float y)
    {
        xfix = x;
        yfix = y;
    }

    /// <summary>
    /// Returns the stored message as is; unlike Xprinter's, reading it does not clear it.
    /// </summary>
    public string getErrorMessage()
    {
        return ErrorMessage;
    }
    /// <summary>
    /// Offsets that getPoint adds to every coordinate; they are 0 until setPosition is called.
    /// </summary>
    float xfix, yfix;
    private double pageSum;
    private double pageTaxSum;
    private int error;
    private PrintJson printobj;
    private String ErrorMessage;
}
