/*
 * Turns invoice-issuing JSON into the XML request text for the invoicing interface. KJjsonToXml
 * parses the JSON into MakerJson through ser and fills each detail's fullProductName with
 * Toolclass.setFullProductNames. It then builds business/body/input from seller, buyer and signer
 * fields, adds an fyxm list with one group per detail, and ends with a tax-rate summary. The
 * redflag argument changes qdbz and adds the yfpdm/yfphm pair. ConvertXmlToString renders the
 * finished tree as indented text, and deser goes the other way, writing an object back out as
 * JSON.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Runtime.Serialization.Json;

namespace ClassLibrary1
{
    public enum UpdateTransMethod
    {
        WBS, YBS, BSSB, BSZ, BszAndWbs
    }

    /// <summary>
    /// The numbers are set explicitly, so reordering the members does not change the integer each
    /// one casts to or from.
    /// </summary>
    internal enum DataOperation
    {
        Insert = 0, Update = 1, Delete = 2
    }

    //JsonTool类，用于开票参数报文xml与json之间的转化
    public class JsonTool
    {
        //读XmlDocument转string
        private static string ConvertXmlToString(XmlDocument xmlDoc)
        {
            // XmlTextWriter with a null encoding writes UTF-8, so the reader below decodes with
            // the same encoding.
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = Formatting.Indented;
            xmlDoc.Save(writer);
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
            // Saving leaves the stream at its end; without rewinding, ReadToEnd would return an
            // empty string.
            stream.Position = 0;
            string xmlString = sr.ReadToEnd();
            sr.Close();
            stream.Close();

            return xmlString;
        }




        //把json转换成xml
        public static string KJjsonToXml(string jsonStr, string redflag)
        {
            // The details list is changed in place before any element is built, because both
            // zyspmc and every spmc read fullProductName. For example, taxSortName "A" and
            // productName "B" give "*A*B".
            MakerJson mk = ser<MakerJson>(jsonStr);
            mk.details = Toolclass.setFullProductNames(mk.details);
            XmlDocument xmldoc = new XmlDocument();
            XmlElement businessElement = xmldoc.CreateElement("business");
            xmldoc.AppendChild(businessElement);
            XmlElement bodyElement = xmldoc.CreateElement("body");
            businessElement.AppendChild(bodyElement);
            XmlElement inputElement = xmldoc.CreateElement("input");
            bodyElement.AppendChild(inputElement);


            // fplsh is always appended with no text.
            XmlElement fplshElm = xmldoc.CreateElement("fplsh");
            inputElement.AppendChild(fplshElm);
            XmlElement fplxdmElm = xmldoc.CreateElement("fplxdm");

            // invoiceType maps 0 to "2", 2 to "51" and 1 to "0". Any other value leaves fplxdm
            // empty, but the element is still appended.
            if (mk.invoiceType == 0)
            {
                fplxdmElm.InnerText = "2";
            }
            if (mk.invoiceType == 2)
            {
                fplxdmElm.InnerText = "51";
            }
            if (mk.invoiceType == 1)
            {
                fplxdmElm.InnerText = "0";
            }
            inputElement.AppendChild(fplxdmElm);
            XmlElement kplxElm = xmldoc.CreateElement("kplx");
            // redflag is written verbatim. Only the exact value "1" also forces qdbz to "0" and
            // adds the yfpdm/yfphm elements.
            kplxElm.InnerText = redflag;
            inputElement.AppendChild(kplxElm);
            XmlElement tspzElm = xmldoc.CreateElement("tspz");
            tspzElm.InnerText = "0";
            inputElement.AppendChild(tspzElm);
            XmlElement xhdwsbhElm = xmldoc.CreateElement("xhdwsbh");
            xhdwsbhElm.InnerText = mk.sellTaxNo;
            inputElement.AppendChild(xhdwsbhElm);
            XmlElement xhdwmcElm = xmldoc.CreateElement("xhdwmc");
            xhdwmcElm.InnerText = mk.sellName;
            inputElement.AppendChild(xhdwmcElm);
            XmlElement xhdwdzdhElm = xmldoc.CreateElement("xhdwdzdh");
            xhdwdzdhElm.InnerText = mk.sellAddressTelephone;
            inputElement.AppendChild(xhdwdzdhElm);
            XmlElement xhdwyhzhElm = xmldoc.CreateElement("xhdwyhzh");
            xhdwyhzhElm.InnerText = mk.sellBankAccount;
            inputElement.AppendChild(xhdwyhzhElm);
            XmlElement ghdwsbhElm = xmldoc.CreateElement("ghdwsbh");
            ghdwsbhElm.InnerText = mk.buyTaxNo;
            inputElement.AppendChild(ghdwsbhElm);
            XmlElement ghdwmcElm = xmldoc.CreateElement("ghdwmc");
            ghdwmcElm.InnerText = mk.buyName;
            inputElement.AppendChild(ghdwmcElm);
            XmlElement ghdwdzdhElm = xmldoc.CreateElement("ghdwdzdh");
            ghdwdzdhElm.InnerText = mk.buyAddressTelephone;
            inputElement.AppendChild(ghdwdzdhElm);
            XmlElement ghdwyhzhElm = xmldoc.CreateElement("ghdwyhzh");
            ghdwyhzhElm.InnerText = mk.buyBankAccount;
            inputElement.AppendChild(ghdwyhzhElm);
            XmlElement bmbbbhElm = xmldoc.CreateElement("bmbbbh");
            // bmbbbh comes from the static InitData.bmbbbh, not from the JSON, so every request
            // uses the same shared value.
            bmbbbhElm.InnerText = InitData.bmbbbh;
            inputElement.AppendChild(bmbbbhElm);
            XmlElement bzElm = xmldoc.CreateElement("bz");
            bzElm.InnerText = mk.remarks;
            inputElement.AppendChild(bzElm);

            XmlElement skrElm = xmldoc.CreateElement("skr");
            skrElm.InnerText = mk.invoicePayee;
            inputElement.AppendChild(skrElm);
            XmlElement fhrElm = xmldoc.CreateElement("fhr");
            fhrElm.InnerText = mk.invoiceChecker;
            inputElement.AppendChild(fhrElm);
            XmlElement kprElm = xmldoc.CreateElement("kpr");
            kprElm.InnerText = mk.invoiceOperator;
            inputElement.AppendChild(kprElm);//怀疑是开票人

            XmlElement zyspmcElm = xmldoc.CreateElement("zyspmc");
            // zyspmc takes the first detail's full name. An empty details list throws
            // ArgumentOutOfRangeException here, before any group is built.
            zyspmcElm.InnerText = mk.details[0].fullProductName;
            inputElement.AppendChild(zyspmcElm);

            XmlElement qdbzElm = xmldoc.CreateElement("qdbz");
            if (redflag != "1")
            {
                qdbzElm.InnerText = mk.printThem.ToString();
            }
            else
            {
                qdbzElm.InnerText = "0";
            }

            inputElement.AppendChild(qdbzElm);

            // hsslbs is fixed at "1", and each group's hsbz copies this element's text, so the two
            // always agree.
            XmlElement hsslbsElm = xmldoc.CreateElement("hsslbs");
            hsslbsElm.InnerText = "1";
            inputElement.AppendChild(hsslbsElm);

            // The original invoice code and number follow hsslbs only when redflag is "1";
            // otherwise neither element exists.
            if (redflag == "1")
            {
                XmlElement yfpdmElm = xmldoc.CreateElement("yfpdm");
                yfpdmElm.InnerText = mk.oldInvoiceCode;
                inputElement.AppendChild(yfpdmElm);
                XmlElement yfphmElm = xmldoc.CreateElement("yfphm");
                yfphmElm.InnerText = mk.oldInvoiceNum;
                inputElement.AppendChild(yfphmElm);
            }

            XmlElement fyxmElm = xmldoc.CreateElement("fyxm");

            // isMutiRate stays 0 unless some detail's taxRate string differs from the first one.
            // The test is a plain string comparison, so "0.13" and "0.130" count as different
            // rates; "0.13", "0.13", "0.06" sets it to 1.
            int isMutiRate = 0;
            string tempRate = mk.details[0].taxRate;

            foreach (ReceiptDetail rd in mk.details)
            {
                // Each group gets its children in a fixed order: spmc, dw, ggxh, spsl, dj, je, sl,
                // se, hsbz, fphxz, spbm, zxbm, yhzcbs, zzstsgl, slbs, kjce.
                XmlElement groupElm = xmldoc.CreateElement("group");



                XmlElement spmcElm = xmldoc.CreateElement("spmc");
                spmcElm.InnerText = rd.fullProductName;
                groupElm.AppendChild(spmcElm);
                
                XmlElement dwElm = xmldoc.CreateElement("dw");
                dwElm.InnerText = rd.unit;
                groupElm.AppendChild(dwElm);
                
                XmlElement ggxhElm = xmldoc.CreateElement("ggxh");
                ggxhElm.InnerText = rd.model;
                groupElm.AppendChild(ggxhElm);

                XmlElement spslElm = xmldoc.CreateElement("spsl");
                spslElm.InnerText = rd.amount;
                groupElm.AppendChild(spslElm);

                XmlElement djElm = xmldoc.CreateElement("dj");
                djElm.InnerText = rd.price;
                groupElm.AppendChild(djElm);

                XmlElement jeElm = xmldoc.CreateElement("je");
                jeElm.InnerText = rd.sum;
                groupElm.AppendChild(jeElm);

                XmlElement slElm = xmldoc.CreateElement("sl");
                slElm.InnerText = rd.taxRate;
                groupElm.AppendChild(slElm);

                if (rd.taxRate != tempRate)
                {
                    isMutiRate = 1;
                }

                XmlElement seElm = xmldoc.CreateElement("se");
                seElm.InnerText = rd.taxAmount;
                groupElm.AppendChild(seElm);

                XmlElement hsbzElm = xmldoc.CreateElement("hsbz");
                hsbzElm.InnerText = hsslbsElm.InnerText;
                groupElm.AppendChild(hsbzElm);

                XmlElement fphxzElm = xmldoc.CreateElement("fphxz");
                fphxzElm.InnerText = "0";
                groupElm.AppendChild(fphxzElm);

                XmlElement spbmElm = xmldoc.CreateElement("spbm");
                spbmElm.InnerText = rd.taxSortCode;
                groupElm.AppendChild(spbmElm);

                XmlElement zxbmElm = xmldoc.CreateElement("zxbm");
                // zxbm is "0" plus the last two characters of productCode, so "P1005" gives "005".
                // A null code or one shorter than two characters makes Substring or the property
                // access throw, and the catch falls back to "001".
                try
                {
                    zxbmElm.InnerText = "0" + rd.productCode.Substring(rd.productCode.Length - 2);
                }
                catch
                {
                    zxbmElm.InnerText = "001";
                }
                groupElm.AppendChild(zxbmElm);

                XmlElement yhzcbsElm = xmldoc.CreateElement("yhzcbs");
                yhzcbsElm.InnerText = rd.policies;
                groupElm.AppendChild(yhzcbsElm);


                XmlElement zzstsglElm = xmldoc.CreateElement("zzstsgl");
                zzstsglElm.InnerText = rd.specialManage;
                groupElm.AppendChild(zzstsglElm);


                XmlElement slbsElm = xmldoc.CreateElement("slbs");
                // slbs gets "0" only when zeroRate is null or empty. Otherwise the element is
                // appended with no text.
                if (string.IsNullOrEmpty(rd.zeroRate))
                {
                    slbsElm.InnerText = "0";
                }
                groupElm.AppendChild(slbsElm);

                // kjce is always appended empty.
                XmlElement kjceElm = xmldoc.CreateElement("kjce");
                groupElm.AppendChild(kjceElm);

                fyxmElm.AppendChild(groupElm);
            }
            inputElement.AppendChild(fyxmElm);
            //多税率区别
            XmlElement zhslElm = xmldoc.CreateElement("zhsl");
            // zhsl repeats the single shared rate. When the rates differ it is set to an empty
            // string.
            if (isMutiRate == 0)
            {
                zhslElm.InnerText = mk.details[0].taxRate;
            }
            else
            {
                zhslElm.InnerText = "";
            }
            inputElement.AppendChild(zhslElm);

            XmlElement isMutiRateEml = xmldoc.CreateElement("isMutiRate");
            isMutiRateEml.InnerText = isMutiRate.ToString();
            inputElement.AppendChild(isMutiRateEml);

            string re = ConvertXmlToString(xmldoc);
            // The writer emits a declaration without an encoding. This replacement adds
            // encoding="utf-8", and it does nothing if the declaration text differs.
            re = re.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            return re;
        }

        //内部方法，反序列化和序列化
        internal static T ser<T>(string str)
        {
            // The string becomes UTF-16 little-endian bytes. The serializer's JSON reader detects
            // that encoding from the bytes themselves.
            var ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(str));
            var djson = new DataContractJsonSerializer(typeof(T));
            return (T)djson.ReadObject(ms);
        }
        /// <summary>
        /// Writes obj as JSON into memory as UTF-8, rewinds, and reads the bytes back as a string.
        /// </summary>
        internal static string deser<T>(T obj)
        {
            var djson = new DataContractJsonSerializer(typeof(T)); ;
            var stream = new MemoryStream();
            djson.WriteObject(stream, obj);
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
            string jsonStr = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            return jsonStr;
        }
    }
}
