/*
 * Extends a byte buffer with a count byte and then a four-byte big-endian index for each entry of
 * a semicolon-separated serial list, writing zero for every index. AppendAddressIndexes copies the
 * input and grows the copy through Concat, and Reverse puts each integer into the byte order that
 * is written.
 */
namespace ClassLibrary1
{
    using Alritec.FTaxBase;
    using System;

    internal class InvoiceIndexAssembler
    {
        public byte[] AppendAddressIndexes(byte[] data, string serialNumbers)
        {
            // When serialNumbers is null or empty, or data is empty, the method returns this
            // zero-filled array of data's length rather than a copy of data.
            byte[] buffer = new byte[data.Length];
            if (!string.IsNullOrEmpty(serialNumbers) && (data.Length >= 1))
            {
                // The appended "#" leaves the entry count unchanged, because Split on ';' gives
                // one entry per separator plus one: "a,b;c,d" gives two entries.
                serialNumbers = serialNumbers + "#";
                try
                {
                    data.CopyTo(buffer, 0);
                    string[] entries = serialNumbers.Split(new char[] { ';' });
                    if ((entries == null) || (entries.Length < 1))
                    {
                        Logger.LogAlways("(发票下载)组装地址索引号异常：受理序列号为空");
                        return buffer;
                    }
                    // The count is a single byte, so more than 255 entries makes Convert.ToByte
                    // throw, and the catch then returns the original data. Example: 10 input bytes
                    // and two entries give 10 + 1 + 2×4 = 19 bytes.
                    buffer = this.Concat(buffer, new byte[] { Convert.ToByte(entries.Length) });
                    for (int i = 0; i < entries.Length; i++)
                    {
                        string[] parts = entries[i].Split(new char[] { ',' });
                        if ((parts != null) && (parts.Length > 0))
                        {
                            Logger.Log("组装密文无地址索引号--补0:fpdm:" + parts[0] + "   fphm:" + (parts.Length > 1 ? parts[1] : ""));
                            string index = "0";
                            byte[] indexBytes = BitConverter.GetBytes(Convert.ToInt32(index));
                            // BitConverter uses machine byte order, so reversing gives big-endian
                            // output on little-endian hosts.
                            indexBytes = this.Reverse(indexBytes);
                            buffer = this.Concat(buffer, indexBytes);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogAlways("(发票下载)组装地址索引号异常：" + exception.ToString());
                    buffer = data;
                }
                return buffer;
            }
            Logger.LogAlways("(发票下载)组装地址索引号异常：受理序列号为空");
            return buffer;
        }

        /// <summary>
        /// Returns a new array and leaves both inputs unchanged.
        /// </summary>
        private byte[] Concat(byte[] first, byte[] second)
        {
            byte[] buffer = new byte[first.Length + second.Length];
            try
            {
                first.CopyTo(buffer, 0);
                second.CopyTo(buffer, first.Length);
            }
            catch (Exception exception)
            {
                Logger.LogAlways(exception.ToString());
            }
            return buffer;
        }

        private byte[] Reverse(byte[] source)
        {
            byte[] buffer = new byte[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                buffer[i] = source[(source.Length - i) - 1];
            }
            return buffer;
        }
    }
}
