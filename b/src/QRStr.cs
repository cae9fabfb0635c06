/*
 * Builds the comma-separated text for an invoice QR code with a 16-bit check value. GetContent
 * joins a fixed "01" with fpzl, fpdm, fphm, je and kprq, and adds jym only when fpzl is "04" or
 * "10". It then appends the hex check of everything so far and a final comma. GetCRC encodes the
 * text as GB18030 and formats GetCRCValue's result.
 */
using System;
using System.Text;

class QRStr
{
    public static string GetContent(string fpzl, string fpdm, string fphm, string je, string kprq, string jym)
    {
        string qrstr = "01,";

        qrstr += (fpzl + ",");

        qrstr += (fpdm + ",");

        qrstr += (fphm + ",");

        qrstr += (je + ",");

        qrstr += (kprq + ",");

        // Other fpzl values still get an empty field here, so the number of fields stays the same.
        if (fpzl.Equals("04") || fpzl.Equals("10"))
            qrstr += (jym + ",");
        else
            qrstr += (",");

        return (qrstr + GetCRC(qrstr) + ",");
    }

    public static string GetCRC(string s)
    {
        // A failure (no GB18030, no text) goes to the caller rather than into the QR content.
        int iCRC_Accum = GetCRCValue(Encoding.GetEncoding("GB18030").GetBytes(s));
        // Hex digits are built from the low end, in upper case, with no leading zeros. So 0x00FF
        // gives "FF", and a value of 0 gives an empty string.
        string CRCStr = "";
        while (iCRC_Accum > 0)
        {
            int i = iCRC_Accum % 16;
            if (i < 10)
                CRCStr =i + CRCStr ;
            else if (i == 10)
                CRCStr = "A" + CRCStr;
            else if (i == 11)
                CRCStr = "B" + CRCStr;
            else if (i == 12)
                CRCStr = "C" + CRCStr;
            else if (i == 13)
                CRCStr = "D" + CRCStr;
            else if (i == 14)
                CRCStr = "E" + CRCStr;
            else if (i == 15)
                CRCStr = "F" + CRCStr;
            iCRC_Accum = iCRC_Accum / 16;
        }

        return CRCStr;
    }
    /// <summary>
    /// 生成校验码
    /// </summary>
    /// <param name="crc_data">需要生成的校验码字符串字节数组</param>
    /// <returns>校验码</returns>
    public static int GetCRCValue(byte[] crc_data)
    {
        byte chr2;
        byte chr1;
        int length = crc_data.Length;
        byte[] b = new byte[length + 2];
        crc_data.CopyTo(b, 0);
        chr1 = b[0];
        int next = 2;
        chr2 = b[1];
        b[length] = 0;
        b[length + 1] = 0;
        length--;
        while (length >= 0)
        {
            byte chr3 = b[next++];
            for (uint j = 8; j > 0; j--)
            {
                if ((chr1 & 0x80) != 0)
                {
                    chr1 = (byte)(chr1 << 1);
                    if ((chr2 & 0x80) != 0)
                    {
                        chr1 = (byte)(chr1 | 1);
                    }
                    chr2 = (byte)(chr2 << 1);
                    if ((chr3 & 0x80) != 0)
                    {
                        chr2 = (byte)(chr2 | 1);
                    }
                    chr3 = (byte)(chr3 << 1);
                    chr1 = (byte)(chr1 ^ 0x80);
                    chr2 = (byte)(chr2 ^ 5);
                }
                else
                {
                    chr1 = (byte)(chr1 << 1);
                    if ((chr2 & 0x80) != 0)
                    {
                        chr1 = (byte)(chr1 | 1);
                    }
                    chr2 = (byte)(chr2 << 1);
                    if ((chr3 & 0x80) != 0)
                    {
                        chr2 = (byte)(chr2 | 1);
                    }
                    chr3 = (byte)(chr3 << 1);
                }
            }
            length--;
        }
        return ((chr1 << 8) | chr2) & 0xffff;
    }
}
