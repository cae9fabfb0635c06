/*
 * Defines the JSON-shaped invoice request and reply types, with validation and code translation on
 * the invoice header. FatherJson holds an invoice header and its rows. blueCheck, redCheck and
 * dataCheck each return "" on success or the first failure message. Explain rewrites invoiceType
 * (and, in the base version, remarks) in place, and deExplain undoes that. The checks read
 * untranslated values: dataCheck's invoiceType 1 branch and redCheck's remarks prefix both stop
 * matching once Explain has run, so validate first, then Explain, and call deExplain to restore.
 * The subclasses add fields for spoiling and uploading, UpLoadJson's + operator merges two
 * results, and the other classes are plain property bags.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ClassLibrary1
{
    /// <summary>
    /// Invoice header and rows, shared by SpoilJson, MakerJson and UpLoadJson. Its methods check it
    /// and translate its codes in place, and each reports a problem as a returned string, never as
    /// a thrown exception.
    /// </summary>
    public class FatherJson
    {
        /// <summary>
        /// Before Explain this holds 0, 1 or 2; after Explain it holds 2, 0 or 51. The meaning of
        /// any read depends on whether Explain has run.
        /// </summary>
        public int invoiceType { get; set; }
        public string buyTaxNo { get; set; }
        public string buyName { get; set; }
        public string buyAddressTelephone { get; set; }
        public string buyBankAccount { get; set; }
        public string sellTaxNo { get; set; }
        public string sellName { get; set; }
        public string sellAddressTelephone { get; set; }
        public string sellBankAccount { get; set; }
        /// <summary>
        /// Money totals are strings. They are read through Toolclass.strtodec or
        /// Toolclass.numtrans, never parsed directly.
        /// </summary>
        public string sumPriceExTax { get; set; }
        public string sumPrice { get; set; }
        public string sumPriceTax { get; set; }
        public string remarks { get; set; }
        public string invoiceOperator { get; set; }
        public string invoicePayee { get; set; }
        public string invoiceChecker { get; set; }
        /// <summary>
        /// Every check iterates this list without a null test. A null list ends in the caught
        /// exception's message being returned.
        /// </summary>
        public List<ReceiptDetail> details { get; set; }
        public string oldInvoiceNum { get; set; }
        public string oldInvoiceCode { get; set; }
        /// <summary>
        /// In dataCheck only the value 1 lifts the eight-row limit.
        /// </summary>
        public int printThem { get; set; }
        /// <summary>
        /// Validates invoiceType, maps it to its translated code, then GBK-encodes remarks and
        /// stores it as Base64. errMsg is a value parameter, so the caller must use the returned
        /// string. A call that succeeds returns errMsg exactly as it was passed in.
        /// </summary>
        internal string Explain(string errMsg)
        {
            try
            {
                // Out-of-range types are rejected before anything is changed, so neither field is
                // modified in that case.
                if (invoiceType != 0 && invoiceType != 1 && invoiceType != 2)
                {
                    Alritec.FTaxBase.Logger.LogAlways("开票类型不正确");
                    errMsg = "开票类型不正确";
                    return errMsg;
                }
                // Mapping is 0→2, 1→0, 2→51. The else-if chain makes sure a value remapped in one
                // branch is not remapped again in a later one. Calling Explain twice does remap
                // again: 0 becomes 2 on the first call and 51 on the second.
                if (invoiceType == 0)
                {
                    invoiceType = 2;
                }
                else if (invoiceType == 1)
                {
                    invoiceType = 0;
                }
                else if (invoiceType == 2)
                {
                    invoiceType = 51;
                }

                // After this, remarks is ASCII Base64 text, so any later check that looks for the
                // plain remarks content fails.
                byte[] bytes;
                if (remarks != null)
                {
                    bytes = Encoding.GetEncoding("GBK").GetBytes(remarks);
                    remarks = Convert.ToBase64String(bytes);
                }
            }
            catch (Exception)
            {
                // Reached only when an exception is thrown inside the try, in the range check, the
                // mapping or the GBK/Base64 step. This branch returns a different message from the
                // range check.
                Alritec.FTaxBase.Logger.LogAlways("开票类型不正确");
                errMsg = "开票类型错误";
            }
            return errMsg;
        }
        /// <summary>
        /// Reverses Explain: 0→1, 2→0, 51→2, then decodes remarks from Base64 back to GBK text.
        /// Nothing here is caught.
        /// </summary>
        internal void deExplain()
        {
            // Values outside 0, 2 and 51 are left as they are, so an untranslated 1 stays 1. An
            // untranslated 0 or 2 would still be mapped. Calling deExplain twice therefore turns a
            // restored 2 into 0 and then into 1.
            if (invoiceType == 0)
            {
                invoiceType = 1;
            }
            else if (invoiceType == 2)
            {
                invoiceType = 0;
            }
            else if (invoiceType == 51)
            {
                invoiceType = 2;
            }
            if (remarks != null)
            {
                // Convert.FromBase64String throws FormatException when remarks is not valid
                // Base64, for example when Explain never ran. The exception reaches the caller.
                byte[] bytes = Convert.FromBase64String(remarks);
                remarks = Encoding.GetEncoding("GBK").GetString(bytes);
            }
        }
        /// <summary>
        /// Checks a positive (blue) invoice. No row value or header total may be negative, and both
        /// original-invoice fields must be empty. Returns "" on success or the first failing rule's
        /// message.
        /// </summary>
        public string blueCheck()
        {
            try
            {
                // Row numbers in the messages are zero-based, so the first row is reported as 0.
                int i = 0;
                foreach (var item in details)
                {
                    if (Toolclass.strtodec(item.price) < 0)
                    {
                        throw new Exception(string.Format("正数发票,第{0}行商品数量不能小于0",i));
                    }
                    if (Toolclass.strtodec(item.priceExTax) < 0)
                    {
                        throw new Exception(string.Format("正数发票,第{0}行商品数量不能小于0",i));
                    }
                    if (Toolclass.strtodec(item.sum) < 0)
                    {
                        throw new Exception(string.Format("正数发票,第{0}行商品金额不能小于0",i));
                    }
                    if (Toolclass.strtodec(item.sumExTax) < 0)
                    {
                        throw new Exception(string.Format("正数发票,第{0}行商品金额不能小于0",i));
                    }
                    if (Toolclass.strtodec(item.amount) < 0)
                    {
                        throw new Exception(string.Format("正数发票,第{0}行商品数量不能小于0",i));
                    }
                    if (Toolclass.strtodec(item.taxAmount) < 0)
                    {
                        throw new Exception(string.Format("正数发票,第{0}行商品税额不能小于0",i));
                    }
                    i++;
                }
                // The header totals are checked only after every row has passed, so a row error
                // takes precedence over a total error.
                if (Toolclass.strtodec(sumPriceTax) < 0)
                {
                    throw new Exception(string.Format("正数发票税额不能小于0"));
                }
                if (Toolclass.strtodec(sumPrice) < 0)
                {
                    throw new Exception(string.Format("正数发票金额不能小于0"));
                }
                if (Toolclass.strtodec(sumPriceExTax) < 0)
                {
                    throw new Exception(string.Format("正数发票金额不能小于0"));
                }
                // A positive invoice refers to no earlier invoice, so any non-empty original code
                // or number is rejected.
                if (!string.IsNullOrEmpty(oldInvoiceCode))
                {
                    throw new Exception(string.Format("正数发票不能有原发票代码"));
                }
                if (!string.IsNullOrEmpty(oldInvoiceNum))
                {
                    throw new Exception(string.Format("正数发票不能有原发票号码"));
                }
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Checks a negative (red) invoice. The unit prices must still be non-negative. Quantities,
        /// amounts, taxes and the totals must be zero or below. Both original-invoice fields are
        /// required, and remarks must begin with a fixed reference to them.
        /// </summary>
        public string redCheck()
        {
            try
            {
                int i = 0;
                foreach (var item in details)
                {
                    // The unit-price checks keep the same non-negative rule as blueCheck, because
                    // the sign of a red invoice is carried by amount, sum and taxAmount.
                    if (Toolclass.strtodec(item.price) < 0)
                    {
                        throw new Exception(string.Format("负数发票,第{0}行商品数量不能小于0", i));
                    }
                    if (Toolclass.strtodec(item.priceExTax) < 0)
                    {
                        throw new Exception(string.Format("负数发票,第{0}行商品数量不能小于0", i));
                    }
                    if (Toolclass.strtodec(item.sum) > 0)
                    {
                        throw new Exception(string.Format("负数发票,第{0}行商品金额不能大于0", i));
                    }
                    if (Toolclass.strtodec(item.sumExTax) > 0)
                    {
                        throw new Exception(string.Format("负数发票,第{0}行商品金额不能大于0", i));
                    }
                    if (Toolclass.strtodec(item.amount) > 0)
                    {
                        throw new Exception(string.Format("负数发票,第{0}行商品数量不能大于0", i));
                    }
                    if (Toolclass.strtodec(item.taxAmount) > 0)
                    {
                        throw new Exception(string.Format("负数发票,第{0}行商品税额不能大于0", i));
                    }
                    i++;
                }
                if (Toolclass.strtodec(sumPriceTax) > 0)
                {
                    throw new Exception(string.Format("负数发票税额不能大于0"));
                }
                if (Toolclass.strtodec(sumPrice) > 0)
                {
                    throw new Exception(string.Format("负数发票金额不能大于0"));
                }
                if (Toolclass.strtodec(sumPriceExTax) > 0)
                {
                    throw new Exception(string.Format("负数发票金额不能大于0"));
                }
                // Unlike blueCheck, the original code and number are mandatory here, and the
                // remarks check below relies on them.
                if (string.IsNullOrEmpty(oldInvoiceCode))
                {
                    throw new Exception(string.Format("负数发票原发票代码不能为空"));
                }
                if (string.IsNullOrEmpty(oldInvoiceNum))
                {
                    throw new Exception(string.Format("负数发票原发票号码不能为空"));
                }
                // The empty check comes first, so the IndexOf call below never runs on null.
                if (string.IsNullOrEmpty(remarks))
                {
                    throw new Exception(string.Format("红字发票备注错误"));
                }
                // IndexOf must return 0, so the text must be a prefix of remarks. For code 1234
                // and number 5678, remarks must start with 对应正数发票代码:1234号码:5678. Once Explain has
                // turned remarks into Base64 this always fails, so run this check on untranslated
                // data.
                if (remarks.IndexOf("对应正数发票代码:" + oldInvoiceCode + "号码:" + oldInvoiceNum) != 0)
                {
                    throw new Exception(string.Format("红字发票备注错误"));
                }
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// General header and row validation, run in a fixed order that returns the first failure.
        /// It requires a buyer name, an operator and at least one row, and enforces trimmed text,
        /// byte-length limits, numeric and flag formats, and that the row sums agree with the
        /// header totals.
        /// </summary>
        public string dataCheck()
        {
            try
            {
                if (string.IsNullOrEmpty(buyName))
                {
                    throw new Exception(string.Format("购货单位名称不能为空"));
                }
                if (Toolclass.whiteSpaceCheck(buyName))
                {
                    throw new Exception(string.Format("购货单位名称前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(buyTaxNo))
                {
                    throw new Exception(string.Format("购货单位税号前后不能有空格"));
                }
                // Compares against the untranslated code 1. After Explain, 1 never appears, so
                // this branch would never run and the buyer's tax number, address and bank account
                // would not be required.
                if (invoiceType == 1)
                {
                    if (string.IsNullOrEmpty(buyTaxNo))
                    {
                        throw new Exception(string.Format("购货单位识别号不能为空"));
                    }
                    if (string.IsNullOrEmpty(buyAddressTelephone))
                    {
                        throw new Exception(string.Format("购货单位地址电话不能为空"));
                    }
                    if (string.IsNullOrEmpty(buyBankAccount))
                    {
                        throw new Exception(string.Format("购货单位银行账号不能为空"));
                    }
                }
                if (Toolclass.whiteSpaceCheck(buyAddressTelephone))
                {
                    throw new Exception(string.Format("购货单位地址电话前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(buyBankAccount))
                {
                    throw new Exception(string.Format("购货单位银行账号前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(sellBankAccount))
                {
                    throw new Exception(string.Format("销货单位银行账号前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(sellAddressTelephone))
                {
                    throw new Exception(string.Format("销货单位地址电话前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(sellTaxNo))
                {
                    throw new Exception(string.Format("销货单位纳税人识别号前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(sellName))
                {
                    throw new Exception(string.Format("销货单位名称前后不能有空格"));
                }
                // Length limits here and on the rows are measured by InvoiceUtil.GetByteLength, not
                // string.Length.
                if (!string.IsNullOrEmpty(buyAddressTelephone) && InvoiceUtil.GetByteLength(buyAddressTelephone) > 100)
                {
                    throw new Exception(string.Format($"购货单位地址、电话长度不能超过100个字符"));
                }
                if (!string.IsNullOrEmpty(buyBankAccount) && InvoiceUtil.GetByteLength(buyBankAccount) > 100)
                {
                    throw new Exception(string.Format($"购货单位银行、账号长度不能超过100个字符"));
                }
                // The operator is the only person field that must be present. Payee and checker
                // are only checked for surrounding whitespace.
                if (string.IsNullOrEmpty(invoiceOperator))
                {
                    throw new Exception(string.Format("开票人不能为空"));
                }
                if (Toolclass.whiteSpaceCheck(invoiceOperator))
                {
                    throw new Exception(string.Format("开票人前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(invoicePayee))
                {
                    throw new Exception(string.Format("收款人前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(remarks))
                {
                    throw new Exception(string.Format("备注前后不能有空格"));
                }
                if (Toolclass.whiteSpaceCheck(invoiceChecker))
                {
                    throw new Exception(string.Format("复核人前后不能有空格"));
                }
                // Nine rows with printThem 0 are rejected below. Nine rows with printThem 1 pass.
                // One to eight rows pass either way.
                if (details.Count == 0)
                {
                    throw new Exception(string.Format("发票明细不能为空"));
                }
                if (details.Count > 8 && printThem != 1)
                {
                    throw new Exception(string.Format("商品数量不得超过8行"));
                }
                int i = 0;
                // The running totals are decimal strings that start at "0" and are combined with
                // Toolclass.add.
                string sumSum = "0", sumSumExTax = "0", sumTaxAmount="0";
                foreach (var item in details)
                {
                    // double.Parse runs before the IsNotNumber checks further down, so a
                    // non-numeric amount or price here ends in the parse exception's message being
                    // returned instead of the row message.
                    if (!string.IsNullOrEmpty(item.amount) && double.Parse(item.amount) == 0)
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：商品数量不能为0", i));
                    }
                    if (!string.IsNullOrEmpty(item.price) && double.Parse(item.price) == 0)
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：单价不能为0", i));
                    }
                    if (!string.IsNullOrEmpty(item.priceExTax) && double.Parse(item.priceExTax) == 0)
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：单价不能为0", i));
                    }
                    if (!string.IsNullOrEmpty(item.policies) && !"0".Equals(item.policies) && !"1".Equals(item.policies))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：优惠政策标识必须为0或者1", i));
                    }
                    // This assigns to the row itself, so after dataCheck an empty zeroRate reads
                    // as "0" even when validation fails later.
                    if (string.IsNullOrEmpty(item.zeroRate))
                    {
                        item.zeroRate = "0";
                    }
                    if (!string.IsNullOrEmpty(item.zeroRate) && !"0".Equals(item.zeroRate) && !"1".Equals(item.zeroRate)
                        && !"2".Equals(item.zeroRate) && !"3".Equals(item.zeroRate))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：零税率标识必须为0、1、2、3", i));
                    }
                    if (string.IsNullOrEmpty(item.productName))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：商品名称不能为空", i));
                    }
                    if (Toolclass.whiteSpaceCheck(item.productName))
                    {
                        throw new Exception(string.Format("商品名称前后不能有空格"));
                    }
                    if (string.IsNullOrEmpty(item.taxSortName))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：商品分类名称不能为空", i));
                    }
                    // productName was already required above, so this length call never receives
                    // an empty name.
                    if (InvoiceUtil.GetByteLength(item.productName) > 72)
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：商品名称长度不能超过72个字符", i));
                    }
                    if (!string.IsNullOrEmpty(item.model) && InvoiceUtil.GetByteLength(item.model) > 36)
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：规格型号长度不能超过36个字符", i));
                    }
                    if (Toolclass.whiteSpaceCheck(item.model))
                    {
                        throw new Exception(string.Format("规格型号前后不能有空格"));
                    }
                    if (!string.IsNullOrEmpty(item.unit) && InvoiceUtil.GetByteLength(item.unit) > 32)
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：单位长度不能超过32个字符", i));
                    }
                    if (Toolclass.whiteSpaceCheck(item.unit))
                    {
                        throw new Exception(string.Format("单位前后不能有空格"));
                    }
                    if (!string.IsNullOrEmpty(item.price) && InvoiceUtil.IsNotNumber(item.price))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：单价只能是数字", i));
                    }
                    if (!string.IsNullOrEmpty(item.priceExTax) && InvoiceUtil.IsNotNumber(item.priceExTax))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：单价只能是数字", i));
                    }
                    if (!string.IsNullOrEmpty(item.sum) && InvoiceUtil.IsNotNumber(item.sum))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：金额只能是数字", i));
                    }
                    if (!string.IsNullOrEmpty(item.sumExTax) && InvoiceUtil.IsNotNumber(item.sumExTax))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：金额只能是数字", i));
                    }
                    // taxRate is the only numeric row field that must be present. Every other
                    // numeric field is checked only when non-empty.
                    if (string.IsNullOrEmpty(item.taxRate) || InvoiceUtil.IsInvalidTaxRate(item.taxRate))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：税率错误", i));
                    }
                    if (!string.IsNullOrEmpty(item.taxAmount) && InvoiceUtil.IsNotNumber(item.taxAmount))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：税额只能是数字", i));
                    }
                    if (!string.IsNullOrEmpty(item.amount) && InvoiceUtil.IsNotNumber(item.amount))
                    {
                        throw new Exception(string.Format("第{0}行商品信息错误：数量只能是数字", i));
                    }
                    // The index moves only after all of a row's checks pass, so messages always
                    // name the row being checked.
                    i++;
                    // Row values go into the totals only after the row is fully validated.
                    sumSum = Toolclass.add(item.sum, sumSum);
                    sumSumExTax = Toolclass.add(item.sumExTax, sumSumExTax);
                    sumTaxAmount = Toolclass.add(item.taxAmount, sumTaxAmount);
                }
                // Both sides go through Toolclass.numtrans with 2, and the results are compared as
                // strings. The tax total is compared first, then the amount including tax, then
                // the amount excluding tax.
                if (Toolclass.numtrans(sumTaxAmount, 2) != Toolclass.numtrans(sumPriceTax, 2))
                {
                    throw new Exception(string.Format("税额总计不匹配"));
                }
                if (Toolclass.numtrans(sumSum, 2) != Toolclass.numtrans(sumPrice, 2))
                {
                    throw new Exception(string.Format("金额总计不匹配"));
                }
                if (Toolclass.numtrans(sumSumExTax, 2) != Toolclass.numtrans(sumPriceExTax, 2))
                {
                    throw new Exception(string.Format("金额总计不匹配"));
                }
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

    /// <summary>
    /// Request for spoiling an issued invoice. It adds the issued invoice's identifiers to the
    /// inherited header.
    /// </summary>
    public class SpoilJson : FatherJson
    {
        public string invoiceDate { get; set; }
        public string verifyCode { get; set; }
        public string cipherText { get; set; }
        public string invoiceCode { get; set; }
        public string invoiceNum { get; set; }
        /// <summary>
        /// Requires only invoiceCode and invoiceNum and checks none of the inherited header.
        /// </summary>
        public string spoilCheck()
        {
            try
            {
                if (string.IsNullOrEmpty(invoiceCode))
                {
                    throw new Exception(string.Format("发票代码不能为空"));
                }
                if (string.IsNullOrEmpty(invoiceNum))
                {
                    throw new Exception(string.Format("发票号码不能为空"));
                }
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

    /// <summary>
    /// Invoice-making request whose translation leaves remarks untouched.
    /// </summary>
    public class MakerJson : FatherJson
    {
        /// <summary>
        /// This hides FatherJson.Explain rather than overriding it, and the same holds for
        /// deExplain below. Through a FatherJson-typed reference the base versions run and
        /// Base64-encode or decode remarks. Through a MakerJson reference only invoiceType changes.
        /// </summary>
        internal string Explain(string errMsg)
        {
            try
            {
                if (invoiceType != 0 && invoiceType != 1 && invoiceType != 2)
                {
                    Alritec.FTaxBase.Logger.LogAlways("开票类型不正确");
                    errMsg = "开票类型不正确";
                    return errMsg;
                }
                if (invoiceType == 0)
                {
                    invoiceType = 2;
                }
                else if (invoiceType == 1)
                {
                    invoiceType = 0;
                }
                else if (invoiceType == 2)
                {
                    invoiceType = 51;
                }
            }
            catch (Exception)
            {
                Alritec.FTaxBase.Logger.LogAlways("开票类型不正确");
                errMsg = "开票类型错误";
            }
            return errMsg;
        }
        /// <summary>
        /// Same reverse mapping as the base version. Values outside 0, 2 and 51 are left unchanged,
        /// and remarks is not decoded.
        /// </summary>
        internal void deExplain()
        {
            if (invoiceType == 0)
            {
                invoiceType = 1;
            }
            else if (invoiceType == 2)
            {
                invoiceType = 0;
            }
            else if (invoiceType == 51)
            {
                invoiceType = 2;
            }
        }
    }

    /// <summary>
    /// One invoice row. Every numeric field is a string that dataCheck parses and range-checks.
    /// </summary>
    public class ReceiptDetail
    {
        public string productName { get; set; }
        public string productTax { get; set; }
        public string model { get; set; }
        public string unit { get; set; }
        public string amount { get; set; }
        public string sum { get; set; }
        public string sumExTax { get; set; }
        public string price { get; set; }
        public string priceExTax { get; set; }
        public string taxRate { get; set; }
        public string taxAmount { get; set; }
        public string productCode { get; set; }
        public string taxSortCode { get; set; }
        public string taxSortName { get; set; }
        public string policies { get; set; }
        public string zeroRate { get; set; }
        public string specialManage { get; set; }
        /// <summary>
        /// An internal field, not a property, so code outside this assembly cannot set it.
        /// </summary>
        internal string fullProductName;
    }
    public class ReturnFatherJson
    {
        public int status { get; set; }
        public string message { get; set; }
        public string processTime { get; set; }
    }
    /// <summary>
    /// Upload request. Its seven declared fields can be merged from a second instance with the +
    /// operator.
    /// </summary>
    public class UpLoadJson: FatherJson
    {
        public string cipherText { get; set; }
        public string invoiceDate { get; set; }
        public string sign { get; set; }
        public string verifyCode { get; set; }
        public string invoiceCode { get; set; }
        public string invoiceNum { get; set; }
        public string cancelDate { get; set; }
        /// <summary>
        /// Fills each empty field of c1 from c2, except sign, which c2 overwrites whenever it is
        /// non-empty. The operator changes c1 itself and returns it, so after x = a + b, x and a
        /// are the same object. Inherited FatherJson fields are not merged. A null operand throws
        /// NullReferenceException.
        /// </summary>
        public static UpLoadJson operator+(UpLoadJson c1,UpLoadJson c2)
        {
            // This copies the reference only, so every assignment to c1 below also changes the
            // returned c3.
            UpLoadJson c3 = c1;
            if(string.IsNullOrEmpty(c1.cipherText ))
            {
                c1.cipherText = c2.cipherText;
            }
            if (string.IsNullOrEmpty(c1.invoiceDate))
            {
                c1.invoiceDate = c2.invoiceDate;
            }
            // The test is reversed from the other fields. For example, with c1.sign "A" and
            // c2.sign "B" the result is "B", but with c2.sign empty it stays "A".
            if (!string.IsNullOrEmpty(c2.sign))
            {
                c1.sign = c2.sign; 
            }
            if (string.IsNullOrEmpty(c1.verifyCode))
            {
                c1.verifyCode = c2.verifyCode;
            }
            if (string.IsNullOrEmpty(c1.invoiceCode))
            {
                c1.invoiceCode = c2.invoiceCode;
            }
            if (string.IsNullOrEmpty(c1.invoiceNum))
            {
                c1.invoiceNum = c2.invoiceNum;
            }
            if (string.IsNullOrEmpty(c1.cancelDate))
            {
                c1.cancelDate = c2.cancelDate;
            }
            return c3;
        }
    }

    /// <summary>
    /// Request naming a disk by diskCode along with seller and total fields. It does not derive
    /// from FatherJson.
    /// </summary>
    public class DiskJson
    {
        public int invoiceType { get; set; }
        public string diskCode { get; set; }
        public string sellTaxNo { get; set; }
        public string sellName { get; set; }
        public string sumPrice { get; set; }
    }

    /// <summary>
    /// Reply to a make request. These property names are kept exactly as they stand.
    /// </summary>
    public class  MakerReturnJson
    {
        public string KPRQ { get; set; }
        public string JYM { get; set; }
        public string FPMW { get; set; }
        /// <summary>
        /// Spelled invoice_code and invoice_no, unlike invoiceCode and invoiceNum elsewhere. Any
        /// mapping by member name treats them as different keys.
        /// </summary>
        public string invoice_code { get; set; }
        public string invoice_no { get; set; }
        public string sign { get; set; }
        public string invoiceRollId { get; set; }
    }
    public class SpoilReturnJson
    {
        /// <summary>
        /// cancelDate here is what UpLoadJson's + operator can take from a second instance when its
        /// own cancelDate is empty.
        /// </summary>
        public string cancelDate { get; set; }
        public string sign { get; set; }
    }
    public class UpLoadReturnJson
    {
        public string invoiceNum { get; set; }
        public string invoiceCode { get; set; }
    }

    public class DiskInfoJson {
        public string diskCode { get; set; }
        public string sellTaxNo { get; set; }
        public string sellTaxName { get; set; }
    }
    /// <summary>
    /// A standalone record of strings with no link to the invoice types.
    /// </summary>
    public class XPrinterJson
    {
        public string createdAt { get; set; }
        public string qrCode { get; set; }
        public string orderId { get; set; }
        public string actualAmount { get; set; }
        public string plateNumber { get; set; }
    }

    /// <summary>
    /// Repeats many FatherJson field names without inheriting from it, so fields added to
    /// FatherJson do not appear here. It adds the issued invoice's identifiers and the leftRight
    /// and upDown doubles.
    /// </summary>
    public class PrintJson
    {
        public int printThem { get; set; }
        public string productCodeVersion { get; set; }
        public string invoicePayee { get; set; }
        public string sellAddressTelephone { get; set; }
        public string sellBankAccount { get; set; }
        public string sellName { get; set; }
        public string sellTaxNo { get; set; }
        public string remarks { get; set; }
        public string invoiceChecker { get; set; }
        public string invoiceNum { get; set; }
        public string invoiceCode { get; set; }
        public int invoiceType { get; set; }
        public string buyAddressTelephone { get; set; }
        public string buyBankAccount { get; set; }
        public string buyName { get; set; }
        public string buyTaxNo { get; set; }
        public string sumPriceExTax { get; set; }
        public string sumPrice { get; set; }
        public string sumPriceTax { get; set; }
        public string invoiceOperator { get; set; }
        public string cipherText { get; set; }
        public string verifyCode { get; set; }
        public string sign { get; set; }
        public string invoiceDate { get; set; }
        public double leftRight { get; set; }
        public double upDown { get; set; }
        public List<ReceiptDetail> details { get; set; }
        public int printType { get; set; }
    }
    /// <summary>
    /// Named printer entry holding two pairs of offsets. Nothing here relates the pairs to each
    /// other.
    /// </summary>
    public class PrintData
    {
        public string printName { get; set; }
        public double leftRight { get; set; }
        public double upDown { get; set; }
        public double leftRightEx { get; set; }
        public double upDownEx { get; set; }
    }
    /// <summary>
    /// Pairs two printer name strings with a list of per-printer offset entries.
    /// </summary>
    public class PrintManagerJson
    {
        public string printer { get; set; }
        public string listPrinter { get; set; }
        public List<PrintData> printData { get; set; }
    }
    /// <summary>
    /// Groups invoice rolls under one disk string with an integer status.
    /// </summary>
    public class InvoiceRollGroup
    {
        public string disk { get; set; }
        public int status { get; set; }
        public List<InvoiceRoll> iInvoiceRollsList { get; set; }
    }
    /// <summary>
    /// One roll of invoice numbers. The quantities and invoice numbers are strings, while
    /// invoiceType is an int like FatherJson's.
    /// </summary>
    public class InvoiceRoll
    {
        public string buyDate { get; set; }
        public string availableQuantity { get; set; }
        public string buyQuantity { get; set; }
        public string lastInvoiceNum { get; set; }
        public string firstInvoiceNum { get; set; }
        public string invoiceCode { get; set; }
        public int invoiceType { get; set; }
    }
}
