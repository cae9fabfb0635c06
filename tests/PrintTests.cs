using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>The print entry of part 003, printing on the CUPS PDF printer.</summary>
public class PrintTests
{
    /// <summary>
    /// cups-pdf writes its PDFs here.
    /// </summary>
    const string Output = "/tmp/cups-pdf";

    static string Run(string file, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
        using (Process process = Process.Start(info))
        {
            // Standard output is read to the end before WaitForExit, so a full pipe cannot stall
            // the child.
            string text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }
    }

    /// <summary>Prints the request and returns the PDF the printer made.</summary>
    static string Print(string json)
    {
        // Old PDFs are removed so the first one found belongs to this job.
        foreach (string old in Directory.GetFiles(Output, "*.pdf"))
            File.Delete(old);
        string error;
        int result = b.PrintEntry.Print(json, out error);
        Assert.True(result == 0 && error == "", result + " " + error);
        // Polls for up to about 10 seconds: a PDF must exist and lpstat -o must show an empty
        // queue.
        for (int i = 0; i < 100; ++i)
        {
            string[] pdfs = Directory.GetFiles(Output, "*.pdf");
            if (pdfs.Length > 0 && Run("lpstat", "-o").Trim() == "")
            {
                Thread.Sleep(300);
                return pdfs[0];
            }
            Thread.Sleep(100);
        }
        throw new TimeoutException("no PDF from the printer");
    }

    static string Text(string pdf)
    {
        return Run("pdftotext", "-layout \"" + pdf + "\" -");
    }

    static string QRCode(string pdf)
    {
        string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Run("pdftoppm", "-q -r 200 -png -f 1 -l 1 \"" + pdf + "\" " + png);
        // pdftoppm adds "-1" for page 1 to the given prefix.
        return Run("zbarimg", "-q --raw " + png + "-1.png").Trim();
    }

    [Fact]
    public void InvoicePageHasItsFieldsTotalsAndQRCode()
    {
        string pdf = Print(HostTests.Sample("print-invoice"));
        string text = Text(pdf);
        foreach (string field in new[] { "北京买方有限公司", "北京测试科技有限公司", "011001900111", "00000001", "2026年12月14日", "打印纸", "墨盒", "889.82", "115.68", "壹仟零伍圆伍角整" })
            Assert.Contains(field, text);
        // The QR code must equal QRStr's content for the same fields.
        Assert.Equal(QRStr.GetContent("10", "011001900111", "00000001", "889.82", "20261214", "12345678901234567890"), QRCode(pdf));
    }

    [Fact]
    public void SalesListOfTwelveLinesTakesTwoPagesWithSubtotals()
    {
        string text = Text(Print(HostTests.Sample("print-list")));
        // pdftotext separates pages with form feeds; blank pieces are dropped.
        string[] pages = text.Split('\f').Where(p => p.Trim().Length > 0).ToArray();
        Assert.Equal(2, pages.Length);
        // The first page shows a subtotal of 1000.00, the second 200.00 and the total of 1200.00.
        Assert.Contains("第1页", pages[0]);
        Assert.Contains("1000.00", pages[0]);
        Assert.Contains("200.00", pages[1]);
        Assert.Contains("1200.00", pages[1]);
        Assert.Contains("打印纸12", pages[1]);
    }

    [Fact]
    public void ReceiptHasTheCarTheAmountAndItsQRCode()
    {
        string pdf = Print(HostTests.Sample("receipt"));
        string text = Text(pdf);
        Assert.Contains("东直门停车场", text);
        Assert.Contains("京A12345", text);
        Assert.Contains("12.50", text);
        Assert.Equal("https://pay.example/order/PK20261214001", QRCode(pdf));
    }

    [Fact]
    public void MissingAmountIsReportedNotThrown()
    {
        string error;
        // A missing amount comes back as a non-zero result and a message, not an exception.
        int result = b.PrintEntry.Print(HostTests.Sample("print-invoice").Replace("\"amount\": \"1\", ", ""), out error);
        Assert.NotEqual(0, result);
        Assert.NotEqual("", error);
    }
}
