/*
 * Builds and takes apart the XML text exchanged with the invoice-download service. createparamd4
 * builds the FPXT/INPUT request, and getSLXLH digs SLXLH out of a response whose DATA element
 * wraps a base64-encoded inner document. The smaller helpers are string surgery on element tags,
 * GBK encoding, MD5 hex digests, GBK-labelled serialization and appending lines to a local log
 * file. All state is static and shared across callers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Deployment.Internal;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;



namespace ClassLibrary1

{
    public class TempDownLoad
    {
        #region  WebService调用
        /// <summary>
        /// Static and overwritten by every createparamd4 call, so it holds only the latest request
        /// text.
        /// </summary>
        private static string paramd4;

        public static XmlDocument xmldocdata1 = null;

        public static XmlDocument xmldocdata5 = null;

        public static XmlDocument xmldocdata3;

        [DllImport("uniAcceptFramework.dll", EntryPoint = "alritec_communityFramework_call")]
        private static extern int alritec_communityFramework_call(byte[] buffer1, int length1, byte[] buffer2, int length2, byte[] buffer3, ref int length3, byte[] buffer4);
        //生成d4报文参数
        public static string createparamd4(string taxCode, string machine, string controlNum, string compressCode ,string sid)
        {
            // Builds FPXT/INPUT holding NSRSBH, KPJH, SBBH, FXSH and SLXLH from the arguments, in
            // that order. InnerXml is a string, so GBK in the declaration is only a label.
            // The result is also kept in paramd4.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", "");
            xmlDoc.AppendChild(xmldecl);

            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "FPXT", "");
            xmlDoc.AppendChild(node);

            XmlNode contentnode = xmlDoc.CreateNode(XmlNodeType.Element, "INPUT", "");
            node.AppendChild(contentnode);


            XmlElement nsrsbh = xmlDoc.CreateElement("NSRSBH");
            nsrsbh.InnerText = taxCode;
            contentnode.AppendChild(nsrsbh);

            XmlElement kpjh = xmlDoc.CreateElement("KPJH");
            kpjh.InnerText = machine;
            contentnode.AppendChild(kpjh);

            XmlElement sbbh = xmlDoc.CreateElement("SBBH");
            sbbh.InnerText = controlNum;
            contentnode.AppendChild(sbbh);

            XmlElement fxsh = xmlDoc.CreateElement("FXSH");
            fxsh.InnerText = compressCode;
            contentnode.AppendChild(fxsh);

            XmlElement slxlh = xmlDoc.CreateElement("SLXLH");
            slxlh.InnerText = sid;
            contentnode.AppendChild(slxlh);

            paramd4 = xmlDoc.InnerXml.ToString();
            return paramd4;
        }

        //删除冗余组件方法
        static string deletexmlnode(string str)
        {
            // Cuts text by position rather than by parsing. 14 is the length of "</CLIENT_TYPE>"
            // and 7 the length of "</BDBZ>", so each closing tag is removed along with its
            // content. The second cut spans everything from <KPRJ_VER> through </BDBZ>. If any tag
            // is missing, IndexOf returns -1 and Remove throws ArgumentOutOfRangeException.
            int a = str.IndexOf("<CLIENT_TYPE>");
            int b = str.IndexOf("</CLIENT_TYPE>");
            str = str.Remove(a, b - a + 14);
            a = str.IndexOf("<KPRJ_VER>");
            b = str.IndexOf("</BDBZ>");
            str = str.Remove(a, b - a + 7);
            return str;
        }

        //MD5加密方法
        private static string GetHashString(byte[] data)
        {
            // BitConverter gives uppercase hex pairs joined by dashes, such as "0A-1B". Removing
            // the dashes leaves a 32-character uppercase MD5 digest.
            string str = BitConverter.ToString(GetHash(data));
            return str.Replace("-", "");
        }

        //string转为Byte
        private static byte[] GetBytes(string text)
        {
            return Encoding.GetEncoding("GBK").GetBytes(text);
        }

        //MD5获取
        private static byte[] GetHash(byte[] data)
        {
            System.Security.Cryptography.HashAlgorithm hashAlgorithm = System.Security.Cryptography.HashAlgorithm.Create("MD5");
            return hashAlgorithm.ComputeHash(data);
        }

        /*****获取SLXLH(税率序列号)*****/
        internal static string getSLXLH(string str)
        {
            try
            {
                // The text is cut just after </ZZSFPXT> (10 characters), so trailing bytes after
                // the root do not break loading. DATA is matched only at the third level below the
                // document, and the last match wins.
                int index = str.IndexOf("</ZZSFPXT>");
                str = str.Substring(0, index + 10);
                StringReader sr = new StringReader(str);
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(sr);

                string code = null;

                foreach (XmlNode node in xmldoc.ChildNodes)
                {
                    foreach (XmlNode node1 in node.ChildNodes)
                    {
                        foreach (XmlNode node2 in node1.ChildNodes)
                        {
                            if (node2.Name == "DATA")
                            {
                                code = node2.InnerText;
                            }
                        }
                    }
                }

                //base64解码
                byte[] outputb = Convert.FromBase64String(code);
                // Encoding.Default is the system's ANSI code page on .NET Framework, so the
                // decoded inner XML depends on the machine's locale.
                string orgStr = System.Text.Encoding.Default.GetString(outputb);
                xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                sr = new StringReader(orgStr);
                xmldoc.Load(sr);
                foreach (XmlNode node in xmldoc.ChildNodes)
                {
                    foreach (XmlNode node1 in node.ChildNodes)
                    {
                        foreach (XmlNode node2 in node1.ChildNodes)
                        {
                            foreach (XmlNode node3 in node2.ChildNodes)
                            {
                                if (node3.Name == "SLXLH")
                                {
                                    code = node3.InnerText;
                                }
                            }
                        }
                    }
                }

                // SLXLH is looked for one level deeper than DATA. If no SLXLH node exists, code
                // still holds the base64 DATA text and that is returned.
                return code;
            }
            catch (Exception e)
            {
                // Every failure, including a missing DATA node (null passed to FromBase64String)
                // or malformed XML, returns ";" rather than throwing.
                return ";";
            }
        }


        //XmlDocument to string
        private static string ConvertXmlToString(XmlDocument xmlDoc)
        {
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            xmlDoc.Save(writer);
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
            stream.Position = 0;
            string xmlString = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            // Offset 19 is just past `<?xml version="1.0"`, so `<?xml version="1.0"?>` becomes
            // `<?xml version="1.0" encoding="GBK"?>`. The bytes are still UTF-8; only the label
            // says GBK.
            xmlString = xmlString.Insert(19, " encoding=\"GBK\"");
            return xmlString;
        }

        private static void datalog(string logstring)
        {
            // Appends each message as a new line to a fixed text file on drive D, creating the
            // file first if it does not exist.
            string path = "D:\\" + "待确认下载发票参数" + ".txt";

            if (!File.Exists(path))
            {
                FileStream fs;
                fs = File.Create(path);
                fs.Close();
                fs.Dispose();
            }
            using (StreamWriter sw = new StreamWriter(path, true))
            {
                sw.WriteLine(logstring);
            }
        }
        #endregion
    }
}
