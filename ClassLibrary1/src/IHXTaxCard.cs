using System;

namespace ClassLibrary1
{
    /// <summary>
    /// Base for device wrappers; getVersion returns version66, "1.0" unless a subclass changes it.
    /// </summary>
    public abstract class IHXTaxCard
    {
        protected string version66 = "1.0";
        public abstract int IxMakeInvoice(String jsonInvoiceStr, int RedFlag);//开具蓝票红票
        public abstract int IxInvalidInvoice(String jsonInvoiceStr);//作废
        public abstract int IxUploadInvoice(String jsonStr1, String jsonStr2, String pack);//上传
        public abstract String getReturnStr(int n);
        public abstract String IxCheckGeneralData(String jsonInvoiceStr, String method);//通用校验
        public abstract String IxCheckDiskData(String jsonInvoiceStr);//校验税控盘金额
        public String getVersion()
        {
            return version66;
        }
        public abstract void IxQuit();
    }
}
