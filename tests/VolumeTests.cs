using System;
using System.IO;
using System.Linq;
using Alritec.FTaxBase;
using Xunit;

/// <summary>Part 002's stock, remote reset, refined-oil and repair jobs on the device stand-in.</summary>
public class VolumeTests
{
    [Fact]
    public void VolumesAreReadReturnedAndRefused()
    {
        TaxCard card = Card.Open();
        Assert.Contains(card.GetAllInvInfo(), v => v.InvCode == "1100194130" && v.Type == 0);
        int before = card.GetInvStockCount(0, 2);
        // Reading with "2" adds one new volume of 50 and reports the volume already held as
        // failed.
        InvReadReValue read = card.InvRead("2");
        InvVolumeApp added = Assert.Single(read.ReadNewInvStock);
        Assert.Equal("1100194320", added.TypeCode);
        Assert.Equal(51u, added.HeadCode);
        Assert.Equal(1, read.NoReadInvStock.InvFailed);
        // Codes in ErrInfo are padded with NUL characters.
        Assert.Equal("1100194130", read.NoReadInvStock.ErrInfo[0].InvCode.TrimEnd('\0'));
        Assert.Equal(before + 50, card.GetInvStockCount(0, 2));

        // InvReturn takes the position in GetInvStock, not a code; 99 is past the end and returns
        // false.
        int index = card.GetInvStock().FindIndex(v => v.TypeCode == "1100194320" && v.HeadCode == 51);
        Assert.True(card.InvReturn(index, "2"));
        Assert.Equal(before, card.GetInvStockCount(0, 2));
        Assert.False(card.InvReturn(99, "2"));
        // A returned volume can be read again.
        Assert.Single(card.InvRead("2").ReadNewInvStock);

        card.BakFileForHighDev();
        Assert.Equal(0, card.RetCode);
        // -1 is refused with a non-zero RetCode.
        card.RestoreFileForHighDev(-1);
        Assert.NotEqual(0, card.RetCode);
    }

    [Fact]
    public void RemoteResetAndFeaturesComeFromTheCard()
    {
        TaxCard card = Card.Open();
        Assert.True(card.IsRemoteResetTaxCard() && card.IsRemoteResetTaxCode() && card.IsInvExtend() && card.IsQZD());
        Assert.Equal("JSP661", card.GetDeviceType());
        // Each apply returns 8 bytes, and the two differ.
        byte[] first = card.ApplyRemoteResetTaxCard(), second = card.ApplyRemoteResetBSP();
        Assert.Equal(8, first.Length);
        Assert.NotEqual(first, second);
        // Both 128-byte and 64-byte replies are accepted.
        card.UpdateRemoteResetTaxCard(new byte[128], 128);
        Assert.Equal(0, card.RetCode);
        card.UpdateRemoteResetTaxCard(new byte[64], 64);
        Assert.Equal(0, card.RetCode);
        card.UpdateRemoteResetBSP(new byte[64], 64);
        Assert.Equal(0, card.RetCode);
        Assert.True(card.CheckConfirmBSP());
    }

    [Fact]
    public void OilStockIsDownloadedReturnedAndReadBack()
    {
        TaxCard card = Card.Open();
        string code = card.OilCodeList()[0];
        Assert.True(card.CheckIsOilCode(code));
        // One ton of this code converts to 1388.
        Assert.Equal(1388.0, card.TonToRise(code, "1"));
        OilInventoryItem item = card.SearchOilInventory()[code];
        // The indexer gives null for a code with no stock, counted as 0.
        decimal held = item == null ? 0 : item.Value;
        var download = new System.Collections.Generic.List<OilInventoryItem> { new OilInventoryItem(code, "100") };
        string sllsh = "SLLSH" + Guid.NewGuid().ToString("N").Substring(0, 10);
        card.WriteOilInventory(sllsh, 0, download);
        Assert.Equal(0, card.RetCode);
        Assert.Equal(sllsh, card.SearchOilInventory().SLLSH);
        // While one serial is pending, writing under another fails with 12001.
        card.WriteOilInventory("OTHER", 0, download);
        Assert.Equal(12001, card.RetCode);
        // Writing with the matching serial books the 100.
        card.WriteOilSLLSH(sllsh, 0, download);
        Assert.Equal(held + 100, card.SearchOilInventory()[code].Value);

        card.ReturnOilInventoryToBSP(new System.Collections.Generic.List<OilInventoryItem> { new OilInventoryItem(code, "30") });
        Assert.Equal(0, card.RetCode);
        // held + 100 - 30 = held + 70.
        Assert.Equal(held + 70, card.SearchOilInventory()[code].Value);
        // Returning more than is held, or a negative amount, fails with 0x2eee.
        card.ReturnOilInventoryToBSP(new System.Collections.Generic.List<OilInventoryItem> { new OilInventoryItem(code, (held + 1000).ToString()) });
        Assert.Equal(0x2eee, card.RetCode);
        card.ReturnOilInventoryToBSP(new System.Collections.Generic.List<OilInventoryItem> { new OilInventoryItem(code, (-held - 1000).ToString()) });
        Assert.Equal(0x2eee, card.RetCode);
        // The 30 returned are read back and added again: held + 70 + 30 = held + 100.
        Assert.Equal(30m, card.ReadOilInventoryFromBSP().Single().Value);
        Assert.Equal(held + 100, card.SearchOilInventory()[code].Value);

        card.TaxCardClose();
        // Once closed, the card reports no stock and refuses writes.
        Assert.False(card.CheckStock(code, "1"));
        card.WriteOilSLLSH(sllsh, 0, download);
        Assert.NotEqual(0, card.RetCode);

        // A refined-oil producer issues after a call that failed.
        string producer = Path.Combine(Path.GetTempPath(), "oil-producer.xml");
        // The changed industry and the oil dates make the card a refined-oil producer, as ISCPYSC
        // shows.
        File.WriteAllText(producer, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCardDevice.xml")).Replace("industry=\"0000000000\"", "industry=\"0000001000\"").Replace("</card>", "<oilDates>20200101@20391231@0@0</oilDates></card>"));
        try
        {
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", producer);
            Assert.True(card.TaxCardOpen(Card.Attr("certPassword")));
            Assert.True(card.QYLX.ISCPYSC && !card.QYLX.ISCPYJX);
            InvCodeNum current = card.GetCurrentInvCode(InvoiceType.common);
            string detail = "汽油\n升,1\n汽油V0.13,100.00,13.00;\n", signature;
            string mw = card.CreateInvCipher("91110108MA01ABCD2X", 100, 0.13, 13, detail, "", null, InvoiceType.common, null, null);
            card.SignData(current.InvTypeCode + current.InvNum + mw, out signature);
            // This query fails with 603, so the issue below runs right after a failed call.
            card.QueryInvInfo(current.InvTypeCode, 99999999, null, null, DateTime.Now);
            Assert.Equal(603, card.RetCode);
            InvoiceResult result = card.Invoice("91110108MA01ABCD2X", 100, 0.13, 13, detail, "", null, InvoiceType.common, System.Text.Encoding.ASCII.GetBytes(signature), mw, "1234567890" + current.InvNum.PadLeft(10, '0'), null,
                new object[] { "1", new System.Collections.Generic.List<string> { code + ",10,升" } });
            Assert.Equal(mw, result.InvCipher);
        }
        finally
        {
            card.TaxCardClose();
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", null);
        }
        Card.Open();
    }

    [Fact]
    public void OldCardsRebuildTheOriginalFieldThroughTheRepairHelper()
    {
        TaxCard card = Card.Open();
        string old = Path.Combine(Path.GetTempPath(), "old-card.xml");
        // The older version and companyType put the card in extended mode.
        File.WriteAllText(old, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCardDevice.xml")).Replace("version=\"SKN6K08L1\"", "version=\"KPH6K01A1\" companyType=\"1\""));
        // The handler answers every query with key flag "7" and "Q" plus the number.
        TaxCard.GetInvQryNo numbers = (code, number, type) => new[] { "7", "Q" + number };
        try
        {
            card.TaxCardClose();
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", old);
            Assert.True(card.TaxCardOpen(Card.Attr("certPassword")));
            Assert.True(card.IsExtendedMode);
            InvoiceTests.Issue(card, InvoiceType.common, 10, 1.3);
            // The handler is attached after issuing and before RepairOpen, where the original
            // field is rebuilt.
            card.GetInvoiceQryNo += numbers;
            card.RepairOpen(DateTime.Now.Month);
            InvDetail repaired = card.GetInvDetail(0);
            card.RepairClose();
            Assert.Equal("7", repaired.KeyFlagNo);
            Assert.Equal("Q" + repaired.InvNo.ToString("00000000"), repaired.InvQryNo);
            // The rebuilt original field starts with the query number.
            Assert.StartsWith(repaired.InvQryNo, System.Text.Encoding.ASCII.GetString(repaired.OldTypeCode));
        }
        finally
        {
            // Detached in finally so the card stops calling it after this test.
            card.GetInvoiceQryNo -= numbers;
            card.TaxCardClose();
            Environment.SetEnvironmentVariable("TAXCARD_DEVICE", null);
        }
        Card.Open();
    }

    [Fact]
    public void OnlineVolumesAreUnlockedAllottedAndReturned()
    {
        TaxCard card = Card.Open();
        int special = card.GetInvStockCount(0, 0);
        // The pending unlock holds 25 invoices from number 101 of code 1100194130.
        UnlockInvoice locked = card.NInvGetUnlockInvoice(0);
        Assert.Equal("1100194130", locked.TypeCode);
        Assert.Equal("101", locked.Number);
        Assert.Equal(25, locked.Count);
        card.NInvWirteConfirmResult(0, locked.Buffer, 40);
        Assert.Equal(0, card.RetCode);
        Assert.Equal(special + 25, card.GetInvStockCount(0, 0));
        // After the confirm, stock grows by 25 and no unlock is pending.
        Assert.Null(card.NInvGetUnlockInvoice(0));

        int common = card.GetInvStockCount(0, 2);
        // Allotting 10 takes them from the main stock, and the main then reports the same number
        // as pending.
        UnlockInvoice allotted = card.NInvAllotToSubMachine("1", 1, 0, InvoiceType.common, 10);
        Assert.Equal(10, allotted.Count);
        Assert.Equal(common - 10, card.GetInvStockCount(0, 2));
        Assert.Equal(allotted.Number, card.NInvSearchUnlockFromMain().Number);
        card.NInvWriteConfirmFromMain(new byte[8], 8);
        // Confirming clears the buffer of the pending allotment.
        Assert.Null(card.NInvSearchUnlockFromMain().Buffer);
        Assert.Contains(card.ReadFJNewInv(1, "2"), v => v.HeadCode.ToString() == allotted.Number);

        // Returning volume type 51 empties its stock; once the main reclaims it, the count comes
        // back.
        UnlockInvoice returned = card.NRetInvSubMachineReturnInvVol(51);
        Assert.Equal("011001900111", returned.TypeCode);
        Assert.Equal(0, card.GetInvStockCount(0, 51));
        Assert.Equal(returned.Number, card.NRetInvGetSubUnlocks().Number);
        card.NRetInvWriteSubResult(new byte[8]);
        Assert.Contains(card.InvReclaim("3"), v => v.HeadCode.ToString() == returned.Number);
        Assert.Equal(returned.Count, card.GetInvStockCount(0, 51));
        Assert.Equal(returned.Number, card.NRetInvGetMainUnlocks().Number);
        card.NRetInvWriteMainResult(new byte[8]);
        Assert.Equal(0, card.RetCode);
    }
}
