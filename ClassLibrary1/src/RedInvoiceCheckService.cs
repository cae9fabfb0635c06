/*
 * Runs a red-invoice check request. doService reads the original invoice code, number and kind
 * from the input XML and rejects unsupported kinds. It then builds a GBK request with the seller
 * tax code, machine number and control number, sends it through cHttpsSender up to three times,
 * and wraps the reply fields in an output document. Every result, success or error, is appended to
 * the resultXml field, which is then closed and returned.
 */
namespace ClassLibrary1
{
    using Alritec.Framework.Plugin.Core;
    using Alritec.FTaxBase;
    using Alritec.Fwkp.BusinessObject;
    using System;
    using System.Text;
    using System.Xml;

    internal class RedInvoiceCheckService
    {
        /// <summary>
        /// Opening part of the reply document. doService appends the output fields and closing tags
        /// to it and returns it.
        /// </summary>
        private string resultXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><business comment=\"红字普通发票校验\" id=\"Hzfpjy\"><body yylxdm=\"1\"><output>";
        /// <summary>
        /// Created with the instance and used for the enterprise-type check and the machine number.
        /// The two static helpers create their own instances.
        /// </summary>
        private TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);

        public string doService(string inputXml)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(inputXml);
                string invoiceCode = InvoiceUtil.GetNodeText(document.SelectSingleNode("/business/body/input/yfpdm"));
                string invoiceNumber = InvoiceUtil.GetNodeText(document.SelectSingleNode("/business/body/input/yfphm"));
                string kindText = InvoiceUtil.GetNodeText(document.SelectSingleNode("/business/body/input/fpzl"));
                // The fpzl text is cast straight to FPLX, so non-numeric text throws and ends in
                // the -1 reply.
                FPLX kind = (FPLX) int.Parse(kindText);
                switch (kind)
                {
                    case FPLX.FPLX_ZYFP:
                    case FPLX.FPLX_ZYFPDZSDP:
                    case FPLX.FPLX_DZSFP:
                    case FPLX.FPLX_JSFP:
                    case FPLX.FPLX_QDHZFP:
                        // The five listed kinds pass only when ISTDQY is false. Any other kind
                        // always fails.
                        if (this.taxCard.QYLX.ISTDQY)
                        {
                            throw new Exception("发票种类错误");
                        }
                        break;

                    default:
                        throw new Exception("发票种类错误");
                }
                string response = string.Empty;
                // Non-numeric invoice numbers throw. Valid ones are zero-padded to eight digits,
                // so "123" is sent as "00000123".
                int number = int.Parse(invoiceNumber);
                StringBuilder builder = new StringBuilder(@"<?xml version=""1.0"" encoding=""GBK""?>");
                builder.Append("<FPXT><INPUT>");
                builder.Append("<NSRSBH>").Append(GetTaxCode()).Append("</NSRSBH>");
                builder.Append("<KPJH>").Append(this.taxCard.Machine).Append("</KPJH>");
                builder.Append("<SBBH>").Append(GetInvControlNum()).Append("</SBBH>");
                builder.Append("<LZFPDM>").Append(invoiceCode).Append("</LZFPDM>");
                builder.Append("<LZFPHM>").Append(string.Format("{0:00000000}", number)).Append("</LZFPHM>");
                // Only FPLX_ZYFP is sent as "c". The other four accepted kinds are all sent as
                // "p".
                builder.Append("<FPZL>").Append((kind == FPLX.FPLX_ZYFP) ? "c" : "p").Append("</FPZL>");
                builder.Append("</INPUT></FPXT>");
                Logger.Log("红字校验xml:" + builder.ToString());
                string output = "";
                // A nonzero send result throws out of the loop at once. Code "0000" breaks out
                // with a success fragment. Any other code is retried, and output is cleared each
                // time, so only the last attempt's fields are kept.
                for (int i = 0; i < 3; i++)
                {
                    output = "";
                    int result = cHttpsSender.SendMsg("0007", builder.ToString(), out response);
                    Logger.Log("接口返回：" + result);
                    if (result != 0)
                    {
                        throw new Exception("请求红字发票金额校验失败，不能开红字发票，请检查与受理平台通讯情况");
                    }
                    Logger.Log("红字：" + response);
                    XmlDocument responseDocument = new XmlDocument();
                    responseDocument.XmlResolver = null;
                    responseDocument.LoadXml(response);
                    XmlNode node = responseDocument.SelectSingleNode("/FPXT/OUTPUT");
                    // A reply missing OUTPUT, HZJE, CODE or MESS throws a null reference and ends
                    // in the -1 reply.
                    string amount = node.SelectSingleNode("HZJE").InnerText;
                    string code = node.SelectSingleNode("CODE").InnerText.Trim();
                    string message = node.SelectSingleNode("MESS").InnerText.Trim();
                    if ("0000".Equals(code))
                    {
                        output = output + "<fplxdm>" + kindText + "</fplxdm>";
                        output = output + "<hzje>" + amount + "</hzje>";
                        output = output + "<returncode>0</returncode>";
                        output = output + "<returnmsg>成功</returnmsg>";
                        break;
                    }
                    output = output + "<fplxdm>" + kindText + "</fplxdm>";
                    output = output + "<hzje>" + amount + "</hzje>";
                    output = output + "<returncode>" + code + "</returncode>";
                    output = output + "<returnmsg>" + message + "</returnmsg>";
                }
                this.resultXml = this.resultXml + output;
            }
            catch (Exception exception)
            {
                Logger.LogAlways(exception.Message);
                // The exception message is escaped so characters like < or & cannot break the
                // reply XML.
                this.resultXml = this.resultXml + "<returncode>-1</returncode><returnmsg>红字发票校验异常：" + System.Security.SecurityElement.Escape(exception.Message) + "</returnmsg>";
            }
            this.resultXml = this.resultXml + "</output></body></business>";
            return this.resultXml;
        }

        /// <summary>
        /// Returns "" when the card has no tax code or reading it throws. The error is written to
        /// both the console and the log.
        /// </summary>
        private static string GetTaxCode()
        {
            string taxCode;
            try
            {
                string code = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK).TaxCode;
                taxCode = (code != null) ? code : "";
            }
            catch (Exception exception)
            {
                Console.WriteLine("读取金税卡销方税号时异常:" + exception.ToString());
                Logger.LogAlways("读取金税卡销方税号时异常:" + exception.ToString());
                taxCode = string.Empty;
            }
            return taxCode;
        }

        /// <summary>
        /// Returns "" when the control number is null or empty, or when reading it throws.
        /// </summary>
        private static string GetInvControlNum()
        {
            string result;
            try
            {
                string invControlNum = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK).GetInvControlNum();
                if (!string.IsNullOrEmpty(invControlNum))
                {
                    return invControlNum;
                }
                result = "";
            }
            catch (Exception exception)
            {
                Console.WriteLine("读取机器编号时异常:" + exception.ToString());
                Logger.LogAlways("读取机器编号时异常:" + exception.ToString());
                result = string.Empty;
            }
            return result;
        }
    }
}
