/*
 * Static helpers for invoice data. They map numeric type codes to the FPLX and InvoiceType enums
 * and map FPLX to one-letter codes. They check integers, amounts, tax rates, tax codes and
 * identity-card numbers, pad and format invoice numbers, and measure double-byte length. They also
 * serialize objects to XML and wrap a Base64 decryption. The helpers share no state.
 * ParseInvoiceKind throws on an unknown code, while ParseInvoiceType falls back to special.
 */
namespace ClassLibrary1
{
    using Alritec.Framework.Plugin.Core;
    using Alritec.Framework.Plugin.Core.Crypto;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.FTaxBase;
    using Alritec.Fwkp.BusinessObject;
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Serialization;

    internal class InvoiceUtil
    {
        /// <summary>
        /// Accepts only "0", "2", "11", "12", "41", "42" and "51". Any other text, including "1"
        /// and null, throws, unlike ParseInvoiceType.
        /// </summary>
        public static FPLX ParseInvoiceKind(string value)
        {
            FPLX kind;
            if ("0".Equals(value))
            {
                return FPLX.FPLX_CZSSPFP;
            }
            if ("2".Equals(value))
            {
                kind = FPLX.FPLX_ZYFP;
            }
            else if ("11".Equals(value))
            {
                kind = FPLX.FPLX_PTFP;
            }
            else if ("12".Equals(value))
            {
                kind = FPLX.FPLX_ZYFPDZSDP;
            }
            else if ("41".Equals(value))
            {
                kind = FPLX.FPLX_DZSFP;
            }
            else if ("42".Equals(value))
            {
                kind = FPLX.FPLX_JSFP;
            }
            else
            {
                if (!"51".Equals(value))
                {
                    throw new Exception("发票类型错误");
                }
                kind = FPLX.FPLX_QDHZFP;
            }
            return kind;
        }

        /// <summary>
        /// The &lt;= comparisons split the enum into three groups by underlying value. A kind that
        /// matches none of the six cases returns "s", the same code as FPLX_CZSSPFP.
        /// </summary>
        public static string GetInvoiceKindCode(FPLX kind)
        {
            if (kind <= FPLX.FPLX_PTFP)
            {
                if (kind == FPLX.FPLX_CZSSPFP)
                {
                    return "s";
                }
                if (kind == FPLX.FPLX_ZYFP)
                {
                    return "c";
                }
                if (kind == FPLX.FPLX_PTFP)
                {
                    return "f";
                }
            }
            else if (kind <= FPLX.FPLX_DZSFP)
            {
                if (kind == FPLX.FPLX_ZYFPDZSDP)
                {
                    return "j";
                }
                if (kind == FPLX.FPLX_DZSFP)
                {
                    return "q";
                }
            }
            else
            {
                if (kind == FPLX.FPLX_JSFP)
                {
                    return "e";
                }
                if (kind == FPLX.FPLX_QDHZFP)
                {
                    return "p";
                }
            }
            return "s";
        }

        /// <summary>
        /// Unknown or null codes fall back to special, the same result as "0".
        /// </summary>
        public static Alritec.FTaxBase.InvoiceType ParseInvoiceType(string value)
        {
            if ("0".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.special;
            }
            if ("1".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.Special_Machine;
            }
            if ("2".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.common;
            }
            if ("11".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.transportation;
            }
            if ("12".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.vehiclesales;
            }
            if ("41".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.volticket;
            }
            if ("42".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.secondhandcar;
            }
            if ("51".Equals(value))
            {
                return Alritec.FTaxBase.InvoiceType.Electronic;
            }
            return Alritec.FTaxBase.InvoiceType.special;
        }

        public static string SerializeToXml<T>(T item)
        {
            string xml;
            using (StringWriter writer = new StringWriter())
            {
                item.GetType();
                // Serializes with the runtime type of item, so a derived object keeps its own
                // members. A null item throws.
                new XmlSerializer(item.GetType()).Serialize(writer, item);
                writer.Close();
                xml = writer.ToString();
            }
            return xml;
        }

        /// <summary>
        /// Convert.ToInt32 turns null into 0, so null counts as an integer. Text that is not a
        /// number, or is out of Int32 range, returns true.
        /// </summary>
        public static bool IsNotInteger(string value)
        {
            try
            {
                Convert.ToInt32(value);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Commas are removed first, so "1,234.50" counts as a number. Parsing uses the current
        /// culture. A null value throws inside the try and returns true.
        /// </summary>
        public static bool IsNotNumber(string value)
        {
            bool result;
            try
            {
                if (value.Contains(","))
                {
                    Convert.ToDouble(value.Replace(",", ""));
                    result = false;
                }
                else
                {
                    Convert.ToDouble(value);
                    result = false;
                }
            }
            catch
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Compares exact strings, so "0.1" or "0.060" count as invalid even though their numeric
        /// value is listed.
        /// </summary>
        public static bool IsInvalidTaxRate(string value)
        {
            try
            {
                return (((((!"0.17".Equals(value) && !"0.16".Equals(value)) && (!"0.13".Equals(value) && !"0.11".Equals(value))) && ((!"0.10".Equals(value) && !"0.06".Equals(value)) && (!"0.05".Equals(value) && !"0.03".Equals(value)))) && !"0.00".Equals(value)) && !"0".Equals(value));
            }
            catch
            {
                return false;
            }
        }

        public static string GetNodeText(XmlNode node)
        {
            if (node == null)
            {
                return "";
            }
            return node.InnerText.Trim();
        }

        /// <summary>
        /// 0x13 is 19. For example, "1234" gains fifteen zeros. Null, empty, or already long values
        /// come back unchanged.
        /// </summary>
        public static string PadRightToNineteen(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (value.Length >= 0x13)
            {
                return value;
            }
            int length = value.Length;
            for (int i = 0; i < (0x13 - length); i++)
            {
                value = value + "0";
            }
            return value;
        }

        /// <summary>
        /// Null or empty counts as valid. Any other value must be 15 to 20 characters, all digits
        /// or upper-case letters.
        /// </summary>
        public static bool IsValidTaxCode(string value)
        {
            return (string.IsNullOrEmpty(value) || ((Regex.IsMatch(value, "^[0-9A-Z]+$") && (value.Length >= 15)) && (value.Length <= 20)));
        }

        public static bool IsValidIdCardNumber(string value)
        {
            long number = 0L;
            // The first 17 characters must parse as a number of at least 10^16, which means 17
            // digits with a nonzero lead. Shorter input fails here, and null input throws.
            if (value.Length < 0x12 || !long.TryParse(value.Remove(0x11), out number) || (number < Math.Pow(10.0, 16.0)))
            {
                return false;
            }
            // Treating x or X as 0 means only a check character of x can be non-numeric.
            if (!long.TryParse(value.Replace('x', '0').Replace('X', '0'), out number))
            {
                return false;
            }
            // The first two characters must occur in this x-separated list. Since the input is all
            // digits by now, only whole listed pairs can match.
            if ("11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91".IndexOf(value.Remove(2)) == -1)
            {
                return false;
            }
            DateTime result = new DateTime();
            // Characters 6 to 13 are read as a date by inserting hyphens. "19900101" becomes
            // "199001-01" and then "1990-01-01", and parsing follows the current culture.
            if (!DateTime.TryParse(value.Substring(6, 8).Insert(6, "-").Insert(4, "-"), out result))
            {
                return false;
            }
            string[] checkCodes = "1,0,x,9,8,7,6,5,4,3,2".Split(new char[] { ',' });
            string[] weights = "7,9,10,5,8,4,2,1,6,3,7,9,10,5,8,4,2".Split(new char[] { ',' });
            char[] digits = value.Remove(0x11).ToCharArray();
            int sum = 0;
            // Each of the first 17 digits is multiplied by its weight and the products are summed.
            for (int i = 0; i < 0x11; i++)
            {
                sum += int.Parse(weights[i]) * int.Parse(digits[i].ToString());
            }
            int remainder = -1;
            // The remainder modulo 11 picks the expected check character, which is compared in
            // lower case with character 17. For example, a sum of 150 leaves 7, giving "5".
            Math.DivRem(sum, 11, out remainder);
            return (checkCodes[remainder] == value.Substring(0x11, 1).ToLower());
        }

        /// <summary>
        /// Removes every trailing zero, including zeros in whole numbers: "12.500" becomes "12.5",
        /// "100" becomes "1", and "000" becomes "". Null throws.
        /// </summary>
        public static string TrimTrailingZeros(string value)
        {
            while ((value.Length > 0) && "0".Equals(value.Substring(value.Length - 1, 1)))
            {
                value = value.Substring(0, value.Length - 1);
            }
            return value;
        }

        /// <summary>
        /// Counts any character above 0x7F as two bytes and ASCII as one, so "A发票" gives 1 + 2 + 2
        /// = 5.
        /// </summary>
        public static int GetByteLength(string value)
        {
            if (value.Length == 0)
            {
                return 0;
            }
            int length = 0;
            foreach (char c in value)
            {
                if (c > 0x7f)
                {
                    length += 2;
                }
                else
                {
                    length++;
                }
            }
            return length;
        }

        public static string GetInnerVersion()
        {
            return ProductName.innerVersion;
        }

        /// <summary>
        /// Null, or text that does not parse (TryParse leaves 0), gives "00000000". Surrounding
        /// spaces are trimmed, so " 123 " gives "00000123".
        /// </summary>
        public static string FormatInvoiceNumberText(string value)
        {
            try
            {
                if (value == null)
                {
                    return new string('0', 8);
                }
                value = value.Trim();
                int number = 0;
                int.TryParse(value, out number);
                return FormatInvoiceNumber(number);
            }
            catch (Exception)
            {
                return new string('0', 8);
            }
        }

        public static string FormatInvoiceNumber(int number)
        {
            try
            {
                // 0x5f5e0ff is 99,999,999, the largest eight-digit value. Out-of-range or negative
                // numbers become 0, so the result always has eight digits.
                if ((number > 0x5f5e0ff) || (number < 0))
                {
                    number = 0;
                }
                return string.Format("{0:00000000}", number);
            }
            catch (Exception)
            {
                return new string('0', 8);
            }
        }

        public static string Decrypt(string value)
        {
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            // Builds a token by encrypting the elapsed-seconds text, formatted to one decimal, and
            // passes it to AES_Crypt.Decrypt together with the value.
            byte[] data = ToolUtil.GetBytes((DateTime.Now - new DateTime(0x7dd, 9, 10, 8, 0x22, 30)).TotalSeconds.ToString("F1"));
            byte[] token = AES_Crypt.Encrypt(data, new byte[32], new byte[16]);
            try
            {
                // Any failure, including input that is not Base64, returns the original text
                // unchanged.
                return ToolUtil.GetString(AES_Crypt.Decrypt(Convert.FromBase64String(value), key, iv, token));
            }
            catch
            {
                return value;
            }
        }
    }
}
