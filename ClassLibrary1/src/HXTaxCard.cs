/*
 * Validates invoice request JSON, issues invoices through cReceiptMaker, uploads invoice data to a
 * remote service with polling, and cancels invoices, using a disk-type TaxCard unless
 * InitData.isTestMode is set. Each public Ix method records its outcome in the instance field
 * returnstr through createErrorJson and returns a numeric code. Success paths may merge extra
 * fields into that envelope with Toolclass.jsonCombine, and getReturnStr must then be called to
 * read and clear it. checkreturndetail compares a built Fpxx with the record stored on the disk
 * and is shared by the upload and cancel paths. Uploads can be stopped from another call through
 * the static uploadflag, which IxQuit sets and whetherUploadContinue consumes at checkpoints. The
 * send and the polling downloads of an upload share static state in cHttpsSender.sid and
 * TempDownLoad.xmldocdata5.
 */
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.CommonLibrary;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using System.Threading;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Registry;

namespace ClassLibrary1
{
    /// <summary>
    /// One instance keeps only one pending result in returnstr, so each Ix call is meant to be
    /// followed by getReturnStr before the next Ix call on the same instance overwrites it.
    /// </summary>
    public class HXTaxCard : IHXTaxCard
    {
        /// <summary>
        /// 上传标志
        /// 如果为true则不执行上传
        /// 初始化默认为0
        /// </summary>
        public static Boolean uploadflag = false;
        /// <summary>
        /// 检查税盘和所传值是否一致
        /// 主要检查 发票号码 发票代码 密文 校验码
        /// 作废要查 已经作废 销方号码 销方名称 
        /// 上传要查 作废标识符 销方密文 销方名称
        /// </summary>
        public enum CheckType
        {
            /// <summary>
            /// basic covers only the date, disk lookup, cipher-text and check-code steps that every
            /// type runs; IxInvalidInvoice passes spoil and IxUploadInvoice passes upload.
            /// </summary>
            basic = 0,//-基础检查，检查除作废和上传以外的其他值
            spoil = 1,//-检查作废
            upload = 2//-检查上传
        };

        /// <summary>
        /// Encodes the text as UTF-8, converts those bytes to GB2312 with Encoding.Convert, then
        /// decodes them as GB2312 into a .NET string again; characters GB2312 cannot represent are
        /// replaced by the converter's fallback. createErrorJson runs every message through it.
        /// </summary>
        private static String utf8togb2312(String text){
            Encoding utf8 = Encoding.GetEncoding("utf-8");
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            byte[] utf = utf8.GetBytes(text);
            utf = Encoding.Convert(utf8, gb2312, utf);
            text = gb2312.GetString(utf);
            return text;
        }
        /// <summary>
        /// Hands out the pending result once: it logs returnstr, clears the field and returns the
        /// earlier value, so a second call without a new Ix call returns null. With n equal to 1 or
        /// 2 the stored envelope is first parsed, its status forced to 0 and its message suffixed,
        /// then serialized back; any other n leaves it unchanged. In this class JsonTool.ser turns
        /// a string into an object and JsonTool.deser turns an object into a string.
        /// </summary>
        public  override String getReturnStr(int n=0)
        { 
            if (n == 1) {
                ReturnFatherJson redo = new ReturnFatherJson();
                redo = JsonTool.ser<ReturnFatherJson>(returnstr);
                redo.status = 0;
                redo.message = redo.message + "|未插入税盘";
                returnstr = JsonTool.deser<ReturnFatherJson>(redo);
            }
            if (n == 2) {
                ReturnFatherJson redo = new ReturnFatherJson();
                redo = JsonTool.ser<ReturnFatherJson>(returnstr);
                redo.status = 0;
                redo.message = redo.message + "|未插入税盘";
                returnstr = JsonTool.deser<ReturnFatherJson>(redo);
            }
            Logger.Log("【返回结果】" + returnstr);
            string t = returnstr;
            returnstr = null;
            return t;
        }
        /// <summary>
        /// 协议返回值
        /// </summary>
        private string returnstr = null;
        /// <summary>
        /// Writes the message with Logger.LogAlways and returns it unchanged so it can be used
        /// directly in a return statement.
        /// </summary>
        private static String errorlog(String errorstr) {
            Logger.LogAlways(errorstr);
            return errorstr;
        }
        /// <summary>
        /// Replaces returnstr with a new ReturnFatherJson envelope holding status, message and the
        /// current local time in yyyyMMddHHmmss form. Callers here use 1 for success with an empty
        /// message, 2 for errors, 0 for soft failures such as invoice-roll problems, and 3 when an
        /// upload is aborted. Because it overwrites returnstr, success paths call it first and
        /// merge their result fields in afterwards.
        /// </summary>
        private void createErrorJson(String errMsg, int status) {
            //修正协议，局段未处理完成不算作错误
            if (status == 2 && errMsg.IndexOf("局端未处理完成") >= 0) {
                status = 0;
            }
            //修正协议，网络服务调用错误不算作错误
            if (status == 2 && errMsg.IndexOf("网络服务调用") >= 0)
            {
                status = 0;
            }
            ReturnFatherJson upload1json = new ReturnFatherJson();
            upload1json.status = status;
            upload1json.message = utf8togb2312(errMsg);
            upload1json.processTime = DateTime.Now.ToString("yyyyMMddHHmmss"); 
            returnstr = JsonTool.deser<ReturnFatherJson>(upload1json);
        }
        //这是一个协议检查方法,传入的参数为发票信息
        //函数返回值为String,如果为空则无错误，如果不为空表示错误原因
        public String checkreturndetail(Fpxx fp,TaxCard taxCard,CheckType type)
        {
            DateTime time;
            InvDetail item;
            String returnString;
            //日期检查
            try {
                // kprq must parse with DateTime.Parse under the current culture; it is parsed
                // again as the query date, so a value failing here never reaches the disk lookup.
                time = DateTime.Parse(fp.kprq);
            } catch(Exception next){
                return "开票日期格式错误";
            }
            //发票检查
            returnString = taxCard.QueryInvInfo(fp.fpdm, Convert.ToInt32(fp.fphm), null, null, DateTime.Parse(fp.kprq), out item, taxCard.Machine);
            // ToolUtil.GetReturnErrCode extracts a numeric code from the returned string; anything
            // other than 0 means the lookup failed, and item is not inspected.
            if (ToolUtil.GetReturnErrCode(returnString) != 0)
            {
                return "发票核对接口调用错误";
            }
            // Cipher text and check code are compared as exact strings for every check type,
            // before any type-specific checks run.
            if (fp.mw != item.MW)
            {
                return "密文错误";
            }
            if (fp.jym != item.JYM)
            {
                return "校验码错误";
            }
            //作废特性检查
            if (type == CheckType.spoil)
            {
                //作废发票的已作废检查
                if (item.CancelFlag)
                {
                    // This exact text marks a disk record that is already cancelled;
                    // IxInvalidInvoice matches on it and treats the request as already done,
                    // returning success.
                    return "已经作废";
                }
                //作废发票的销方名称检查
                if (fp.xfmc != taxCard.Corporation)
                {
                    return "销方名称错误";
                }
                //作废发票的销方税号检查
                if (fp.xfsh != taxCard.TaxCode)
                {
                    return "销方税号错误";
                }
            }
            //上传特性检查
            if (type == CheckType.upload)
            {
                //上传发票的是否作废检查
                if (fp.zfbz != item.CancelFlag)
                {
                    // The request's cancel flag, which IxUploadInvoice derives from the pack data,
                    // must agree with the disk in both directions: a cancel upload for an
                    // uncancelled disk invoice fails, and so does the reverse.
                    return "作废标志错误";
                }
                //上传发票的销方名称检查
                if (fp.xfmc != taxCard.Corporation)
                {
                    return "销方名称错误";
                }
                //上传发票的销方税号检查
                if (fp.xfsh != taxCard.TaxCode)
                {
                    return "销方税号错误";
                }
                //上传发票的金额检查
                if (Toolclass.numtrans(fp.je, 2) != Toolclass.numtrans(item.Amount.ToString(), 2))
                {
                    // Both the request amount text and the disk's decimal ToString pass through
                    // Toolclass.numtrans with 2, so the comparison is made on the two helper
                    // outputs rather than on the raw strings; tax is compared the same way below.
                    return "金额与税盘内金额不符合";
                }
                //上传发票的税额检查
                if (Toolclass.numtrans(fp.se, 2) != Toolclass.numtrans(item.Tax.ToString(), 2))
                {
                    return "税额与税盘内税额不符合";
                }
            }
            // An empty string means every check for the chosen type passed; the callers test for
            // it with Equals.
            return "";
        }
        /// <summary>
        /// Validates request JSON without touching the disk and returns an empty string on success
        /// or one failing message. FatherJson.dataCheck runs first and ends the method on failure;
        /// then the method path picks extra checks by substring: hedge runs redCheck, fill runs
        /// blueCheck, and cancel re-parses the text as SpoilJson for spoilCheck. A path matching
        /// none of them passes after the general check, and one matching several keeps the last
        /// check's result.
        /// </summary>
        public override string IxCheckGeneralData(String jsonInvoiceStr,String method)
        {
            Logger.Log("调用发票信息检查接口输入的值为-------" + jsonInvoiceStr);
            string s = "";
            FatherJson json = new FatherJson();
            try {
                json = JsonTool.ser<FatherJson>(jsonInvoiceStr);
                if (!s.Equals(""))
                {
                    Logger.LogAlways(s);
                    return s;
                }
            }
            catch (Exception e1) {
                Logger.LogAlways("错误的json字符串");
                s = "错误的json字符串";
                return s;
            }
            s = json.dataCheck();
            if (!s.Equals(""))
            {
                Logger.LogAlways(s);
                return s;
            }
            if (method.IndexOf("invoice/hedge") >= 0)
            {
                Logger.LogAlways("通用检查通过进入红冲检查");
                s =json.redCheck();
            }
            if (method.IndexOf("invoice/fill") >= 0)
            {
                Logger.LogAlways("通用检查通过进入开具检查");
                s = json.blueCheck();
            }
            if (method.IndexOf("invoice/cancel") >= 0)
            {
                Logger.LogAlways("通用检查通过进入作废检查");
                // Cancellation data has the SpoilJson shape, so the same text is parsed again
                // here, outside the earlier try block.
                SpoilJson spoil_json = JsonTool .ser<SpoilJson>(jsonInvoiceStr);
                s = spoil_json.spoilCheck();
            }
            if (!s.Equals(""))
            {
                Logger.LogAlways(s);
                return s;
            }
            else
            {
                Logger.LogAlways("调用发票信息检查接口未发现错误");
                return "";
            }
        }

        /// <summary>
        /// Compares the request's seller data with the live disk and checks invoice type and amount
        /// against the card's authorizations, returning an empty string when all pass or one
        /// message otherwise. The disk must open through InitData.checkTaxCardMethod before any
        /// JSON is read.
        /// </summary>
        public override string IxCheckDiskData(String jsonInvoiceStr)
        {
            Logger.LogAlways("调用税盘信息检查接口输入的值为-------" + jsonInvoiceStr);
            String s1 = "";
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            if (!InitData.checkTaxCardMethod()) {
                Logger.LogAlways("税盘打开错误");
                s1 = "EigenValue税盘打开错误";
                return s1;
            }
            DiskJson json = new DiskJson();
            try
            {
                json = JsonTool.ser<DiskJson>(jsonInvoiceStr);
                if (!s1.Equals(""))
                {
                    Logger.LogAlways(s1);
                    return s1;
                }
            }
            catch (Exception e1)
            {
                Logger.LogAlways("错误的json字符串");
                s1 = "EigenValue错误的json字符串";
                return s1;
            }

            // These checks do not return one by one: each failing check overwrites s1, so when
            // several fail only the last message in this sequence is reported. For example a wrong
            // tax number together with a non-numeric sumPrice yields only the amount message.
            if (json.diskCode != taxCard.GetInvControlNum())
            {
                s1 = "税盘号错误";
            }
            if (json.sellTaxNo != taxCard.TaxCode)
            {
                s1 = "纳税人识别号错误";
            }
            if (json.sellName != taxCard.Corporation)
            {
                s1 = "公司名称错误";
            }
            // invoiceType is accepted only as 0, 1 or 2; the checks below map 0 to the common, 1
            // to the special and 2 to the electronic authorization.
            if (json.invoiceType < 0 || json.invoiceType > 2)
            {
                s1 = "EigenValue发票类型错误";
            }
            double sumPrice;
            if (!double.TryParse(json.sumPrice, out sumPrice))
            {
                s1 = "EigenValue金额只能是数字";
            }
            // Returning here ensures that sumPrice holds a parsed number and invoiceType is in
            // range before the authorization lookups.
            if (!s1.Equals(""))
            {
                Logger.LogAlways(s1);
                return s1;
            }
            // For the requested type, a missing authorization flag on taxCard.QYLX is reported;
            // otherwise that type's InvAmountLimit from taxCard.SQInfo is compared with sumPrice.
            // Example: type 0 with limit 10000 and sumPrice "12000" gives the over-limit message
            // naming 10000, while "10000" passes because only a strictly greater amount fails.
            if (json.invoiceType == 2 && !taxCard.QYLX.ISPTFPDZ)
            {
                s1 = "EigenValue无增值税普通电子发票授权";
            }
            else if (json.invoiceType == 2)
            {
                PZSQType pzsq = taxCard.SQInfo[InvoiceType.Electronic];
                if (pzsq.InvAmountLimit < sumPrice)
                {
                    s1 = "EigenValue超出发票最大限额，最大限额为" + pzsq.InvAmountLimit;
                }
            }
            if (json.invoiceType == 0 && !taxCard.QYLX.ISPTFP)
            {
                s1 = "EigenValue无增值税普通发票授权";
            }
            else if (json.invoiceType == 0)
            {
                PZSQType pzsq = taxCard.SQInfo[InvoiceType.common];
                if (pzsq.InvAmountLimit < sumPrice)
                {
                    s1 = "EigenValue超出发票最大限额，最大限额为" + pzsq.InvAmountLimit;
                }
            }
            if (json.invoiceType == 1 && !taxCard.QYLX.ISZYFP)
            {
                s1 = "EigenValue无增值税专用发票授权";
            }
            else if (json.invoiceType == 1)
            {
                PZSQType pzsq = taxCard.SQInfo[InvoiceType.special];
                if (pzsq.InvAmountLimit < sumPrice)
                {
                    s1 = "EigenValue超出发票最大限额，最大限额为" + pzsq.InvAmountLimit;
                }
            }
            if (!s1.Equals(""))
            {
                Logger.LogAlways(s1);
                return s1;
            }
            else
            {
                Logger.LogAlways("调用税盘信息检查接口未发现错误");
                return "";
            }
        }




        
        /// <summary>
        /// Issues an invoice from request JSON and returns 0 on success or an error code, leaving
        /// the envelope for getReturnStr. Codes: 1 disk not opened, 3 unreadable JSON or failed XML
        /// conversion, -21 invoice-roll selection failed with status 0, 2 registration check
        /// failed, any nonzero doService result passed through, and 4 for an exception while
        /// issuing. RedFlag only changes the log text here and is passed on as text to the XML
        /// conversion.
        /// </summary>
        public override int IxMakeInvoice(String jsonInvoiceStr, int RedFlag)
        {
            if (RedFlag == 1)
            {
                Logger.Log("调用红冲接口输入的值为-------" + jsonInvoiceStr);
            }
            else
            {
                Logger.Log("调用开票接口输入的值为-------" + jsonInvoiceStr);
            }
            String errorInfo = "";
            TaxCard taxCard;
            //检查是否为测试模式
            if (!InitData.isTestMode)
            {
                // Outside test mode the disk card instance is created and must open; in test mode
                // no card is created and the method goes straight to parsing.
                taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                if (!InitData.checkTaxCardMethod())
                {
                    Logger.LogAlways("税盘打开错误");
                    errorInfo = "税盘打开错误";
                    createErrorJson(errorInfo, 2);
                    return 1;
                }
                String retDQBM = taxCard.RegionCode;
            }
            //分析发票卷参数
            InvoiceRollIndex rollIndex;
            try
            {
                // Only the roll fields are needed at this step; the full text is read again later
                // by the XML conversion.
                rollIndex = JsonTool.ser<InvoiceRollIndex>(jsonInvoiceStr);//解析收到的json串
            }
            catch (Exception)
            {
                Logger.LogAlways("错误的json字符串");
                errorInfo = "错误的json字符串";
                createErrorJson(errorInfo, 2);
                return 3;
            }
            Logger.LogAlways("序列化输入发票卷参数成功");

            int haveRoll = 1;
            // Invoice rolls are selected only for invoiceType 0; every other type skips straight
            // to the registration check.
            if (rollIndex.invoiceType == 0)
            {
                try
                {
                    InvoiceRollManager invoiceRollManager = InvoiceRollManager.getInstance();
                    if (rollIndex.invoiceRollId != null)
                    {
                        if (rollIndex.invoiceRollId.Count > 0)
                        {
                            // Tries the roll ids in list order, skipping null or blank ones, and
                            // stops at the first one setCurrentInvoiceRoll accepts with 0.
                            // Example: ["", "R1", "R2"] skips the blank entry; if R1 is rejected
                            // and R2 returns 0, R2 becomes current and haveRoll drops to 0.
                            foreach (String rollId in rollIndex.invoiceRollId)
                            {
                                if (!String.IsNullOrWhiteSpace(rollId))
                                {
                                    Logger.LogAlways("读取输入发票卷信息" + rollId);
                                    if (0 == invoiceRollManager.setCurrentInvoiceRoll(rollId))
                                    {
                                        haveRoll = 0;
                                        break;
                                    }

                                }
                            }
                            // No id was accepted, which includes a list holding only blank ids, so
                            // the manager's last error message is reported with status 0 and code
                            // -21.
                            if (haveRoll == 1)
                            {
                                errorInfo = invoiceRollManager.errMsg;
                                Logger.LogAlways(errorInfo);
                                createErrorJson(errorInfo, 0);
                                return -21;
                            }
                        }
                        else
                        {
                            Logger.LogAlways("发票卷列表为空");
                            errorInfo = "发票卷列表为空";
                            createErrorJson(errorInfo, 0);
                            return -21;
                        }
                    }
                    else
                    {
                        Logger.LogAlways("发票卷列表为空");
                        errorInfo = "发票卷列表为空";
                        createErrorJson(errorInfo, 0);
                        return -21;
                    }
                }
                catch (Exception rolle)
                {
                    // Any exception from the roll manager also maps to -21 with status 0, keeping
                    // roll problems apart from the status-2 errors.
                    Logger.LogAlways("读取发票卷错误" + rolle.Message);
                    errorInfo = "读取发票卷错误";
                    createErrorJson(errorInfo, 0);
                    return -21;
                }
            }
            else
            {
                Logger.LogAlways("发票类型为" + rollIndex.invoiceType.ToString() + "无需设置发票卷");
            }
            //发票开具注册文件检查
            if (!RegisterManager.PreMakeInvoice())
            {
                // Registration is checked only after roll selection, so a roll may already have
                // been made current when this check fails.
                Logger.LogAlways("开票注册文件验证失败！");
                errorInfo = "开票注册文件验证失败！";
                createErrorJson(errorInfo, 2);
                return 2;
            }

            //解析json字符串
            String jsonInvoiceXmlStr;
            try
            {
                // RedFlag is passed as its decimal text, for example "1". An empty result is
                // turned into an exception so that it takes the same code-3 path as a conversion
                // error.
                jsonInvoiceXmlStr = JsonTool.KJjsonToXml(jsonInvoiceStr, RedFlag.ToString());
                Logger.Log("开具xml------" + jsonInvoiceXmlStr);
                if (String.IsNullOrEmpty(jsonInvoiceXmlStr))
                {
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                Logger.LogAlways("错误的json字符串");
                errorInfo = "错误的json字符串";
                createErrorJson(errorInfo, 2);
                return 3;
            }
            try
            {
                cReceiptMaker makeInv = new cReceiptMaker();
                // doService fills errorInfo by reference on failure. A positive code is reported
                // with status 2 and a negative one with status 0, and the code itself is returned
                // unchanged.
                int makeInvRet = makeInv.doService(jsonInvoiceXmlStr, ref errorInfo);
                if (makeInvRet != 0)
                {
                    //开票失败
                    if (makeInvRet > 0)
                    {
                        createErrorJson(errorInfo, 2);
                        return makeInvRet;
                    }
                    else
                    {
                        createErrorJson(errorInfo, 0);
                        return makeInvRet;

                    }
                }
                else
                {
                    // The envelope is created first with status 1 and an empty message, then
                    // merged with the issuer's own result JSON from returnjsonstr.
                    string resultJsonStr = makeInv.returnjsonstr;
                    createErrorJson("", 1);
                    returnstr = Toolclass.jsonCombine(returnstr,resultJsonStr);

                    return makeInvRet;
                }
            }
            catch (Exception e)
            {

                // The full exception text from ToString, including its stack trace, becomes the
                // envelope message.
                errorInfo =e.ToString();
                createErrorJson(errorInfo, 2);
                return 4;
            }
        }

        /// <summary>
        /// Only raises the static abort flag; a running upload notices it at its next
        /// whetherUploadContinue checkpoint, not at once. Being static, the flag is shared by every
        /// instance.
        /// </summary>
        public override void IxQuit() {
            uploadflag = true;

        }
        /// <summary>
        /// Checks and consumes the abort flag: when set it clears TempDownLoad.xmldocdata5, resets
        /// the flag so later uploads can run, records a status-3 envelope and returns true, after
        /// which the caller returns 2. A flag raised while no upload runs stays set, so the next
        /// upload stops at its first checkpoint.
        /// </summary>
        private Boolean whetherUploadContinue() {
            if (uploadflag == true) {
                TempDownLoad.xmldocdata5 = null;
                uploadflag = false;
                Logger.LogAlways("上传中止");
                createErrorJson("上传中止", 3);
                return true;
            }
            return false;
        
        }


        /// <summary>
        /// Renames a JSON key by plain text replacement of the quoted name followed by a colon, so
        /// values or longer keys containing the name are untouched. Example: {"JYM":"12"} becomes
        /// {"verifyCode":"12"}, while a key written with a space before the colon would not match.
        /// </summary>
        private static void jsontitlechange(ref String jsonstr, String orginaltitle, String targettitle) {
            orginaltitle = "\"" + orginaltitle + "\":";
            targettitle = "\"" + targettitle + "\":";
            jsonstr = jsonstr.Replace(orginaltitle, targettitle);
        }
        /// <summary>
        /// Uploads one invoice and polls for the service's answer. jsonStr1 and jsonStr2 are parsed
        /// separately and joined with UpLoadJson's + operator; packdata only decides whether the
        /// upload is a cancellation. The path runs: abort check, key renaming, validation, building
        /// an Fpxx, comparing it with the disk, encrypting the cipher text, sending, then up to ten
        /// downloads. Returns 0 on success, 1 for data, validation or rejected results, 2 for
        /// abort, network or timeout failures, and 4 for an empty detail list.
        /// </summary>
        public override int IxUploadInvoice(String jsonStr1, String jsonStr2, String packdata)
        {
            System.Threading.Thread.Sleep(300);
            if (whetherUploadContinue()) {
                return 2;
            }
            // Only jsonStr2 is renamed: its disk-style keys become protocol names, and both FPMW
            // and MW map to cipherText.
            if (jsonStr2 !=null) {
                //组成标准的协议字符串
                jsontitlechange(ref jsonStr2, "JYM", "verifyCode");
                jsontitlechange(ref jsonStr2, "FPMW", "cipherText");
                jsontitlechange(ref jsonStr2, "KPRQ", "invoiceDate");
                jsontitlechange(ref jsonStr2, "invoice_code", "invoiceCode");
                jsontitlechange(ref jsonStr2, "invoice_no", "invoiceNum");
                jsontitlechange(ref jsonStr2, "MW", "cipherText");
            }


            Logger.LogAlways("调用发票信息上传接口输入的值为-------" + jsonStr1 + jsonStr2);
            string errorInfo = "";
            //每次进入后均把sid置为空
            cHttpsSender.sid = null;
            //每次进入上传均清空上传数值
            TempDownLoad.xmldocdata5 = null;
            // taxCard stays null in test mode; every later use of it is guarded by the test-mode
            // flag.
            TaxCard taxCard ;
            //检查是否为测试模式
            if (!InitData.isTestMode)
            {
                taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);//初始化
                //判断是否有盘
                if (!InitData.checkTaxCardMethod()) {
                    Logger.LogAlways("税盘打开错误");
                    errorInfo = "税盘打开错误";
                    createErrorJson(errorInfo , 2);
                    return 1;
                }

            } else {
                taxCard = null;
            }

            //解析Json
            errorInfo = "";
            UpLoadJson ups = new UpLoadJson();
            UpLoadJson json1 = new UpLoadJson();
            UpLoadJson json2 = new UpLoadJson();
            try
            {
                json1 = JsonTool.ser<UpLoadJson>(jsonStr1);
                json2 = JsonTool.ser<UpLoadJson>(jsonStr2);
                // From here on only the combined object ups is used.
                ups = json1 + json2;
                if (!errorInfo.Equals(""))
                {
                    Logger.LogAlways(errorInfo);
                    createErrorJson(errorInfo, 2);
                    return 1;
                }
            }
            catch (Exception e1)
            {
                Logger.LogAlways("错误的json字符串");
                errorInfo = "错误的json字符串";
                createErrorJson(errorInfo, 2);
                return 1;
            }
            String redFlag;
            // The upload counts as red only when both the original invoice code and number are
            // non-empty; one without the other is handled as a blue invoice.
            if (!String.IsNullOrEmpty(ups.oldInvoiceCode) && !String.IsNullOrEmpty(ups.oldInvoiceNum))
            {
                redFlag = "1";
            }
            else {
                redFlag = "0";
            }
            //是否存在空值
           errorInfo = ups.dataCheck();
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 1;
            }
           
            //是各个属性是否符合格式
            if (redFlag == "1")
            {
                errorInfo = ups.redCheck();
            }
            if (redFlag == "0")
            {
                errorInfo = ups.blueCheck();
            }
            
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 1;
            }

            //红票关联发票起首
            if (redFlag == "1")
            {
                // The remarks must start with the text NotesUtil builds from the original code and
                // number: IndexOf has to return exactly 0, so the text appearing later in the
                // remarks, or missing, both fail.
                if (ups.remarks.IndexOf(NotesUtil.GetRedInvNotes(ups.oldInvoiceCode, ups.oldInvoiceNum)) != 0)
                {
                    Logger.LogAlways("红字发票备注错误");
                    errorInfo = "红字发票备注错误";
                    createErrorJson(errorInfo, 2);
                    return 1;
                }
            }

            //处理说明
            errorInfo = ups.Explain(errorInfo);
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 1;
            }
            ups.details = Toolclass.setFullProductNames(ups.details);//处理detail


            //formate将json转换为fapiao格式
            Fpxx fp = new Fpxx();
            // invoiceType is cast straight to FPLX, so the request's number must match that enum's
            // values for the later electronic and command checks.
            fp.fplx = (FPLX)ups.invoiceType;
            fp.fpdm = ups.invoiceCode;
            fp.fphm = ups.invoiceNum;
            fp.kprq = ups.invoiceDate;
            fp.bmbbbh = InitData.bmbbbh;
            fp.bsbz = false;
            fp.bsq = 1;
            fp.bszt = 0;
            fp.bz = ups.remarks;
            fp.dybz = false;
            fp.fhr = ups.invoiceChecker;
            fp.gfdzdh = ups.buyAddressTelephone;
            fp.gfmc = ups.buyName;
            fp.gfsh = ups.buyTaxNo;
            // A blank buyer tax number is replaced by a fixed default code before the disk
            // comparison and upload.
            if (String.IsNullOrWhiteSpace(fp.gfsh)) {
                fp.gfsh = "000000000000000";
            }
            fp.gfyhzh = ups.buyBankAccount;
            fp.hzfw = false;
            fp.isBlankWaste = false;
            fp.je = ups.sumPriceExTax;
            fp.keyFlagNo = 0;
            fp.kpjh = 0;
            fp.kpr = ups.invoiceOperator;
            List<Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>> qdxxmxs = new List<Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>>();
            List<ReceiptDetail> details = new List<ReceiptDetail>(ups.details);
            // An empty detail list stops here with code 4; this is what makes the later details[0]
            // reads possible.
            if (details.Count == 0)
            {
                Logger.LogAlways("商品明细不能为空");
                errorInfo = "商品明细不能为空";
                createErrorJson(errorInfo, 2);
                return 4;
            }
            // taxRateFlag becomes 1 when any line's rate text differs from the first line's, and
            // the header rate fp.sLv is then left empty. The comparison is on raw strings, so
            // "0.13" and "0.130" count as different rates.
            int taxRateFlag = 0;
            string standTaxRate = details[0].taxRate; 
            for (int i = 0; i < details.Count; i++)
            {
                Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string> qdxxmx = new Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>(11);
                qdxxmx[SPXX.ProName] = details[i].fullProductName;
                try
                {
                    // ProModel is "0" plus the last two characters of productCode, for example
                    // "1090511" gives "011"; a null code or one shorter than two characters throws
                    // and falls back to "001".
                    qdxxmx[SPXX.ProModel] = "0" + details[i].productCode.Substring(details[i].productCode.Length - 2);
                }
                catch
                {
                    qdxxmx[SPXX.ProModel] = "001";
                }
                qdxxmx[SPXX.ProArea] = "";
                qdxxmx[SPXX.DW] = details[i].model;
                qdxxmx[SPXX.Num] = details[i].unit;
                qdxxmx[SPXX.Price] = details[i].price;
                qdxxmx[SPXX.Quantity] = details[i].amount;
                qdxxmx[SPXX.Amount] = details[i].sumExTax;
                qdxxmx[SPXX.TaxRate] = details[i].taxRate;
                if (details[i].taxRate != standTaxRate) {
                    taxRateFlag = 1;
                }
                qdxxmx[SPXX.Tax] = details[i].taxAmount;
                qdxxmx[SPXX.PerferentialAct] = details[i].policies;
                qdxxmx[SPXX.AmountWithTax] = "1";
                qdxxmx[SPXX.TaxRelief] = "";
                qdxxmx[SPXX.TaxSort] = details[i].taxSortCode;
                qdxxmx[SPXX.ManageSpecialFlag] = details[i].policies;
                qdxxmx[SPXX.SpecificMan] = details[i].specialManage;
                qdxxmx[SPXX.ZeroTaxRateFlag] = details[i].zeroRate;
                // A missing zero-rate flag defaults to "0".
                if (String.IsNullOrEmpty(qdxxmx[SPXX.ZeroTaxRateFlag])) {
                    qdxxmx[SPXX.ZeroTaxRateFlag] = "0";
                }
                qdxxmx[SPXX.TrainFlight] = "";
                qdxxmx[SPXX.CoachConductor] = "";
                qdxxmxs.Add(qdxxmx);
            }
            fp.Mxxx = qdxxmxs;
            fp.Qdxx = null;
            fp.se = ups.sumPriceTax;
            fp.skr = ups.invoicePayee;
            fp.ssyf = 0;
            fp.xfbz = false;
            fp.xfdzdh = ups.sellAddressTelephone;
            fp.xfyhzh = ups.sellBankAccount;
            fp.xfmc = ups.sellName;
            fp.xfsh = ups.sellTaxNo;
            // yshwxx carries ProductName.innerVersion as GBK bytes in Base64.
            fp.yshwxx = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(ProductName.innerVersion));
            fp.zyfpLx = 0;
            fp.zyspmc = details[0].fullProductName;
            fp.sLv = details[0].taxRate;
            if (taxRateFlag==1) {
                fp.sLv = "";
            }
            fp.yddk = "0";
            fp.dkbdbs = "0";
            fp.mw = ups.cipherText;
            fp.jym = ups.verifyCode;
            fp.sign = ups.sign;
            fp.zfsj = ups.cancelDate;
            //开具清单
            if (ups.printThem == 1 && fp.fplx != FPLX.DZFP)
            {
                // With printThem 1 on a non-electronic invoice, the real lines move to the list
                // Qdxx and Mxxx is replaced by a single summary line carrying the invoice totals
                // and fp.sLv, which is empty when rates were mixed.
                fp.Qdxx = qdxxmxs;
                qdxxmxs = new List<Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>>();
                Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string> qdxxmx = new Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>();
                qdxxmx[SPXX.ProName] = "(详见销货清单)";
                qdxxmx[SPXX.ProModel] = "";
                qdxxmx[SPXX.ProArea] = "";
                qdxxmx[SPXX.DW] = "";
                qdxxmx[SPXX.Num] = "";
                qdxxmx[SPXX.Price] = "";
                qdxxmx[SPXX.Quantity] = "";
                qdxxmx[SPXX.Amount] = ups.sumPriceExTax;
                qdxxmx[SPXX.TaxRate] = fp.sLv;
                qdxxmx[SPXX.Tax] = ups.sumPriceTax;
                qdxxmx[SPXX.PerferentialAct] = "1";
                qdxxmx[SPXX.AmountWithTax] = "1";
                qdxxmx[SPXX.TaxRelief] = "";
                qdxxmx[SPXX.TaxSort] ="";
                qdxxmx[SPXX.ManageSpecialFlag] = "0";
                qdxxmx[SPXX.SpecificMan] = "";
                qdxxmx[SPXX.ZeroTaxRateFlag] = "0";
                qdxxmx[SPXX.TrainFlight] = "";
                qdxxmx[SPXX.CoachConductor] = "";
                qdxxmxs.Add(qdxxmx);
                fp.Mxxx = qdxxmxs;
            }
            // The cancel flag comes only from packdata naming the cancel path; checkreturndetail
            // later requires it to match the disk record.
            if (packdata.IndexOf("invoice/cancel") >= 0 )
            {
                fp.zfbz = true;
            }
            else
            {
                fp.zfbz = false;
            }

            //处理开票时间       
            try {
                // A date that Toolclass.dateDeCompress rejects is kept as received;
                // checkreturndetail then parses it with DateTime.Parse and reports a date format
                // error if that fails.
                fp.kprq = Toolclass.dateDeCompress(fp.kprq);
            } catch (Exception i) {
            }
            //处理作废时间
            try {
                // Cancel time is converted only for cancellations that carry one, and here a
                // conversion failure does stop the upload with code 1.
                if (fp.zfbz == true && !String.IsNullOrEmpty( fp.zfsj)) {
                    fp.zfsj = Toolclass.dateDeCompress(fp.zfsj);
                }
            }
            catch (Exception i) { 
                Logger.LogAlways("日期时间格式错误");
                errorInfo = "日期时间格式错误";
                createErrorJson(errorInfo, 2);
                return 1;
            }
            // A cancel time must be present exactly when the upload is a cancellation: cancelled
            // without a time, or a time without cancellation, both fail with code 1.
            if (fp.zfbz == true && String.IsNullOrEmpty(fp.zfsj))
            {
                errorInfo = "作废时间读取错误";
            }
            if (fp.zfbz == false && !String.IsNullOrEmpty(fp.zfsj))
            {
                errorInfo = "命令与数据不匹配";
            }
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 1;
            }
            if (redFlag == "0")
            {
                fp.isRed = false;
            }
            //如果是红字发票，则加入其原发票信息
            else
            { 
                fp.isRed = true;
                fp.blueFpdm = ups.oldInvoiceCode;
                fp.blueFphm = ups.oldInvoiceNum;
            }

            //税盘与结果比较
            if (!InitData.isTestMode)
            {
                // In test mode the disk comparison is skipped and errorInfo stays empty, so the
                // invoice reaches the test-mode success response.
                errorInfo = checkreturndetail(fp, taxCard, CheckType.upload);
            }
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 1;
            }
            if (whetherUploadContinue()) {
                return 2;
            }


            if (!InitData.isTestMode)
            {
                //正式：发送0003（0031）
                //加密
                byte[] key1 = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");
                byte[] iv1 = Encoding.ASCII.GetBytes("AES_IV_PLACEHLDR");
                // The cipher text is AES-encrypted with the key and IV above and replaced by its
                // Base64 form, so BuildUploadRequest gets the encrypted value; the disk comparison
                // has already run on the plain text.
                byte[] result1 = AES_Crypt.Encrypt(ToolUtil.GetBytes(fp.mw), key1, iv1);
                fp.mw = Convert.ToBase64String(result1);
                String tempcommandstr1 = "";
        
                // Special and common invoices use command 0003 and electronic invoices 0031; any
                // other type gets no command and fails with code 1.
                if (fp.fplx == FPLX.ZYFP || fp.fplx == FPLX.PTFP) {
                    tempcommandstr1 = "0003";
                }
                if (fp.fplx == FPLX.DZFP)
                {
                    tempcommandstr1 = "0031";
                }
                if (tempcommandstr1 == "") {
                    Logger.LogAlways("发票类型输入错误");
                    errorInfo = "发票类型输入错误";
                    createErrorJson(errorInfo, 2);
                    return 1;
                }
                // Electronic uploads need network settings: while the PUBIP property still reads
                // its default, InitData.networkSetting runs first and a nonzero result aborts with
                // its stored error and code 2.
                if (PropertyUtil.GetValue("PUBIP", "unknown") == "unknown"
                    && fp.fplx == FPLX.DZFP)
                {
                    if (InitData.networkSetting() != 0)
                    {
                        errorInfo = InitData.initError;
                        createErrorJson(errorInfo, 2);
                        return 2;
                    }
                }

                InvoiceUploadMessages uploadMessages = new InvoiceUploadMessages();

                List<Fpxx> fplist = new List<Fpxx>();
                fplist.Add(fp);
                XmlDocument sendingxml;
                // BuildUploadRequest takes a list, here holding the single invoice; a null
                // document means it failed, and its errormsg is reported.
                sendingxml = uploadMessages.BuildUploadRequest(fplist);
                if (sendingxml == null)
                {
                    errorInfo = uploadMessages.errormsg;
                    createErrorJson(errorInfo, 2);
                    return 1;
                }
                Console.WriteLine(sendingxml.InnerXml);
                if (whetherUploadContinue()) {
                    return 2;
                }
                // Sends the request XML under the chosen command; a nonzero result is a send
                // failure reported with code 2.
                if (cHttpsSender.SendMsg(tempcommandstr1,sendingxml.InnerXml.ToString() , out errorInfo) != 0)
                {
                    Logger.LogAlways("上传失败，失败原因:" + errorInfo);
                    createErrorJson(errorInfo, 2);
                    return 2;
                }
                Logger.Log("上传成功");
                if (whetherUploadContinue()) {
                    return 2;
                }
                // Waits three seconds after sending before the first result download.
                Thread.Sleep(3000);


                // Polls with command 0004 at most ten times, building the parameters from the
                // card's tax code, machine number, control number, compress code and
                // cHttpsSender.sid. Each download must leave a document in
                // TempDownLoad.xmldocdata5; if none arrives the loop ends at once with code 1
                // instead of retrying. ReadUploadResult giving 0 means success, 1 means failure,
                // and any other value leads to another download.
                for (int k = 0; k < 10; k++)
                {
                    if (whetherUploadContinue()) {
                        return 2;
                    }
                    //形成用于下载的参数
                    string tempstr = TempDownLoad.createparamd4(taxCard.TaxCode, taxCard.Machine.ToString(), taxCard.GetInvControlNum(), taxCard.CompressCode, cHttpsSender.sid);
                    if (cHttpsSender.SendMsg("0004", tempstr, out errorInfo) != 0)
                    {
                        Logger.LogAlways("下载失败，失败原因:" + errorInfo);
                        createErrorJson(errorInfo, 2);
                        return 2;
                    }
                    if (whetherUploadContinue()) {
                        return 2;
                    }
                    if (TempDownLoad.xmldocdata5 != null)
                    {


                        // ReadUploadResult reads both TempDownLoad.xmldocdata5 and
                        // TempDownLoad.xmldocdata3; on failure its errormsg is reported and the
                        // shared document is cleared.
                        int returnValue = uploadMessages.ReadUploadResult(TempDownLoad.xmldocdata5, TempDownLoad.xmldocdata3);
                        if (returnValue == 1)
                        {
                            errorInfo = uploadMessages.errormsg;
                            Logger.LogAlways(errorInfo);
                            TempDownLoad.xmldocdata5 = null;
                            createErrorJson(errorInfo, 2);
                            return returnValue;
                        }
                        if (returnValue == 0)
                        {
                            UpLoadReturnJson up1ret = new UpLoadReturnJson();
                            up1ret.invoiceCode = fp.fpdm;
                            up1ret.invoiceNum = fp.fphm;
                            // The envelope gets status 1 and is merged with the invoice code and
                            // number.
                            createErrorJson("", 1);
                            String rs = JsonTool.deser(up1ret);
                            returnstr = Toolclass.jsonCombine(returnstr, rs);

                            return 0;
                        }

                    }
                    else {
                        TempDownLoad.xmldocdata5 = null;
                        cHttpsSender.sid = null;
                        errorInfo = "未收到税局返回值";
                        Logger.LogAlways(errorInfo);
                        createErrorJson(errorInfo, 2);
                        return 1;
                    }

                }
                // Ten downloads without a final answer end as a timeout with code 2; the envelope
                // carries errorInfo as left by the last SendMsg call, after the shared document
                // and sid are cleared.
                TempDownLoad.xmldocdata5 = null;
                cHttpsSender.sid = null;
                Logger.LogAlways("连接超时");
                createErrorJson(errorInfo, 2);
                return 2;
            }
            else
            {
                // Test mode reports success without contacting the service, echoing the request's
                // own invoice code and number.
                cHttpsSender.sid = null;
                UpLoadReturnJson up1ret = new UpLoadReturnJson();
                up1ret.invoiceCode = fp.fpdm;
                up1ret.invoiceNum = fp.fphm;
                createErrorJson("", 1);
                String rs = JsonTool.deser(up1ret);
                returnstr = Toolclass.jsonCombine(returnstr, rs);
                return 0;
            }
        }

        /// <summary>
        /// Cancels an invoice on the disk after validating the request and comparing it with the
        /// disk record. Codes: 1 disk not opened or cancellation rejected, 2 registration failed, 3
        /// unreadable JSON, 4 validation or date errors, 5 disk comparison failed, 99 any other
        /// exception, and 0 for success or an already cancelled invoice.
        /// </summary>
        public override int IxInvalidInvoice(String jsonInvoiceStr)
        {
            string errorInfo = "";
            //预处理        
            Logger.Log("调用作废接口输入的值为-------" + jsonInvoiceStr);
            SpoilJson spoil_json = new SpoilJson();
            // The disk must open even in test mode, because this check runs before the test-mode
            // branch.
            if (!InitData.checkTaxCardMethod()) {
                Logger.LogAlways("税盘打开错误");
                errorInfo = "税盘打开错误";
                createErrorJson(errorInfo, 2);
                return 1;
            }

            errorInfo = "";
            TaxCard taxCard = null;
            if (!InitData.isTestMode)
            {
                taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            }
            if (!RegisterManager.PreMakeInvoice())
            {
                Logger.LogAlways("开票注册文件验证失败！");
                errorInfo = "开票注册文件验证失败！";
                createErrorJson(errorInfo, 2);
                return 2;
            }
            try
            {
                spoil_json = JsonTool.ser<SpoilJson>(jsonInvoiceStr);
                if (!errorInfo.Equals(""))
                {
                    Logger.LogAlways(errorInfo);
                    createErrorJson(errorInfo, 2);
                    return 4;
                }
            }
            catch (Exception e1)
            {
                Logger.LogAlways("错误的json字符串");
                errorInfo = "错误的json字符串";
                createErrorJson(errorInfo, 2);
                return 3;
            }
            // The dataCheck result is held while the date is converted and product names are
            // filled; a rejected date conversion keeps the original text, which the DateTime.Parse
            // check further down then judges.
            errorInfo = spoil_json.dataCheck();
            try {
                spoil_json.invoiceDate = Toolclass.dateDeCompress(spoil_json.invoiceDate);

            } catch (Exception e) {
            }
            spoil_json.details = Toolclass.setFullProductNames(spoil_json.details);
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 4;
            }
            // Explain's return value becomes the error text, empty meaning success; deExplain is
            // called on spoil_json later, before it is serialized back.
            errorInfo = spoil_json.Explain(errorInfo);
            if (!errorInfo.Equals(""))
            {
                Logger.LogAlways(errorInfo);
                createErrorJson(errorInfo, 2);
                return 4;
            }
            try
            {
                Fpxx fp = new Fpxx();
                fp.bmbbbh = InitData.bmbbbh;
                fp.bsbz = false;
                fp.bsq = 1;
                fp.bszt = 0;
                fp.bz = spoil_json.remarks;
                fp.dybz = false;
                fp.fhr = spoil_json.invoiceChecker;
                if (String.IsNullOrEmpty(spoil_json.invoiceCode))
                {
                    Logger.LogAlways("发票代码为空");
                    errorInfo = "发票代码为空";
                    createErrorJson(errorInfo, 2);
                    return 4;
                }
                if (String.IsNullOrEmpty(spoil_json.invoiceNum))
                {
                    Logger.LogAlways("发票号码为空");
                    errorInfo = "发票号码为空";
                    createErrorJson(errorInfo, 2);
                    return 4;
                }
                fp.fphm = spoil_json.invoiceNum;
                fp.fpdm = spoil_json.invoiceCode;
                fp.fplx = (FPLX)spoil_json.invoiceType;
                fp.gfdzdh = spoil_json.buyAddressTelephone;
                fp.gfmc = spoil_json.buyName;
                fp.gfsh = spoil_json.buyTaxNo;
                fp.gfyhzh = spoil_json.buyBankAccount;
                fp.hzfw = false;
                fp.isBlankWaste = false;
                fp.isNewJdcfp = true;
                fp.isRed = false;
                fp.je = spoil_json.sumPriceExTax;
                fp.keyFlagNo = 0;
                if (!InitData.isTestMode)
                {
                    // Outside test mode the machine number comes from the card; test mode uses 0.
                    fp.kpjh = taxCard.Machine;
                }
                else
                {
                    fp.kpjh = 0;
                }
                fp.kpr = spoil_json.invoiceOperator;

                List<Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>> qdxxmxs = new List<Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>>();

                List<ReceiptDetail> details = new List<ReceiptDetail>(spoil_json.details);
                // Builds one line per detail as IxUploadInvoice does, except that Price comes from
                // priceExTax and Amount from sum. There is no empty-list check here: with no
                // details, details[0] below throws and the general catch returns 99.
                for (int j = 0; j < details.Count; j++)
                {
                    Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string> qdxxmx = new Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>(11);
                    qdxxmx[SPXX.ProName] = details[j].fullProductName;
                    try
                    {
                        qdxxmx[SPXX.ProModel] = "0" + details[j].productCode.Substring(details[j].productCode.Length - 2);
                    }
                    catch
                    {
                        qdxxmx[SPXX.ProModel] = "001";
                    }
                    qdxxmx[SPXX.ProArea] = "";
                    qdxxmx[SPXX.DW] = details[j].model;
                    qdxxmx[SPXX.Num] = details[j].unit;
                    qdxxmx[SPXX.Price] = details[j].priceExTax;
                    qdxxmx[SPXX.Quantity] = details[j].amount;
                    qdxxmx[SPXX.Amount] = details[j].sum;
                    qdxxmx[SPXX.TaxRate] = details[j].taxRate;
                    qdxxmx[SPXX.Tax] = details[j].taxAmount;
                    qdxxmx[SPXX.PerferentialAct] = details[j].policies;
                    qdxxmx[SPXX.AmountWithTax] = "1";
                    qdxxmx[SPXX.TaxRelief] = "";
                    qdxxmx[SPXX.TaxSort] = details[j].taxSortCode;
                    qdxxmx[SPXX.ManageSpecialFlag] = details[j].policies;
                    qdxxmx[SPXX.SpecificMan] = details[j].specialManage;
                    qdxxmx[SPXX.ZeroTaxRateFlag] = details[j].zeroRate;
                    if (String.IsNullOrEmpty(qdxxmx[SPXX.ZeroTaxRateFlag])) {
                        qdxxmx[SPXX.ZeroTaxRateFlag] = "0";
                    }
                    qdxxmx[SPXX.TrainFlight] = "";
                    qdxxmx[SPXX.CoachConductor] = "";
                    qdxxmxs.Add(qdxxmx);
                }
                fp.Mxxx = qdxxmxs;
                fp.Qdxx = null;
                fp.se = spoil_json.sumPriceTax;
                fp.skr = spoil_json.invoicePayee;
                fp.sLv = details[0].taxRate;
                fp.ssyf = 0;
                fp.xfbz = false;
                fp.xfdzdh = spoil_json.sellAddressTelephone;
                fp.xfyhzh = spoil_json.sellBankAccount;
                fp.xfmc = spoil_json.sellName;
                fp.xfsh = spoil_json.sellTaxNo;
                fp.yshwxx = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(ProductName.innerVersion));
                fp.zfbz = false;
                fp.zyfpLx = 0;
                fp.zyspmc = details[0].fullProductName;
                fp.yddk = "0";
                fp.dkbdbs = "0";
                fp.kprq = spoil_json.invoiceDate;
                fp.mw = spoil_json.cipherText;
                fp.jym = spoil_json.verifyCode;
                //开具清单
                if (spoil_json.printThem == 1 && fp.fplx != FPLX.DZFP)
                {
                    fp.Qdxx = qdxxmxs;
                    qdxxmxs = new List<Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>>();
                    Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string> qdxxmx = new Dictionary<Alritec.Fwkp.BusinessObject.SPXX, string>();
                    qdxxmx[SPXX.ProName] = "(详见销货清单)";
                    qdxxmx[SPXX.ProModel] = "";
                    qdxxmx[SPXX.ProArea] = "";
                    qdxxmx[SPXX.DW] = "";
                    qdxxmx[SPXX.Num] = "";
                    qdxxmx[SPXX.Price] = "";
                    qdxxmx[SPXX.Quantity] = "";
                    qdxxmx[SPXX.Amount] = spoil_json.sumPriceExTax;
                    qdxxmx[SPXX.TaxRate] = fp.sLv;
                    qdxxmx[SPXX.Tax] = spoil_json.sumPriceTax;
                    qdxxmx[SPXX.PerferentialAct] = "1";
                    qdxxmx[SPXX.AmountWithTax] = "1";
                    qdxxmx[SPXX.TaxRelief] = "";
                    qdxxmx[SPXX.TaxSort] = "";
                    qdxxmx[SPXX.ManageSpecialFlag] = "0";
                    qdxxmx[SPXX.SpecificMan] = "";
                    qdxxmx[SPXX.ZeroTaxRateFlag] = "0";
                    qdxxmx[SPXX.TrainFlight] = "";
                    qdxxmx[SPXX.CoachConductor] = "";
                    qdxxmxs.Add(qdxxmx);
                    fp.Mxxx = qdxxmxs;
                }
                try
                {
                    // Only checks that kprq parses; the parsed value is not used further.
                    DateTime ddd = DateTime.Parse(fp.kprq);
                }
                catch (Exception e1)
                {
                    Logger.LogAlways("日期时间格式错误");
                    errorInfo = "日期时间格式错误";
                    createErrorJson(errorInfo, 2);
                    return 4;
                }
                //taxcard返回值
                if (!InitData.isTestMode)
                {
                    // A record already cancelled on the disk is reported as success with status 1
                    // and code 0, so repeating a cancellation does not fail; any other mismatch
                    // returns 5.
                    errorInfo = checkreturndetail(fp, taxCard, CheckType.spoil);
                    if (errorInfo == "已经作废")
                    {
                        Logger.LogAlways(errorInfo);
                        createErrorJson(errorInfo, 1);
                        return 0;
                    }
                    else if (!errorInfo.Equals(""))
                    {
                        Logger.LogAlways(errorInfo);
                        createErrorJson(errorInfo, 2);
                        return 5;
                    }
                    InvoiceHandler handler = new InvoiceHandler();
                    // WasteInvoicePrivate returns a code string in which "0000" means success.
                    // fp.sign and fp.zfsj are not assigned in this method, so the response carries
                    // whatever fp holds after this call, with the cancel date compressed by
                    // Toolclass.dateCompress.
                    String rv = handler.WasteInvoicePrivate(fp, true);//返回值
                    SpoilReturnJson spoilret = new SpoilReturnJson();
                    spoilret.sign = fp.sign;
                    spoilret.cancelDate = fp.zfsj;
                    spoilret.cancelDate = Toolclass.dateCompress(spoilret.cancelDate);
                    Console.WriteLine("retCode" + rv);
                    spoil_json.deExplain();
                    if ("0000".Equals(rv))
                    {
                        string retJson = JsonTool.deser<SpoilReturnJson>(spoilret);
                        createErrorJson("", 1);
                        returnstr = Toolclass.jsonCombine(returnstr, retJson);
                        return 0;
                    }
                    else
                    {
                        jsonInvoiceStr = JsonTool.deser<SpoilJson>(spoil_json);//返回值
                        // The returned code text itself becomes the status-2 message.
                        createErrorJson(rv, 2);
                        return 1;
                    }
                }
                else
                {
                    // Test mode returns success with the current time as cancel date, merging the
                    // re-serialized request with that response; unlike the other success paths, no
                    // status envelope is created first.
                    SpoilReturnJson spoilret = new SpoilReturnJson();
                    String returnHMString = "";
                    for (int i = 0; i < 108; i++) {
                        returnHMString += "0";
                    }
                    spoilret.cancelDate = System.DateTime.Now.ToString();
                    spoil_json.deExplain();
                    jsonInvoiceStr = JsonTool.deser<SpoilJson>(spoil_json);//返回值
                    string retJson = JsonTool.deser<SpoilReturnJson>(spoilret);
                    returnstr = Toolclass.jsonCombine(jsonInvoiceStr, retJson);
                    return 0;
                }
            }
            catch (Exception e)
            {
                Logger.LogAlways("未知错误:"+e.Message);
                errorInfo = "未知错误";
                createErrorJson(errorInfo, 2);
                return 99;
            }
            finally
            {
                // Outside test mode the card is restarted on every exit from the try block,
                // including successes and the returns inside it; the early returns before the try
                // do not reach this.
                if (!InitData.isTestMode) {
                   taxCard.ReStartTaxCard();
                }
            }
        }
    }
}
