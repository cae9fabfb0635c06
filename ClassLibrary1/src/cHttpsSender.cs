using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Alritec.FTaxBase;

namespace ClassLibrary1
{
    /// <summary>
    /// Sends a message to the tax bureau's acceptance platform at InitData.url and InitData.port:
    /// an HTTP POST of the request XML (GBK) to the path of the message code, whose body is the
    /// reply XML. The replies are left where the callers read them: 0001 in
    /// TempDownLoad.xmldocdata1, 0003/0031 in xmldocdata3 with the acceptance serial in sid, 0004
    /// in xmldocdata5; the 0007 reply is the text itself.
    /// </summary>
    internal static class cHttpsSender
    {
        public static string sid;

        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

        public static int SendMsg(string code, string xml, out string text)
        {
            string reply;
            try
            {
                UriBuilder uri = new UriBuilder(InitData.url.Contains("://") ? InitData.url : "http://" + InitData.url);
                uri.Port = InitData.port;
                uri.Path = code;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.Uri);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=GBK";
                request.Timeout = 10000;
                byte[] body = Gbk.GetBytes(xml);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Gbk))
                {
                    reply = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.LogAlways("网络服务调用失败:" + e.Message);
                text = "网络服务调用失败：" + e.Message;
                return -1;
            }
            if (code == "0007")
            {
                text = reply;
                return 0;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(reply);
            }
            catch (XmlException)
            {
                text = "受理平台返回数据格式错误";
                return -2;
            }
            XmlNode codeNode = document.SelectSingleNode("//CODE");
            XmlNode messNode = document.SelectSingleNode("//MESS");
            text = messNode == null ? "" : messNode.InnerText;
            switch (code)
            {
                case "0001":
                    TempDownLoad.xmldocdata1 = document;
                    break;
                case "0003":
                case "0031":
                    TempDownLoad.xmldocdata3 = document;
                    sid = TempDownLoad.getSLXLH(reply);
                    if (sid == ";")
                    {
                        sid = null;
                        return codeNode != null && codeNode.InnerText != "0000" ? 1 : -2;
                    }
                    break;
                case "0004":
                    TempDownLoad.xmldocdata5 = document;
                    return 0;
            }
            return codeNode != null && codeNode.InnerText == "0000" ? 0 : 1;
        }
    }
}
