using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;

namespace ClassLibrary1
{
    /// <summary>
    /// The invoice upload messages: BuildUploadRequest builds the 0003/0031 request from invoice
    /// records, ReadUploadResult reads the 0004 result and writes it back to the card.
    /// </summary>
    internal class InvoiceUploadMessages
    {
        public string errormsg = "";

        /// <summary>
        /// Every SPXX value, in ascending value order. Every MX element therefore carries the same
        /// children in the same order.
        /// </summary>
        private static readonly SPXX[] LineKeys = (SPXX[])Enum.GetValues(typeof(SPXX));

        /// <summary>The upload request of the invoices, or null (with errormsg) when one is incomplete.</summary>
        public XmlDocument BuildUploadRequest(List<Fpxx> invoices)
        {
            // A null or empty list is refused before the card is opened.
            if (invoices == null || invoices.Count == 0)
            {
                errormsg = "没有需要上传的发票";
                return null;
            }
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "GBK", null));
            XmlElement input = Append(Append(document, "FPXT"), "INPUT");
            Append(input, "NSRSBH", taxCard.TaxCode);
            Append(input, "KPJH", taxCard.Machine.ToString());
            Append(input, "SBBH", taxCard.GetInvControlNum());
            Append(input, "FXSH", taxCard.CompressCode);
            XmlElement list = Append(input, "FPXX");
            foreach (Fpxx fp in invoices)
            {
                // The check runs while building, so one incomplete invoice discards the whole
                // request, including invoices already appended.
                if (string.IsNullOrEmpty(fp.fpdm) || string.IsNullOrEmpty(fp.fphm) || string.IsNullOrEmpty(fp.mw))
                {
                    errormsg = "发票代码、号码或密文为空，不能上传";
                    return null;
                }
                XmlElement invoice = Append(list, "FP");
                Append(invoice, "FPDM", fp.fpdm);
                Append(invoice, "FPHM", fp.fphm);
                // Written as the enum's numeric value, so renumbering FPLX changes the message.
                Append(invoice, "FPLX", ((int)fp.fplx).ToString());
                Append(invoice, "KPRQ", fp.kprq);
                Append(invoice, "KPJH", fp.kpjh.ToString());
                Append(invoice, "XFSH", fp.xfsh);
                Append(invoice, "XFMC", fp.xfmc);
                Append(invoice, "XFDZDH", fp.xfdzdh);
                Append(invoice, "XFYHZH", fp.xfyhzh);
                Append(invoice, "GFSH", fp.gfsh);
                Append(invoice, "GFMC", fp.gfmc);
                Append(invoice, "GFDZDH", fp.gfdzdh);
                Append(invoice, "GFYHZH", fp.gfyhzh);
                Append(invoice, "JE", fp.je);
                Append(invoice, "SE", fp.se);
                Append(invoice, "SLV", fp.sLv);
                Append(invoice, "BZ", fp.bz);
                Append(invoice, "KPR", fp.kpr);
                Append(invoice, "SKR", fp.skr);
                Append(invoice, "FHR", fp.fhr);
                Append(invoice, "MW", fp.mw);
                Append(invoice, "JYM", fp.jym);
                Append(invoice, "SIGN", fp.sign);
                Append(invoice, "ZFBZ", fp.zfbz ? "1" : "0");
                Append(invoice, "ZFSJ", fp.zfsj);
                Append(invoice, "HZBZ", fp.isRed ? "1" : "0");
                Append(invoice, "YFPDM", fp.blueFpdm);
                Append(invoice, "YFPHM", fp.blueFphm);
                XmlElement lines = Append(invoice, "MXXX");
                // An invoice with no lines still gets an empty MXXX element.
                foreach (Dictionary<SPXX, string> line in fp.Mxxx ?? new List<Dictionary<SPXX, string>>())
                {
                    XmlElement mx = Append(lines, "MX");
                    foreach (SPXX key in LineKeys)
                    {
                        string value;
                        // The element name is the SPXX member name, so renaming a member changes
                        // the message. A key missing from the line is written as empty text.
                        Append(mx, key.ToString(), line.TryGetValue(key, out value) ? value : "");
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// The result of the 0004 reply: 0 when every invoice was accepted, 1 when one was refused
        /// (errormsg says why), 2 while the platform has not finished. The result of each
        /// invoice is written to its upload flag on the card.
        /// </summary>
        public int ReadUploadResult(XmlDocument result, XmlDocument uploadReply)
        {
            // A missing code, or any code other than "0000", is reported as unfinished (2), not
            // refused.
            XmlNode code = result.SelectSingleNode("//OUTPUT/CODE");
            if (code == null || code.InnerText != "0000")
            {
                XmlNode mess = result.SelectSingleNode("//OUTPUT/MESS");
                errormsg = mess == null ? "局端未处理完成" : mess.InnerText;
                return 2;
            }
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            int returnValue = 0;
            // Every invoice gets its flag written, even after a refusal. Once returnValue is 1 it
            // stays 1, and errormsg holds the MS of the last refused invoice.
            foreach (XmlNode fp in result.SelectNodes("//OUTPUT/DATA/FP"))
            {
                // Any JG other than "0" counts as refused.
                int accepted = fp.SelectSingleNode("JG").InnerText == "0" ? 0 : 1;
                // The card flag is keyed by "fpdm,fphm" encoded in GBK.
                byte[] flag = Encoding.GetEncoding("GBK").GetBytes(fp.SelectSingleNode("FPDM").InnerText + "," + fp.SelectSingleNode("FPHM").InnerText);
                taxCard.UpdateInvUploadFlag(flag, accepted);
                if (accepted != 0)
                {
                    errormsg = fp.SelectSingleNode("MS").InnerText;
                    returnValue = 1;
                }
            }
            return returnValue;
        }

        private static XmlElement Append(XmlNode parent, string name, string text = null)
        {
            // The document itself can be the parent, and its OwnerDocument is null.
            XmlDocument document = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement element = document.CreateElement(name);
            if (text != null)
            {
                element.InnerText = text;
            }
            parent.AppendChild(element);
            return element;
        }
    }
}
