using System;
using System.IO;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using ClassLibrary1;
using Xunit;

/// <summary>Part 001 as a host calls it, on the device stand-in.</summary>
public class HostTests
{
    internal static string Sample(string name)
    {
        // Samples are read from a samples folder beside the test assembly, so they must be copied
        // to the output.
        return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", name + ".json"));
    }

    [Fact]
    public void GeneralCheckAppliesTheRulesOfEachRequest()
    {
        HXTaxCard host = new HXTaxCard();
        // An empty string means the request passed; each request path applies its own set of
        // rules.
        Assert.Equal("", host.IxCheckGeneralData(Sample("blue"), "invoice/fill"));
        Assert.Equal("", host.IxCheckGeneralData(Sample("red"), "invoice/hedge"));
        Assert.Equal("", host.IxCheckGeneralData(Sample("void"), "invoice/cancel"));
        // The exact messages are compared, so rewording a check in the host breaks these lines.
        Assert.Equal("购货单位名称不能为空", host.IxCheckGeneralData(Sample("blue").Replace("北京买方有限公司", ""), "invoice/fill"));
        // Changing sumPriceTax alone breaks its match with the line totals.
        Assert.Equal("税额总计不匹配", host.IxCheckGeneralData(Sample("blue").Replace("\"sumPriceTax\":\"130.00\"", "\"sumPriceTax\":\"131.00\""), "invoice/fill"));
        Assert.Equal("负数发票原发票代码不能为空", host.IxCheckGeneralData(Sample("red").Replace("\"oldInvoiceCode\":\"011001900111\"", "\"oldInvoiceCode\":\"\""), "invoice/hedge"));
        // Without the original invoice fields and checked as fill, the red request is a positive
        // invoice, so its negative first line is refused; lines are counted from 0.
        Assert.Equal("正数发票,第0行商品金额不能小于0", host.IxCheckGeneralData(Sample("red").Replace("\"oldInvoiceCode\":\"011001900111\",\"oldInvoiceNum\":\"00000001\",", ""), "invoice/fill"));
        Assert.Equal("发票号码不能为空", host.IxCheckGeneralData(Sample("void").Replace("\"invoiceNum\":\"00000001\"", "\"invoiceNum\":\"\""), "invoice/cancel"));
    }

    [Fact]
    public void DiskCheckComparesTheRequestWithTheCard()
    {
        Card.Open();
        HXTaxCard host = new HXTaxCard();
        Assert.Equal("", host.IxCheckDiskData(Sample("disk")));
        // Tax code, seller name and amount must each agree with the card; any mismatch gives a
        // non-empty message.
        Assert.NotEqual("", host.IxCheckDiskData(Sample("disk").Replace("661234567890", "661234567891")));
        Assert.NotEqual("", host.IxCheckDiskData(Sample("disk").Replace("北京测试科技有限公司", "别的公司")));
        Assert.NotEqual("", host.IxCheckDiskData(Sample("disk").Replace("1130.00", "10001.00")));
        // The same 10001.00 passes once invoiceType is 1, so the amount limit depends on the
        // invoice type.
        Assert.Equal("", host.IxCheckDiskData(Sample("disk").Replace("\"invoiceType\":2", "\"invoiceType\":1").Replace("1130.00", "10001.00")));
    }

    [Fact]
    public void IssuingAndVoidingStopAtTheLicenceCheck()
    {
        Card.Open();
        HXTaxCard host = new HXTaxCard();
        // At the licence check both entries return 2 and put the licence message in the reply,
        // with status 2.
        Assert.Equal(2, host.IxMakeInvoice(Sample("blue"), 0));
        string result = host.getReturnStr(0);
        Assert.Contains("\"status\":2", result);
        Assert.Contains("开票注册文件验证失败！", result);
        Assert.Equal(2, host.IxInvalidInvoice(Sample("void")));
        Assert.Contains("开票注册文件验证失败！", host.getReturnStr(0));
    }

    /// <summary>Issues the request on the card as IxMakeInvoice does behind the licence check.</summary>
    internal static string IssueBehindTheLicence(string json, string redFlag)
    {
        string error = "";
        cReceiptMaker maker = new cReceiptMaker();
        // Calling cReceiptMaker directly skips the licence check that IxMakeInvoice runs first;
        // any return but 0 fails with the error text.
        int ret = maker.doService(JsonTool.KJjsonToXml(json, redFlag), ref error);
        Assert.True(ret == 0, ret + " " + error);
        return maker.returnjsonstr;
    }

    internal static string Field(string json, string name)
    {
        // The + 4 steps over two quotes, the colon and the opening quote: for "KPRQ" the value
        // starts 8 characters after the match. Only the first string value of that name is read,
        // and the JSON escape of "/" is undone.
        int start = json.IndexOf("\"" + name + "\":\"") + name.Length + 4;
        return json.Substring(start, json.IndexOf('"', start) - start).Replace("\\/", "/");
    }

    [Fact]
    public void BehindTheLicenceCheckTheInvoiceIsIssuedAndVoidedOnTheCard()
    {
        TaxCard card = Card.Open();
        string made = IssueBehindTheLicence(Sample("blue"), "0");
        string code = Field(made, "invoice_code"), number = Field(made, "invoice_no"), kprq = Field(made, "KPRQ");
        Assert.Equal(12, code.Length);
        string roll = Field(made, "invoiceRollId");
        // The roll id is the invoice code followed by a number from 1 up to the invoice number.
        Assert.StartsWith(code, roll);
        Assert.InRange(uint.Parse(roll.Substring(code.Length)), 1u, uint.Parse(number));
        InvDetail stored;
        card.QueryInvInfo(code, int.Parse(number), null, null, DateTime.Now, out stored);
        Assert.Equal(0, card.RetCode);
        Assert.Equal(Field(made, "FPMW"), stored.MW);
        Assert.Equal(Field(made, "JYM"), stored.JYM);
        Assert.Equal(1000.0, stored.Amount);
        Assert.Equal(130.0, stored.Tax);

        // kprq comes back compressed and must be expanded before it goes into Fpxx.
        Fpxx fp = new Fpxx { fpdm = code, fphm = number, fplx = FPLX.DZFP, kprq = Toolclass.dateDeCompress(kprq), mw = stored.MW, jym = stored.JYM, xfmc = card.Corporation, xfsh = card.TaxCode, gfsh = stored.BuyTaxCode, je = "1000.00", se = "130.00", sLv = "0.13" };
        HXTaxCard host = new HXTaxCard();
        Assert.Equal("", host.checkreturndetail(fp, card, HXTaxCard.CheckType.spoil));
        // A wrong cipher is reported with its own message, and no void takes place.
        Assert.Equal("密文错误", host.checkreturndetail(new Fpxx { fpdm = code, fphm = number, kprq = fp.kprq, mw = "x" }, card, HXTaxCard.CheckType.spoil));
        // A successful void returns "0000" and sets zfsj to the void time.
        Assert.Equal("0000", new Alritec.Fwkp.CommonLibrary.InvoiceHandler().WasteInvoicePrivate(fp, true));
        Assert.True(DateTime.Parse(fp.zfsj) > DateTime.Now.AddMinutes(-5));
        // Checking the voided invoice again reports it as already voided, so it cannot be voided
        // twice.
        Assert.Equal("已经作废", host.checkreturndetail(fp, card, HXTaxCard.CheckType.spoil));

        // A request with a serial number is issued once; its retry gets the same reply.
        string xml = System.Text.RegularExpressions.Regex.Replace(JsonTool.KJjsonToXml(Sample("blue"), "0"), "<fplsh ?/>|<fplsh></fplsh>", "<fplsh>" + Guid.NewGuid().ToString("N") + "</fplsh>");
        cReceiptMaker first = new cReceiptMaker(), retry = new cReceiptMaker();
        string error = "";
        Assert.Equal(0, first.doService(xml, ref error));
        // The retry returns 1 instead of 0, yet gives the same reply as the first call.
        Assert.Equal(1, retry.doService(xml, ref error));
        Assert.Equal(first.returnjsonstr, retry.returnjsonstr);
    }

    [Fact]
    public void RegisteringTheTaxpayerOpensTheCardOrSaysWhyNot()
    {
        TaxCard card = Card.Open();
        // With the card's own tax code, serial and region, registration returns 0 and keeps the
        // serial in diskCode.
        Assert.Equal(0, InitData.checkDiskRegist(Card.Attr("taxCode"), Card.Attr("serial"), Card.Attr("region")));
        Assert.Equal(Card.Attr("serial"), InitData.diskCode);
        Assert.True(InitData.checkTaxCardMethod());
        Assert.True(InitData.checkDiskConn());
        Assert.Equal(Card.Attr("taxCode"), TaxCardInfo.GetInstance().taxCode);
        try
        {
            card.TaxCardClose();
            // TAXCARD_DEVICE names the device file; a missing file reads as no card and returns 1.
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", Path.Combine(Path.GetTempPath(), "no-card.xml"));
            Assert.Equal(1, InitData.checkDiskRegist(Card.Attr("taxCode"), "", Card.Attr("region")));
            Assert.Equal("未检测到税盘", InitData.initError);
            string other = Path.Combine(Path.GetTempPath(), "other-card.xml");
            File.WriteAllText(other, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCardDevice.xml")).Replace(Card.Attr("taxCode"), "110101999999999"));
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", other);
            // A device file with another tax code returns 4.
            Assert.Equal(4, InitData.checkDiskRegist(Card.Attr("taxCode"), "", Card.Attr("region")));
        }
        finally
        {
            // The variable is process-wide, so it is cleared even on failure, and the card is
            // reopened for later tests.
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", null);
        }
        Card.Open();
    }

    [Fact]
    public void SmallEntriesDoTheirJobs()
    {
        Card.Open();
        // The value is written under HKLM, so this needs write access to that hive.
        Assert.True(RegistManage.change("110101202612140", "110101"));
        Assert.Equal("110101", Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\66kp.exe", "110101202612140", null));
        Assert.Contains("\"status\":3", ErrorPack.getErrorJson("失败", 3));
        Assert.Equal("1.0", new HXTaxCard().getVersion());
        Toolclass.closeTaxCard();
        TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK).TaxCardClose();
        // Rounding is half away from zero on both signs: 12.345 gives 12.35 and -12.345 gives
        // -12.35.
        Assert.Equal("12.35", Toolclass.numtrans("12.345", 2));
        Assert.Equal("-12.35", Toolclass.numtrans("-12.345", 2));
        Assert.Equal("20261214103000", Toolclass.dateCompress(Toolclass.dateDeCompress("20261214103000")));
        // Zeros of a whole number are trimmed too, not only those after a decimal point.
        Assert.Equal("1", InvoiceUtil.TrimTrailingZeros("1000"));
        Assert.False(InvoiceUtil.IsValidIdCardNumber("110101800101123"));
        Assert.Equal(3 + 1 + 8, new InvoiceIndexAssembler().AppendAddressIndexes(new byte[3], "011001900111,00000001;").Length);
    }

    [Fact]
    public void ExplainMapsTheExternalKindsAndBack()
    {
        SpoilJson json = new SpoilJson { invoiceType = 1, remarks = "备注" };
        // Explain returns null on success and converts in place: invoiceType 1 becomes 0 and
        // remarks become Base64 of their GBK bytes.
        Assert.Null(json.Explain(null));
        Assert.Equal(0, json.invoiceType);
        Assert.Equal(Convert.ToBase64String(System.Text.Encoding.GetEncoding("GBK").GetBytes("备注")), json.remarks);
        // deExplain undoes both changes.
        json.deExplain();
        Assert.Equal(1, json.invoiceType);
        Assert.Equal("备注", json.remarks);
        // A type outside the mapping is refused with a message.
        Assert.Equal("开票类型不正确", new SpoilJson { invoiceType = 5 }.Explain(null));
    }
}
