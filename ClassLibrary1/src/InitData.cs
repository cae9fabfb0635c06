/*
 * Reads identity and company data from a tax disk through TaxCard, posts it to a server as a
 * GBK-declared XML request, and then writes company data from the server's reply back into the
 * card. networkSetting runs the main path: it calls GetSQXX for Base64 company data, builds the
 * request in createUploadXml, sends it with cHttpsSender.SendMsg under code "0001", and on success
 * calls UpdateCompanyParameters. UpdateCompanyParameters reads its reply document from the shared
 * TempDownLoad.xmldocdata1 and clears it when done. checkDiskConn, checkTaxCardMethod and
 * checkDiskRegist probe and open the disk with diskKey. Failures are reported through numeric
 * return codes plus a message left in the static initError.
 */
using System;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using System.Xml;
using Alritec.FTaxBase;

namespace ClassLibrary1
{
    public class InitData
    {
        /// <summary>
        /// Key passed to TaxCardOpen by both checkTaxCardMethod and checkDiskRegist, so changing it
        /// affects both open paths.
        /// </summary>
        public static string diskKey = "12345678";
        /// <summary>
        /// Sent as the SPBMBBH element of every upload request.
        /// </summary>
        public static string bmbbbh = "30.0";          // 编码表版本
        public static bool isTestMode = false;

        /// <summary>
        /// diskCode and sellName are filled only when checkDiskRegist opens the card successfully;
        /// until then they stay empty.
        /// </summary>
        public static string diskCode = "";
        public static string sellName = "";
        public static string sellTaxNo;
        /// <summary>
        /// Receives a readable failure message from GetSQXX, networkSetting and checkDiskRegist;
        /// nothing here resets it on success, so it can still hold an earlier error.
        /// </summary>
        public static string initError = "";

        public static string url = "";
        public static int port = -1;

        //设置企业信息
        private static bool SetTaxCardSQXX(String sqxx)
        {
            // An empty payload means the server sent no company data, so it counts as success
            // without touching the card.
            if (String.IsNullOrEmpty(sqxx))
            {
                Logger.Log("企业信息无变化，无需更新！    ");
                return true;
            }
            // Created outside the try, so a failure to create the card propagates to the caller
            // instead of returning false.
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_OFFLINE);

            try
            {
                Logger.Log("企业参数同步前局端信息：" + sqxx);
                // 解析Base64编码的文件内容
                byte[] dateBytes = Convert.FromBase64String(sqxx);
                // FromBase64String throws on malformed input, which the catch below turns into
                // false; whitespace-only input decodes to zero bytes and returns false here
                // without a log entry.
                if (dateBytes == null || dateBytes.Length < 1)
                {
                    return false;
                }
                Logger.Log("开始企业参数同步");
                taxCard.UpdateCompanyInfo(dateBytes, Convert.ToUInt32(dateBytes.Length));
                Logger.Log("企业参数同步结束");
                // The outcome is read from RetCode after the call, where 0 means the update was
                // accepted.
                if (taxCard.RetCode == 0)
                {
                    Logger.Log("更新企业信息成功！    ");
                    return true;
                }
                else
                {
                    Logger.LogAlways("更新企业信息失败！    ErrorCode="
                                        + taxCard.RetCode);
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and fall through to the final return false.
                Logger.LogAlways("更新设备企业信息失败！"+e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Builds the upload request in a fixed element order: NSRSBH, KPJH, SBBH, FXSH, HSSH and
        /// SQXX from the arguments, then SPBMBBH. SPBM is always sent empty.
        /// </summary>
        private static string createUploadXml(
            String taxCode,
            String machine,
            String controlNum,
            String compressCode,
            String hashCode,
            String companyData)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                //创建类型声明节点
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "GBK", ""));


                // Resulting shape: <?xml version="1.0"
                // encoding="GBK"?><FPXT><INPUT><NSRSBH>…</NSRSBH>…<SPBM /></INPUT></FPXT>, with
                // every field element under INPUT.
                XmlNode root = xmlDoc.CreateNode(XmlNodeType.Element, "FPXT", "");
                xmlDoc.AppendChild(root);

                XmlNode node2 = xmlDoc.CreateNode(XmlNodeType.Element, "INPUT", "");
                root.AppendChild(node2);

                XmlElement elen1 = xmlDoc.CreateElement("NSRSBH");
                elen1.InnerText = taxCode;
                node2.AppendChild(elen1);

                XmlElement elen2 = xmlDoc.CreateElement("KPJH");
                elen2.InnerText = machine;
                node2.AppendChild(elen2);

                XmlElement elen3 = xmlDoc.CreateElement("SBBH");
                elen3.InnerText = controlNum;
                node2.AppendChild(elen3);

                XmlElement elen4 = xmlDoc.CreateElement("FXSH");
                elen4.InnerText = compressCode;
                node2.AppendChild(elen4);

                XmlElement elen5 = xmlDoc.CreateElement("HSSH");
                elen5.InnerText = hashCode;
                node2.AppendChild(elen5);

                XmlElement elen7 = xmlDoc.CreateElement("SQXX");
                elen7.InnerText = companyData;
                node2.AppendChild(elen7);

                XmlElement elen10 = xmlDoc.CreateElement("SPBMBBH");
                elen10.InnerText = bmbbbh;
                node2.AppendChild(elen10);

                XmlElement elen8 = xmlDoc.CreateElement("SPBM");
                node2.AppendChild(elen8);
            }
            catch (Exception) { }
            // If an exception occurs partway, the catch is silent and whatever elements were
            // already appended are still returned.
            return xmlDoc.InnerXml.ToString();
        }

        private static void UpdateCompanyParameters()
        {
            // The reply is taken from shared static state; the finally block clears it, so each
            // reply is processed at most once even after an early return.
            XmlDocument xmlDoc = TempDownLoad.xmldocdata1;


            TaxCard taxCard1 = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_OFFLINE);
            if (xmlDoc == null)
            {
                Logger.LogAlways("更新企业参数失败：服务器端没有返回信息！");
                return;
            }
            try
            {
                // The indexer yields null when a tag is absent; anything other than CODE "0000"
                // stops processing and logs the MESS text.
                XmlNode node = xmlDoc.GetElementsByTagName("CODE")[0];
                XmlNode node1 = xmlDoc.GetElementsByTagName("MESS")[0];
                if (node == null || node.InnerText != "0000")
                {
                    Logger.LogAlways("更新企业参数失败：" + node1.InnerText);
                    return;
                }
                // If DATA is absent the indexer returns null, and reading ChildNodes throws, which
                // the outer catch logs.
                XmlNodeList nodelist1 = xmlDoc.GetElementsByTagName("DATA")[0].ChildNodes;
                if (nodelist1 == null || nodelist1.Count < 1)
                {
                    Logger.Log("更新企业参数失败：服务端返回节点不全！");
                }
                else
                {
                    // An empty SQXX makes SetTaxCardSQXX report success without writing anything.
                    String SQXX = string.Empty;
                    String SCCS = string.Empty;//生产厂商，1为航天信息(用于税控盘)。该字段仅用于供给单机产品的数据接口下载方式时使用。
                    // "test" marks a field the reply did not supply; the write decision below
                    // checks for it.
                    String NSRXZ = "test";//国税用于判断纳税人性质：0表示纳税人为小规模纳税人（法人)
                    String HYLX = "test";//业使用，判断当前金税盘是哪个领域的，0=航天信息，1=百旺
                    String TLQYBS = "test";//财权限使用，判断企业是否拥有全部权限的标识，0代表企业只能使用增值发票相关功能，1代表企业可以使用全部权限 

                    // Child names match case-insensitively and elements with empty text are
                    // skipped, so defaults survive; when a name repeats, the last non-empty value
                    // wins.
                    foreach (XmlNode item in nodelist1)
                    {
                        if (string.Equals(item.Name, "SQXX", System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(item.InnerText))
                        {
                            SQXX = item.InnerText;
                        }
                        else if (string.Equals(item.Name, "SCCS", System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(item.InnerText))
                        {
                            SCCS = item.InnerText;
                        }
                        else if (string.Equals(item.Name, "SPBMXX", System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(item.InnerText))
                        {
                            // Because the branch requires non-empty text, only whitespace-only
                            // content reaches the first log; either way SPBMXX only produces a log
                            // line.
                            if (item.InnerText.Trim() == "")
                            {

                                Logger.LogAlways("不需要同步商品编码表");
                            }
                            else
                            {
                                Logger.LogAlways("需要同步商品编码表");
                            }
                        }
                        else if (string.Equals(item.Name, "NSRXZ", System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(item.InnerText))
                        {
                            NSRXZ = item.InnerText;
                        }
                        else if (string.Equals(item.Name, "HYLX", System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(item.InnerText))
                        {
                            HYLX = item.InnerText;
                        }
                        else if (string.Equals(item.Name, "TLQYBZ", System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(item.InnerText))
                        {
                            TLQYBS = item.InnerText;
                        }
                    }
                    {
                        Boolean isSQInfoChanged = false;
                   
                        {
                            //从config.xml中读取企业类型
                            String p = PropertyUtil.GetValue("QYLXSAVE");
                            // p is the enterprise-type string saved under QYLXSAVE and is compared
                            // with p2 below by exact string equality.
                            Logger.Log("从config.xml中读取企业类型：" + p);
                            //将从金税盘中读到的企业信息
                            {
                                // Flags are appended in a fixed order, so a card with ZYFP and
                                // PTFP set yields "ZYFPPTFP"; p must use the same order and
                                // spelling to match.
                                String p2 = "";
                                if (taxCard1.QYLX.ISZYFP)
                                {
                                    p2 += "ZYFP";
                                }
                                if (taxCard1.QYLX.ISPTFP)
                                {
                                    p2 += "PTFP";
                                }
                                if (taxCard1.QYLX.ISJDC)
                                {
                                    p2 += "JDC";
                                }
                                if (taxCard1.QYLX.ISPTFPDZ)
                                {
                                    p2 += "PTFPDZ";
                                }
                                if (taxCard1.QYLX.ISPTFPJSP)
                                {
                                    p2 += "PTFPJSP";
                                }
                                if (taxCard1.QYLX.ISESC)
                                {
                                    p2 += "ESCFP";
                                }
                                Logger.Log("金税盘最新企业类型：" + p2);
                                //比较从金税盘中读到的信息和用户最后设置的信息是否一致
                                {
                                    // A second, disk-type card is created only to read
                                    // SoftVersion.
                                    TaxCard softVersionTaxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                                    Logger.Log(softVersionTaxCard.SoftVersion);
                                    // When SoftVersion equals "FWKP_V2.0_Svr_Client", the card is
                                    // not written at all.
                                    if (softVersionTaxCard == null || softVersionTaxCard.SoftVersion != "FWKP_V2.0_Svr_Client")
                                    {

                                        // The write happens when any of the three reply fields is
                                        // missing, or when all three equal the card's SQInfo
                                        // values and p equals p2; for example, a reply with NSRXZ
                                        // but no HYLX leads to a write.
                                        if (NSRXZ == "test" || HYLX == "test" || TLQYBS == "test" || (NSRXZ == taxCard1.SQInfo.NSRXZ && HYLX == taxCard1.SQInfo.HYLX && TLQYBS == taxCard1.SQInfo.TLQYBS && p.Equals(p2)))
                                        {

                                            isSQInfoChanged = SetTaxCardSQXX(SQXX);
                                        }
                                    }

                                    // This flag only adds a log line; it does not change what the
                                    // method does.
                                    if (isSQInfoChanged)
                                    {
                                        Logger.Log("进入未调通分支");
                                    }
                                }
                            }
                          
                        }


                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log("更新企业参数信息异常！" + ex.ToString());
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                TempDownLoad.xmldocdata1 = null;
            }
        }

        //证书联网

        public static int networkSetting()
        {
            // Identity values read from the disk card map in order to NSRSBH, KPJH, SBBH, FXSH and
            // HSSH in the request.
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            String nsrsbh = taxCard.TaxCode;
            String skph = taxCard.Machine.ToString();
            String diskCode = taxCard.GetInvControlNum();
            String extendedCode = taxCard.CompressCode;
            String fwm = taxCard.GetHashTaxCode();
            String sqxx = "";
            try
            {
                // GetSQXX throws when reading fails, which maps to 11; an empty read returns ""
                // and the upload still proceeds.
                sqxx = GetSQXX();
            }
            catch
            {
                return 11;
            }

            String msg = createUploadXml(nsrsbh, skph, diskCode, extendedCode, fwm, sqxx);
            String Re;
            // A nonzero result maps to 12, and Re supplies the failure reason for both the log and
            // initError.
            int ret = cHttpsSender.SendMsg("0001", msg, out Re);
            if (ret != 0)
            {
                Logger.LogAlways("企业信息上传失败，失败原因:" + Re);
                initError = "企业信息上传失败，失败原因:" + Re;
                return 12;
            }
            // Reached only after a successful send; its own failures are only logged, so the
            // method still returns 0.
            UpdateCompanyParameters();
            return 0;
        }

        private static String GetSQXX()
        {
            String financeInfo = "";
            byte[] whByte;
            try
            {
                // Reads raw company bytes from the offline card; null or empty data gives ""
                // instead of an error.
                TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_OFFLINE);
                {
                    whByte = taxCard.ReadCompanyInfo();
                }
                if (whByte == null || whByte.Length < 1)
                {
                    return "";
                }
                financeInfo = Convert.ToBase64String(whByte);
            }
            catch (Exception e)
            {
                Logger.LogAlways("获取企业信息失败！" + e.ToString());
                initError = "获取企业信息失败";
                // initError is set before rethrowing, so networkSetting's return of 11 comes with
                // a message.
                throw new Exception("获取企业信息失败");
            }
            return financeInfo;
        }

        //检测税盘
        public static Boolean checkDiskConn()
        {
            try
            {
                // Any exception during creation or the check counts as not connected.
                TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                return taxCard.CheckIsSelf();
            }
            catch (Exception)
            {
                return false;
            }
        }

        //检测底层是否已经建立了联网通道
        public static Boolean checkTaxCardMethod()
        {
            // Exceptions from creating or opening the card are not caught here and reach the
            // caller.
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            if (taxCard.IsTaxOpen)
            {
                return true;
            }

            else
            {
                //设置金税盘支持的发票类型 税控盘不会报错
                if (taxCard.TaxCardOpen(diskKey))
                {
                    return true;
                }
            }


            return false;

        }





        /// <summary>  
        /// 检查金税盘是否插入  
        ///   
        /// 返回 0:表示正常  
        /// 返回 1:表示未插入金税盘  
        /// 返回 2:表示密码错误  
        /// 返回 3:表示机器税号错误  
        /// 返回 4:表示配置文件纳税人识别号错误  
        /// </summary>  
        /// <returns></returns>  

        public static int checkDiskRegist(String nsrsbh, String diskcode, String orgcode)
        {
            try
            {
                // If setting the registry key fails, control goes straight to result 4.
                if (CommonTool.setRegKey(nsrsbh, orgcode))
                {
                    TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                    // Only a successful open records diskCode and sellName for later use.
                    if (taxCard.TaxCardOpen(diskKey))
                    {
                        diskCode = taxCard.GetInvControlNum();
                        sellName = taxCard.Corporation;
                        Logger.LogAlways("softvvv" + taxCard.SoftVersion);
                        return 0;
                    }
                    else if (taxCard.RetCode == 903)
                    {
                        Logger.LogAlways("错误码1 未插入税盘");
                        initError = "未检测到税盘";
                        return 1;
                    }
                    else if (taxCard.RetCode == -1112)
                    {
                        Logger.LogAlways("错误码2 密码错误");
                        initError = "证书密码错误";
                        return 2;
                    }
                    else if (taxCard.RetCode != 904)
                    {
                        Logger.LogAlways("错误码3 税号错误");
                        initError = "无法取得税号,请检查金税盘驱动是否正确运行";
                        return 3;
                    }
                }
                Logger.LogAlways("错误码4 纳税人识别号错误");
                initError = "纳税人识别号错误";
                return 4;
            }
            catch (Exception)
            {
                // Any exception yields 3 with a generic message, the same code as the
                // unrecognized-RetCode case.
                initError = "未知错误";
                return 3;
            }
        }
    }



    /// <summary>
    /// Pairs an invoice type code with a list of roll identifiers; the list is null until it is
    /// assigned.
    /// </summary>
    public class InvoiceRollIndex
    {
        public int invoiceType { get; set; }
        public List<string> invoiceRollId { get; set; }
    }
}
