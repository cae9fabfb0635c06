using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Alritec.Fwkp.BusinessObject;

namespace ClassLibrary1
{
    /// <summary>
    /// Reads the issuing request (/business/body/input, as JsonTool.KJjsonToXml writes it) into
    /// an invoice record.
    /// </summary>
    internal static class InvoiceRequestReader
    {
        private static string Text(XmlNode parent, string name)
        {
            return InvoiceUtil.GetNodeText(parent.SelectSingleNode(name));
        }

        /// <summary>
        /// Empty or unparsable text reads as 0. NumberStyles.Float allows no thousands separator,
        /// so "1,234.50" also becomes 0.
        /// </summary>
        private static decimal Number(string text)
        {
            decimal value;
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0m;
        }

        /// <summary>
        /// The invoice of the request with this code, number, seller and kind. Line amounts are
        /// tax-inclusive when hsslbs is "1"; the record's je and se are the totals without tax and
        /// of tax, negative for a red invoice. lx is the special ticket kind.
        /// </summary>
        public static Fpxx ReadInvoice(XmlDocument doc, string fpdm, string fphm, string xfsh, string xfmc, int lx, string hsslbs, FPLX kind)
        {
            // A request without this node makes Text throw on its first call.
            XmlNode input = doc.SelectSingleNode("/business/body/input");
            Fpxx fpxx = new Fpxx();
            fpxx.fpdm = fpdm;
            fpxx.fphm = fphm;
            fpxx.xfsh = xfsh;
            fpxx.xfmc = xfmc;
            fpxx.fplx = kind;
            fpxx.zyfpLx = lx;
            fpxx.xfdzdh = Text(input, "xhdwdzdh");
            fpxx.xfyhzh = Text(input, "xhdwyhzh");
            fpxx.gfmc = Text(input, "ghdwmc");
            fpxx.gfsh = Text(input, "ghdwsbh");
            fpxx.gfdzdh = Text(input, "ghdwdzdh");
            fpxx.gfyhzh = Text(input, "ghdwyhzh");
            fpxx.kpr = Text(input, "kpr");
            fpxx.skr = Text(input, "skr");
            fpxx.fhr = Text(input, "fhr");
            fpxx.bz = Text(input, "bz");
            fpxx.bmbbbh = Text(input, "bmbbbh");
            fpxx.zyspmc = Text(input, "zyspmc");
            fpxx.sLv = Text(input, "zhsl");
            fpxx.isRed = Text(input, "kplx") == "1";
            fpxx.blueFpdm = Text(input, "yfpdm");
            fpxx.blueFphm = Text(input, "yfphm");
            bool taxIncluded = hsslbs == "1";
            decimal sign = fpxx.isRed ? -1m : 1m;
            decimal je = 0m, se = 0m;
            fpxx.Mxxx = new List<Dictionary<SPXX, string>>();
            foreach (XmlNode group in input.SelectNodes("fyxm/group"))
            {
                // The sign in the request is discarded and kplx alone decides it. A red invoice
                // makes both tax and amount negative.
                decimal tax = sign * Math.Abs(Number(Text(group, "se")));
                // With tax-inclusive lines, je "113" and se "13" give an amount of 100.00. On a
                // red invoice the same input gives -113 - (-13) = -100.00.
                decimal amount = sign * Math.Abs(Number(Text(group, "je"))) - (taxIncluded ? tax : 0m);
                // The totals add the unrounded values, so je can differ in the last digit from the
                // sum of the formatted line amounts.
                je += amount;
                se += tax;
                Dictionary<SPXX, string> line = new Dictionary<SPXX, string>();
                line[SPXX.ProName] = Text(group, "spmc");
                line[SPXX.ProModel] = Text(group, "ggxh");
                line[SPXX.DW] = Text(group, "dw");
                line[SPXX.Num] = Text(group, "zxbm");
                line[SPXX.Quantity] = Text(group, "spsl");
                line[SPXX.Price] = Text(group, "dj");
                line[SPXX.Amount] = amount.ToString("0.00", CultureInfo.InvariantCulture);
                line[SPXX.TaxRate] = Text(group, "sl");
                line[SPXX.Tax] = tax.ToString("0.00", CultureInfo.InvariantCulture);
                line[SPXX.AmountWithTax] = Text(group, "hsbz");
                line[SPXX.TaxSort] = Text(group, "spbm");
                line[SPXX.PerferentialAct] = Text(group, "yhzcbs");
                line[SPXX.ManageSpecialFlag] = Text(group, "zzstsgl");
                line[SPXX.ZeroTaxRateFlag] = Text(group, "slbs");
                fpxx.Mxxx.Add(line);
            }
            fpxx.je = je.ToString("0.00", CultureInfo.InvariantCulture);
            fpxx.se = se.ToString("0.00", CultureInfo.InvariantCulture);
            // On a list invoice Qdxx is the same list object as Mxxx, not a copy.
            fpxx.Qdxx = Text(input, "qdbz") == "1" ? fpxx.Mxxx : null;
            return fpxx;
        }
    }
}
