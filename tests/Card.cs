using System.Linq;
using System.Xml.Linq;
using Alritec.FTaxBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The card of the device stand-in's data file, opened as a host opens it.</summary>
static class Card
{
    /// <summary>
    /// Loaded once from TaxCardDevice.xml beside the test binaries. All tests share it and the one
    /// card, so the tests don't run in parallel.
    /// </summary>
    public static readonly XElement Profile = XElement.Load(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TaxCardDevice.xml"));

    public static string Attr(string name) { return (string)Profile.Attribute(name); }

    public static TaxCard Open()
    {
        CommonTool.setRegKey(Attr("taxCode"), Attr("region"));
        TaxCard card = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
        // Opens only when not already open, so tests reuse an open card.
        if (!card.IsTaxOpen)
            Assert.True(card.TaxCardOpen(Attr("certPassword")), "open failed: " + card.RetCode);
        return card;
    }
}
