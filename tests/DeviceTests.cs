using System;
using System.Text;
using Alritec.FTaxBase;
using Xunit;

public class DeviceTests
{
    [Fact]
    public void OpenedCardHoldsTheIdentityOfItsDataFile()
    {
        TaxCard card = Card.Open();
        Assert.Equal(Card.Attr("taxCode"), card.TaxCode);
        Assert.Equal(Card.Attr("corporation"), card.Corporation);
        Assert.Equal(0, card.Machine);
        Assert.Equal(Card.Attr("serial"), card.GetInvControlNum());
        Assert.Equal(Card.Attr("compressCode"), card.CompressCode);
        Assert.Equal(Card.Attr("region"), card.RegionCode);
        // The driver version is version, "-", then versionDate without its first two characters.
        Assert.Equal(Card.Attr("version") + "-" + Card.Attr("versionDate").Substring(2), card.StateInfo.DriverVersion);
        // The card clock must lie within five minutes before and one minute after now.
        Assert.InRange(card.TaxClock, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
        Assert.Equal(100000.0, card.SQInfo[InvoiceType.special].InvAmountLimit);
        Assert.Equal(10000.0, card.SQInfo[InvoiceType.Electronic].InvAmountLimit);
        Assert.Equal(0.13, card.SQInfo[InvoiceType.special].TaxRate[0].Rate);
        Assert.Equal(0.015, card.SQInfo[InvoiceType.common].TaxRate[1].Rate);
        Assert.Equal("123456,软件开发,", card.SQInfo.HYSQ);
        Assert.Equal("11101080000,海淀区税务局", card.SQInfo.ZGJGDMMC);
        Assert.Equal((string)Card.Profile.Element("registration"), card.SQInfo.DJKHZC);
        Assert.True(card.QYLX.ISZYFP && card.QYLX.ISPTFP && card.QYLX.ISPTFPDZ && card.QYLX.ISYBNSR);
        Assert.False(card.QYLX.ISHY || card.QYLX.ISJDC || card.QYLX.ISXGM);
    }

    [Fact]
    public void WrongCertificatePasswordRefusesTheOpen()
    {
        TaxCard card = Card.Open();
        Assert.True(card.TaxCardClose());
        Assert.False(card.TaxCardOpen("00000000"));
        Assert.Equal(-1112, card.RetCode);
        Assert.False(card.IsTaxOpen);
        // Reopened so the following tests find the card open.
        Card.Open();
    }

    [Fact]
    public void StatusCommandsAnswerFromTheCard()
    {
        TaxCard card = Card.Open();
        Assert.True(card.CheckIsSelf());
        Assert.Equal(Card.Attr("bsNumber"), card.GetInvControlBSNum());
        Assert.Equal(0, card.ReStartTaxCard());
        Assert.Equal(Card.Attr("corporation"), card.Corporation);
    }

    [Fact]
    public void CompanyDataWrittenIsReadBack()
    {
        TaxCard card = Card.Open();
        // The Guid makes each run's data differ, so the read-back cannot match data left from an
        // earlier run.
        byte[] data = Encoding.GetEncoding("GBK").GetBytes("<SQXX>企业参数 " + Guid.NewGuid() + "</SQXX>");
        card.UpdateCompanyInfo(data, (uint)data.Length);
        Assert.Equal(0, card.RetCode);
        Assert.Equal(data, card.ReadCompanyInfo());
    }

    [Fact]
    public void SignaturesComeFromTheCardCertificate()
    {
        TaxCard card = Card.Open();
        string a, b;
        Assert.Equal("CA_0_4", card.SignData("invoice A", out a));
        card.SignData2("invoice B", out b);
        Assert.NotEqual(a, b);
        Assert.Equal("CA_0_4", card.VerifySignedData("invoice A", a));
        // The signature of "invoice A" must not verify for other text.
        Assert.NotEqual("CA_0_4", card.VerifySignedData("invoice B", a));
        CertInfo cert = new CertInfo();
        Assert.Equal(0, card.GetCertInfo(cert));
        Assert.Equal(card.TaxCode, cert.TaxpayerId);
        string password = Card.Attr("certPassword");
        // A wrong old password must be refused. The change is undone at the end so other tests can
        // open with the profile password.
        Assert.NotEqual(0, card.SignChangePassword("wrong", "87654321"));
        Assert.Equal(0, card.SignChangePassword(password, "87654321"));
        card.TaxCardClose();
        // After the change, the old password no longer opens the card.
        Assert.False(card.TaxCardOpen(password));
        Assert.True(card.TaxCardOpen("87654321"));
        Assert.Equal(0, card.SignChangePassword("87654321", password));
    }
}
