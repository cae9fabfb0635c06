using System;

namespace b
{
    /// <summary>
    /// The call a host prints with: the JSON of a print request (with the offsets leftRight and
    /// upDown) goes to the receipt printer when it carries a plate number, to the sales list
    /// printer when its printType is 1, and to the VAT invoice printer otherwise.
    /// </summary>
    public static class PrintEntry
    {
        /// <summary>print's result (0 when the page went to the printer), or -1 with the reason.</summary>
        public static unsafe int Print(string json, out string errorMessage)
        {
            Json.Value root;
            try
            {
                root = Json.Value.Parse(json);
            }
            catch (Exception e)
            {
                errorMessage = "打印数据格式错误：" + e.Message;
                return -1;
            }
            Printer printer;
            if (!root.get("plateNumber").isNull())
                printer = new Xprinter();
            else if (root.get("printType").asInt() == 1)
                printer = new DetailPrinter();
            else
                printer = new InvoicePrinter();
            int result;
            try
            {
                printer.setPosition((float)root.get("leftRight").asDouble(), (float)root.get("upDown").asDouble());
                result = printer.ser(&root);
                if (result == 0)
                    result = printer.print();
                errorMessage = (string)printer.GetType().GetMethod("getErrorMessage").Invoke(printer, null);
            }
            catch (Exception e)
            {
                errorMessage = "打印失败：" + e.Message;
                result = -1;
            }
            finally
            {
                root.Free();
            }
            return result;
        }
    }
}
