using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using System;
using System.Xml;
using System.Linq;
using System.Text;
using System.IO;

namespace ClassLibrary1
{
    /// <summary>
    /// Builds one invoice per doService call; results are left in fpxx, returnjsonstr and bz
    /// instead of being returned.
    /// </summary>
    class cReceiptMaker
    {
        internal Fpxx fpxx = null;
        static int counter = 0;
        private TaxCard taxCard = null;
        internal string returnjsonstr;
        internal string bz;

        private string GetValue(string original, string value)
        {
            return value;
        }

        /// <summary>
        /// Only codes starting with "CA" are rewritten to the text after the last underscore.
        /// "CA_x_4" becomes the not-yet-reported message and returns 1, other CA codes return -1,
        /// and any other code returns 0 unchanged. execnum is always -1.
        /// </summary>
        private static int errcodedeal(ref string errcode, out int execnum)
        {
            execnum = -1;
            if (errcode.IndexOf("CA") == 0)
            {
                errcode = errcode.Substring(errcode.LastIndexOf("_") + 1);
                if (errcode == "4")
                {
                    errcode = "未报税";
                    return 1;
                }
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success with JSON in returnjsonstr, which is cached under the serial number
        /// fplsh when there is one. It returns 1 when a cached message exists, with that message in
        /// returnjsonstr, 4 on any exception with errMsg set, 11 or 12 on buyer ID or authorization
        /// failures, 14 when the device rejects the invoice, -21 for empty stock, -1 when stock
        /// lookup fails, -404 when the red-letter check fails, or the device RetCode.
        /// </summary>
        public int doService(String inputxml, ref string errMsg)
        {
            string qdbs = "";
           
            //开具发票
            try
            {
                Console.WriteLine("开始开具发票，关闭上传线程");

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(inputxml);
                // fplsh becomes a file name under bwtemp, so a value that resolves outside that
                // folder throws and ends as code 4.
                qdbs = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/fplsh"));
                //开票流水号不为空，取缓存内的报文，直接返回
                if (!string.IsNullOrEmpty(qdbs))
                {
                    String cachestr = this.ReadCachedMessage(qdbs);
                    // Only a non-empty cache file short-circuits, with the cached reply in
                    // returnjsonstr; an empty file is treated as absent and a new invoice is issued.
                    if (!"".Equals(cachestr))
                    {
                        this.returnjsonstr = cachestr;
                        return 1;
                    }
                }
                //发票类型
                string fplxdm = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/fplxdm"));
                if (string.IsNullOrEmpty(fplxdm))
                {
                    throw new Exception("fplxdm不能为空");
                }
                InvoiceType invoiceType = InvoiceUtil.ParseInvoiceType(fplxdm);
                //开票类
                string kplx = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/kplx"));
                if (string.IsNullOrEmpty(kplx))
                {
                    throw new Exception("开票类型错误");
                }
                string tspz = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/tspz"));
                if (string.IsNullOrEmpty(tspz) && invoiceType != InvoiceType.InvoiceTypeOfTollForCar)
                {
                    throw new Exception("tspz不能为空");
                }
                // Toll invoices carry no tspz, so it is set to "0" before parsing; a non-numeric
                // tspz makes int.Parse throw (code 4).
                if (invoiceType == InvoiceType.InvoiceTypeOfTollForCar)
                {
                    tspz = "0";//机动车通行费电子发票，没有这个tspz标签，需要赋值为0
                }
                // lx picks the authorization check below: 0 ordinary, 2 naphtha/fuel oil on
                // special invoices, 8 agricultural sales, 9 purchase.
                int lx = int.Parse(tspz);
                

                // In test mode no device is opened and taxCard stays null, so taxCard is only used
                // on paths reached outside test mode.
                if (!InitData.isTestMode)
                {
                    this.taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                }
                string fpdm_kucun = "";
                string fphm_kucun = "";
                if (!InitData.isTestMode)//开票模式获取库存
                {
                    InvCodeNum currentInvCode = this.taxCard.GetCurrentInvCode(invoiceType);
                    fpdm_kucun = currentInvCode.InvTypeCode;
                    fphm_kucun = currentInvCode.InvNum;
                }
                else
                {
                    fpdm_kucun = "3101111111";
                    fphm_kucun = "11111111";
                }

                // A null number means the device could not report stock; its RetCode becomes the
                // result and is mapped to errMsg.
                if (fphm_kucun == null)
                {
                    string errorCode = this.taxCard.RetCode.ToString();
                    errMsg = MessageManager.GetMessageInfo(errorCode);
                    return this.taxCard.RetCode;
                }
                //获取发票卷编号
                string invoiceRollId = "";
                // A failed roll lookup does not stop issuing; the exception message is passed on
                // as invoiceRollId.
                try
                {
                    InvoiceRollManager.getInstance().getCurrentInvoiceRoll
                        ((int)invoiceType, fpdm_kucun, fphm_kucun, out invoiceRollId);
                }
                catch (Exception e)
                {                  
                    invoiceRollId = e.Message;
                }
               
                
                string zhsl = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/zhsl"));
                string ismuti = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/isMutiRate"));
                string sh = "";
                if (!InitData.isTestMode)
                {
                    sh = this.taxCard.TaxCode;
                }
                else
                {
                    sh = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/xhdwsbh"));

                }
                // The request's seller tax ID must equal the device's. In test mode sh comes from
                // the same node, so the check always passes.
                if (this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/xhdwsbh")) != sh)
                {
                    throw new Exception("销方税号错误");
                }
                string corname = "";
                if (!InitData.isTestMode)
                {
                    corname = this.taxCard.Corporation;
                }
                else
                {
                    corname = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/xhdwmc"));
                }
                // The same rule as the tax ID applies to the seller name.
                if (this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/xhdwmc")) != corname)
                {
                    throw new Exception("销方名称错误");
                }
                Console.WriteLine("发票信息初始化");
                // The first 32 bytes of TypeByte are the AES key and the next 16 the IV, so
                // TypeByte needs at least 48 bytes or Array.Copy throws.
                byte[] typeByte = Invoice.TypeByte;
                byte[] key = new byte[32];
                Array.Copy(typeByte, 0, key, 0, 32);

                byte[] iv = new byte[16];
                Array.Copy(typeByte, 32, iv, 0, 16);
                byte[] encryptedTag = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("KP" + DateTime.Now.ToString("F")), key, iv);
                // This field is static, so the reset applies to every Invoice in the process, not
                // only this one.
                Invoice.IsGfSqdFp_Static = false;
                string hsbs = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/hsslbs"));
                // Only "1" marks prices as tax-inclusive; any other value is tax-exclusive.
                bool hsslbs = hsbs.Equals("1");
                Console.WriteLine("含税标志：" + hsslbs);

                Invoice invoice = null;
                if (invoiceType == InvoiceType.InvoiceTypeOfTollForCar)
                {
                    string dymb = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/dymb"));
                    if (string.IsNullOrEmpty(dymb))
                    {
                        throw new Exception("打印模板不能为空");
                    }
                    else
                    {
                        // Print template "01" maps to the 76 mm layout and "02" to 57 mm; any
                        // other code is refused.
                        if ("01".Equals(dymb))
                        {
                            dymb = "NEW76mmX177mm";
                        }
                        else if ("02".Equals(dymb))
                        {
                             dymb = "NEW57mmX177mm";
                        } else
                        {
                            throw new Exception("暂时不支持此打印模板");
                        }
                    }
                    Console.WriteLine("dymb:" + dymb);
                    // kplx "1" makes the Invoice a red-letter (reversal) invoice.
                    invoice = new Invoice("1".Equals(kplx), false, hsslbs, invoiceType, encryptedTag, dymb);

                }
                else
                {
                     invoice = new Invoice("1".Equals(kplx), false, hsslbs, invoiceType, encryptedTag, null);

                }
                Console.WriteLine("开票初始化");
                // Each kind checks the buyer ID first, then device authorization for lx, then the
                // rate rule, and only then builds fpxx.
                if (invoiceType == InvoiceType.special)
                {
                    if (!InvoiceUtil.IsValidTaxCode(this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/ghdwsbh"))))
                    {
                        errMsg = "购货单位识别号校验失败";
                        return 11;
                    }
                    if (!InitData.isTestMode)
                    {
                        // Authorization is checked only for lx 0 and 2 here; other lx values pass
                        // unchecked.
                        if (lx == 0 && !this.taxCard.QYLX.ISZYFP)
                        {
                            errMsg = "无增值税专用发票授权";
                            return 11;
                        }
                        else if (lx == 2 && !this.taxCard.QYLX.ISSNY)
                        {
                            errMsg = "无石脑油、燃料油增值税专用发票授权";
                            return 12;
                        }
                    }
                    // Either a combined rate zhsl is given, or isMutiRate must be "1" to mark a
                    // multi-rate invoice.
                    if (string.IsNullOrEmpty(zhsl) && (string.IsNullOrEmpty(ismuti) || "0".Equals(ismuti)))
                    {
                        throw new Exception("zhsl不能为空，zhsl为空时isMutiRate必须为1，此时发票为多税率发票");
                    }
                    this.fpxx = InvoiceRequestReader.ReadInvoice(xmlDocument, fpdm_kucun, fphm_kucun, sh, corname, lx, hsbs, FPLX.ZYFP);
                }
                else if (invoiceType == InvoiceType.common)
                {
                    if (!InvoiceUtil.IsValidTaxCode(this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/ghdwsbh"))))
                    {
                        errMsg = "购货单位识别号校验失败";
                        return 11;
                    }
                    if (!InitData.isTestMode)
                    {
                        if (lx == 0 && !this.taxCard.QYLX.ISPTFP)
                        {
                            errMsg = "无增值税普通发票授权";
                            return 12;
                        }
                        else if (lx == 8 && !this.taxCard.QYLX.ISNCPXS)
                        {
                            errMsg = "无农产品销售发票授权";
                            return 12;
                        }
                        else if (lx == 9 && !this.taxCard.QYLX.ISNCPSG)
                        {
                            errMsg = "无收购发票授权";
                            return 12;
                        }
                    }
                    if (string.IsNullOrEmpty(zhsl) && (string.IsNullOrEmpty(ismuti) || "0".Equals(ismuti)))
                    {
                        throw new Exception("zhsl不能为空，zhsl为空时isMutiRate必须为1，此时发票为多税率发票");
                    }
                    this.fpxx = InvoiceRequestReader.ReadInvoice(xmlDocument, fpdm_kucun, fphm_kucun, sh, corname, lx, hsbs, FPLX.PTFP);
                }
                else if (invoiceType == InvoiceType.Electronic)
                {
                    if (!InvoiceUtil.IsValidTaxCode(this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/ghdwsbh"))))
                    {
                        errMsg = "购货单位识别号校验失败";
                        return 11;
                    }
                    if (!InitData.isTestMode)
                    {
                        if (lx == 0 && !this.taxCard.QYLX.ISPTFPDZ)
                        {
                            errMsg = "无增值税电子普通发票授权";
                            return 12;
                        }
                        else if (lx == 8 && !this.taxCard.QYLX.ISNCPXS)
                        {
                            errMsg = "无农产品销售发票授权";
                            return 12;
                        }
                        else if (lx == 9 && !this.taxCard.QYLX.ISNCPSG)
                        {
                            errMsg = "无收购发票授权";
                            return 12;
                        }
                    }
                    if (string.IsNullOrEmpty(zhsl) && (string.IsNullOrEmpty(ismuti) || "0".Equals(ismuti)))
                    {
                        throw new Exception("zhsl不能为空，zhsl为空时isMutiRate必须为1，此时发票为多税率发票");
                    }
                    this.fpxx = InvoiceRequestReader.ReadInvoice(xmlDocument, fpdm_kucun, fphm_kucun, sh, corname, lx, hsbs, FPLX.ELE_PTFP);
                }
                else {
                    throw new Exception("暂不支持此发票类型");
                } 
                // Test mode skips red-letter validation and the device write, and returns
                // placeholder values.
                if (!InitData.isTestMode)
                {
                    if ("1".Equals(kplx))
                    {
                        string yfpdm = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/yfpdm"));
                        string yfphm = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/yfphm"));
                        if (string.IsNullOrEmpty(yfpdm) || string.IsNullOrEmpty(yfphm))
                        {
                            throw new Exception("红字发票原发票代码和号码不能为空");
                        }
                        // The check request carries the original code, the number and the invoice
                        // type code; a returncode other than "0" stops issuing with -404.
                        string checkXml = String.Concat(new string[]
						{
							"<?xml version=\"1.0\" encoding=\"gbk\"?><business comment=\"红字普通发票校验\" id=\"Hzfpjy\"><body yylxdm=\"1\"><input><yfpdm>",
							yfpdm,
							"</yfpdm><yfphm>",
							yfphm,
							"</yfphm><fpzl>",
							fplxdm,
							"</fpzl></input></body></business>"
						});
                        Console.WriteLine("红字发票校验输入：" + checkXml);
                        string checkResult = new RedInvoiceCheckService().doService(checkXml); //红字单据校验
                        Console.WriteLine("红字发票校验返回：" + checkResult);
                        XmlDocument checkDocument = new XmlDocument();
                        checkDocument.LoadXml(checkResult);
                        string returnCode = InvoiceUtil.GetNodeText(checkDocument.SelectSingleNode("/business/body/output/returncode"));
                        InvoiceUtil.GetNodeText(checkDocument.SelectSingleNode("/business/body/output/returnmsg"));
                        if (!"0".Equals(returnCode))
                        {
                            return -404;
                        }
                        string hzje = InvoiceUtil.GetNodeText(checkDocument.SelectSingleNode("/business/body/output/hzje"));// 红字可开金额
                        // hzje is the remaining reversible amount, and "-0" skips the limit.
                        // Absolute values are compared, so je -150.00 against hzje -100.00 is
                        // refused. A non-numeric amount makes double.Parse throw (code 4).
                        if (!"-0".Equals(hzje) && Math.Abs(double.Parse(this.fpxx.je)) > Math.Abs(double.Parse(hzje)))
                        {
                            throw new Exception("红字发票业务金额校验异常：可开具红字金额" + hzje + ", 本次开具红字金额 " + this.fpxx.je + "，大于可开具的红字金额，无法开票");
                        }
                    }
                   
                    // Only these kinds get the machine control number in jqbh.
                    switch (invoiceType)
                    {
                        case InvoiceType.InvoiceTypeOfBillServer:
                        case InvoiceType.InvoiceTypeOfBankDraft:
                        case InvoiceType.Electronic:
                        case InvoiceType.InvoiceTypeOfTollForCar:
                            this.fpxx.jqbh = this.taxCard.GetInvControlNum();
                            break;
                    }
                    // Special-ticket type "14" additionally sets yddk, yshwxx and version "V2".
                    if ("14".Equals(tspz))
                    {
                        this.fpxx.yddk = "0";
                        this.fpxx.yshwxx = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(ProductName.innerVersion));
                        this.fpxx.jmbbh = "V2";
                    }
                    string hzfw = this.GetNodeText(xmlDocument.SelectSingleNode("/business/body/input/hzfw"));
                    if (!string.IsNullOrEmpty(hzfw) && "1".Equals(hzfw))
                    {
                        this.fpxx.hzfw = true;
                    }
                    this.fpxx.kpjh = this.taxCard.Machine;
                    Console.WriteLine("票机号：" + this.fpxx.kpjh);
                    InvCodeNum invCodeNum = default(InvCodeNum);
                  
                    // This second stock read uses the machine number: code "0000000000" with
                    // number "00000000" means no stock (-21), and any exception gives -1. The
                    // invoice itself still takes the code and number from the first read.
                    try
                    {
                       
                        this.taxCard.GetCurrentInvCode(invoiceType, this.fpxx.kpjh, out invCodeNum);
                        Console.WriteLine("fpdm :" + invCodeNum.InvTypeCode + " fphm :" + invCodeNum.InvNum);
                        if (invCodeNum.InvTypeCode == "0000000000" && invCodeNum.InvNum == "00000000")
                        {
                            errMsg = "发票库存不足,请领购发票";
                            return -21;
                        }
                    }
                    catch (Exception)
                    {
                        errMsg = "获取发票错误,请检查税盘状态是否处于可以开票状态";
                        return -1;
                    }
                    // The issue date comes from the device clock, not the host clock.
                    this.fpxx.kprq = ToolUtil.FormatDateTime(this.taxCard.GetCardClock());
                    this.fpxx.bmbbbh = InitData.bmbbbh;

                    Console.WriteLine("最新编码版本号:" + this.fpxx.bmbbbh);
                      
                    string xfdzdh = this.fpxx.xfdzdh;
                    string xfyhzh = this.fpxx.xfyhzh;
                    this.fpxx.xfsh = sh;
                    // kpr must be 1 to 5 characters.
                    if (string.IsNullOrEmpty(this.fpxx.kpr) || this.fpxx.kpr.Length > 5)
                    {
                        throw new Exception("开票人不能为空，且长度不能大于5");
                    }                    
                    invoice.Fpdm = fpdm_kucun;
                    invoice.Fphm = fphm_kucun;
                    invoice.Kpr = this.fpxx.kpr;
                    invoice.Bmbbbh = this.fpxx.bmbbbh;
                    invoice.Xfsh = sh;
                    invoice.Xfmc = corname;
                    invoice.Skr = this.fpxx.skr;
                    invoice.Fhr = this.fpxx.fhr;
                    invoice.SetZyfpLx(this.fpxx.zyfpLx);
                    invoice.Xfdzdh = xfdzdh;
                    invoice.Xfyhzh = xfyhzh;
                    invoice.Gfsh = this.fpxx.gfsh;
                    invoice.Gfmc = this.fpxx.gfmc;
                    invoice.Gfdzdh = this.fpxx.gfdzdh;
                    invoice.Gfyhzh = this.fpxx.gfyhzh;
                    // A null Qdxx leaves the flag false and a list sets it true.
                    invoice.SetQdbz(this.fpxx.Qdxx != null);
                    this.fpxx.gfmc = this.EncryptBuyerName(fpdm_kucun, fphm_kucun, this.fpxx.gfmc);
                    if (this.fpxx.Qdxx != null && this.fpxx.Qdxx.Count > 0)
                    {
                        invoice.SetQdbz(true);
                    }
                    this.bz = this.fpxx.bz;
                 
                    bool flag = invoice.MakeCardInvoice(this.fpxx, false);
                    // Success needs both a true result and device code "0000"; anything else
                    // returns 14 with the Invoice's error message.
                    if (flag && "0000".Equals(invoice.GetCode()))
                    {
                      
                        Console.WriteLine("开具成功");
                        
                        MakerReturnJson returnjson = new MakerReturnJson();
                        returnjson.KPRQ = this.fpxx.kprq;
                        // KPRQ is replaced by its compressed form before serializing.
                        returnjson.KPRQ = Toolclass.dateCompress(returnjson.KPRQ);
                        returnjson.FPMW = this.fpxx.mw;
                        returnjson.sign = this.fpxx.sign;
                        returnjson.JYM = this.fpxx.jym;
                        returnjson.invoice_code = this.fpxx.fpdm;
                        returnjson.invoice_no = this.fpxx.fphm;
                        returnjson.invoiceRollId = invoiceRollId;
                        this.returnjsonstr = JsonTool.deser(returnjson);
                        if (!string.IsNullOrEmpty(qdbs))
                        {
                            this.SaveCachedMessage(this.returnjsonstr, qdbs);
                        }
                        return 0;
                    }
                    else
                    {
                        errMsg = invoice.errormsg;
                        string errcode = invoice.errorcode;
                        Console.WriteLine("开具失败");
                        return 14;
                    }
                    
                }
                else
                {                 
                    Console.WriteLine("开具成功");

                    MakerReturnJson returnjson = new MakerReturnJson();
                    // The test output uses 108 zeros as cipher text and a fixed 20-digit check
                    // code. Code and number come from fpxx built on the placeholder stock; sign
                    // and invoiceRollId are left unset.
                    returnjson.KPRQ = DateTime.Now.ToString();
                    String mw="";
                    for (int i = 0; i < 108; i++)
                    {
                        mw = mw + "0";
                    }
                    returnjson.KPRQ = Toolclass.dateCompress(returnjson.KPRQ);
                    returnjson.FPMW = mw;
                    returnjson.JYM = "01234567890123456789";
                    returnjson.invoice_code = this.fpxx.fpdm;
                    returnjson.invoice_no = this.fpxx.fphm;
                    this.returnjsonstr = JsonTool.deser(returnjson);
                    return 0;
                }
                             
               
                
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                Console.WriteLine("开具失败");
                return 4;
            }
            finally
            {
                // Outside test mode the device is restarted after every call, including early
                // returns and exceptions.
                if (!InitData.isTestMode && this.taxCard != null)
                {
                    this.taxCard.ReStartTaxCard();
                }
            }
            
        }
        /// <summary>
        /// Writes bwtemp/&lt;serial&gt;.txt relative to the working directory; any error is
        /// ignored.
        /// </summary>
        private void SaveCachedMessage(string content, string serialNumber)
        {
            try
            {
                string path = "bwtemp";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                File.WriteAllText(GetCacheFilePath(path, serialNumber), content);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns "" when no file exists and creates bwtemp if needed; read errors are logged and
        /// rethrown with a generic message.
        /// </summary>
        private string ReadCachedMessage(string serialNumber)
        {
            string result = "";
            try
            {
                string path = "bwtemp";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string filePath = GetCacheFilePath(path, serialNumber);
                if (!File.Exists(filePath))
                {
                    return result;
                }
                result = File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("读取缓存报文异常：" + e.ToString());
                throw new Exception("缓存报文读取错误");
            }
            return result;
        }
        /// <summary>
        /// Resolves folder plus serial and requires the result to stay under the folder,
        /// case-insensitively. For example, serial "../x" resolves outside and throws.
        /// </summary>
        private static string GetCacheFilePath(string folder, string serialNumber)
        {
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(folder, serialNumber + ".txt"));
            if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("fplsh格式错误");
            }
            return filePath;
        }
        private string GetNodeText(XmlNode node)
        {
            return InvoiceUtil.GetNodeText(node);
        }
        /// <summary>
        /// Key and IV are the first 32 and next 16 bytes of the UTF-16 hash string, which needs at
        /// least 24 characters. The output embeds an encrypted current time, so the same name gives
        /// a different result from second to second.
        /// </summary>
        private string EncryptBuyerName(string invoiceCode, string invoiceNumber, string buyerName)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(MD5_Crypt.GetHashStr("Alritec.Fwkp.Invoice" + invoiceCode + invoiceNumber));
            byte[] key = new byte[32];
            Array.Copy(bytes, 0, key, 0, 32);
            byte[] iv = new byte[16];
            Array.Copy(bytes, 32, iv, 0, 16);
            byte[] timeCipher = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(DateTime.Now.ToString("F")), key, iv);
            return Convert.ToBase64String(AES_Crypt.Encrypt(Encoding.Unicode.GetBytes(Convert.ToBase64String(timeCipher) + ";" + buyerName), key, iv));
        }

}
}
