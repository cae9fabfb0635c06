using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Alritec.FTaxBase;
using ClassLibrary1;
using Xunit;

/// <summary>Uploads and the other platform messages of part 001, with the platform stand-in running.</summary>
public class PlatformTests
{
    static int FreePort()
    {
        // Port 0 lets the system pick a free port, read back from the endpoint.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Starts a platform and points the host's settings at it.</summary>
    static AcceptancePlatform.Platform Start(double pendingSeconds = 0, string taxpayers = null)
    {
        // url and port are static, so every host call and later test goes to this platform until
        // they are set again.
        InitData.url = "127.0.0.1";
        InitData.port = FreePort();
        string file = taxpayers ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.xml");
        // A non-zero pending time makes the platform answer uploads as not yet processed, as the
        // last test here shows.
        AcceptancePlatform.Platform platform = new AcceptancePlatform.Platform(InitData.port, TimeSpan.FromSeconds(pendingSeconds), file);
        platform.Start();
        return platform;
    }

    [Fact]
    public void IssuedInvoicesAreUploadedAndReversedWithinWhatIsOpen()
    {
        TaxCard card = Card.Open();
        AcceptancePlatform.Platform platform = Start();
        try
        {
            string made = HostTests.IssueBehindTheLicence(HostTests.Sample("blue"), "0");
            string code = HostTests.Field(made, "invoice_code"), number = HostTests.Field(made, "invoice_no");
            HXTaxCard host = new HXTaxCard();
            // A successful upload returns 0 and sets the upload flag on the card.
            Assert.Equal(0, host.IxUploadInvoice(HostTests.Sample("blue"), made, "invoice/fill"));
            string result = host.getReturnStr(0);
            Assert.Contains("\"status\":1", result);
            Assert.Contains(number, result);
            Assert.True(card.QueryInvInfo(code, int.Parse(number), null, null, DateTime.Now).IsUpload);

            // The red request is pointed at the invoice just issued.
            string red = HostTests.Sample("red").Replace("011001900111", code).Replace("00000001", number);
            Assert.Contains("invoice_no", HostTests.IssueBehindTheLicence(red, "1"));
            string error = "";
            // The red is scaled from -500 to -1200 against a blue of 1000, so it exceeds what is
            // still open; doService returns 4 and names the -1000.00 limit.
            string tooMuch = red.Replace("-500.00", "-1200.00").Replace("-565.00", "-1356.00").Replace("-65.00", "-156.00").Replace("\"-5\"", "\"-12\"");
            Assert.Equal(4, new cReceiptMaker().doService(JsonTool.KJjsonToXml(tooMuch, "1"), ref error));
            Assert.Contains("-1000.00", error);
            // Amounts that differ from the card's 1000.00 are refused with 1.
            Assert.Equal(1, host.IxUploadInvoice(HostTests.Sample("blue").Replace("1000.00", "999.00").Replace("1130.00", "1129.00"), made, "invoice/fill"));
            Assert.Contains("金额与税盘内金额不符合", host.getReturnStr(0));
        }
        finally
        {
            platform.Stop();
        }
    }

    [Fact]
    public void VoidedInvoicesAreUploadedAndAnUploadCanBeAborted()
    {
        TaxCard card = Card.Open();
        AcceptancePlatform.Platform platform = Start();
        try
        {
            string made = HostTests.IssueBehindTheLicence(HostTests.Sample("blue"), "0");
            string code = HostTests.Field(made, "invoice_code"), number = HostTests.Field(made, "invoice_no");
            InvDetail stored = card.QueryInvInfo(code, int.Parse(number), null, null, DateTime.Now);
            Alritec.Fwkp.BusinessObject.Fpxx fp = new Alritec.Fwkp.BusinessObject.Fpxx { fpdm = code, fphm = number, fplx = Alritec.Fwkp.BusinessObject.FPLX.DZFP, kprq = stored.Date.ToString(), gfsh = stored.BuyTaxCode, je = "1000.00", se = "130.00", sLv = "0.13" };
            Assert.Equal("0000", new Alritec.Fwkp.CommonLibrary.InvoiceHandler().WasteInvoicePrivate(fp, true));
            string request = HostTests.Sample("void").Replace("011001900111", code).Replace("\"00000001\"", "\"" + number + "\"")
                .Replace("\"invoiceDate\":\"20261214103000\"", "\"invoiceDate\":\"" + HostTests.Field(made, "KPRQ") + "\"")
                .Replace("\"verifyCode\":\"\"", "\"verifyCode\":\"" + stored.JYM + "\"").Replace("\"cipherText\":\"\"", "\"cipherText\":\"" + stored.MW.Replace("/", "\\/") + "\"");
            // The void time is compressed like the other dates, and slashes in the sign are
            // escaped as in the rest of the JSON.
            string cancel = "{\"cancelDate\":\"" + Toolclass.dateCompress(fp.zfsj) + "\",\"sign\":\"" + fp.sign.Replace("/", "\\/") + "\"}";
            HXTaxCard host = new HXTaxCard();
            host.IxQuit();
            // After IxQuit the next upload stops with 2 and status 3; the one after goes through,
            // so the stop covers one call.
            Assert.Equal(2, host.IxUploadInvoice(request, cancel, "invoice/cancel"));
            Assert.Contains("\"status\":3", host.getReturnStr(0));
            Assert.Equal(0, host.IxUploadInvoice(request, cancel, "invoice/cancel"));
            Assert.Contains("\"status\":1", host.getReturnStr(0));
        }
        finally
        {
            platform.Stop();
        }
    }

    [Fact]
    public void CompanyDataGoesThroughThePlatformToTheCard()
    {
        TaxCard card = Card.Open();
        AcceptancePlatform.Platform platform = Start();
        // networkSetting returns 0 when the platform answers and writes the company data to the
        // card.
        Assert.Equal(0, InitData.networkSetting());
        Assert.StartsWith("NSRSBH=" + card.TaxCode, System.Text.Encoding.GetEncoding("GBK").GetString(card.ReadCompanyInfo()));
        platform.Stop();
        // With the platform stopped it returns 12 and keeps the reason in initError.
        Assert.Equal(12, InitData.networkSetting());
        Assert.Contains("网络服务调用失败", InitData.initError);
    }

    [Fact]
    public void RefusedAndUnfinishedUploadsReportWhy()
    {
        Card.Open();
        HXTaxCard host = new HXTaxCard();
        AcceptancePlatform.Platform platform = Start();
        string made = HostTests.IssueBehindTheLicence(HostTests.Sample("blue"), "0");
        Assert.Equal(0, host.IxUploadInvoice(HostTests.Sample("blue"), made, "invoice/fill"));
        string red = HostTests.Sample("red").Replace("011001900111", HostTests.Field(made, "invoice_code")).Replace("00000001", HostTests.Field(made, "invoice_no"));
        string redMade = HostTests.IssueBehindTheLicence(red, "1");
        platform.Stop();
        // A new platform knows nothing of the blue uploaded before, so the red upload is refused
        // as having no original.
        platform = Start();
        try
        {
            Assert.Equal(1, host.IxUploadInvoice(red, redMade, "invoice/hedge"));
            Assert.Contains("红字发票对应的原发票不存在", host.getReturnStr(0));
        }
        finally
        {
            platform.Stop();
        }
        // With replies held for 60 seconds, the upload returns 2 with status 0 and the
        // still-processing message.
        platform = Start(60);
        try
        {
            Assert.Equal(2, host.IxUploadInvoice(HostTests.Sample("blue"), made, "invoice/fill"));
            string pending = host.getReturnStr(0);
            Assert.Contains("局端未处理完成", pending);
            Assert.Contains("\"status\":0", pending);
        }
        finally
        {
            platform.Stop();
        }
    }
}
