/*
 * Shared helpers: closing the tax-card device, format checks on strings, joining two JSON object
 * texts, building full product names, and arithmetic on numbers carried as strings. Decimal and
 * uint parsing use the current culture and throw FormatException or OverflowException on bad
 * input. Rounding is always away from zero, so 2.345 to two places is 2.35 rather than 2.34.
 */
using System;
using System.Collections.Generic;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;


namespace ClassLibrary1
{
    public class Toolclass
    {
        /*****关闭税控*****/
        public static void closeTaxCard()
        {
            try
            {
                // A fresh disk-type instance is created only to close the device. Any exception
                // from creation or closing is swallowed.
                TaxCard _taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                _taxCard.CloseDevice();
            }
            catch (Exception e) { 
            
            }
        }

        //以下是接口协议所使用的方法

        internal static bool whiteSpaceCheck(string str)
        {
            // Only the space character counts, and only at either end: " a" and "a " are true, "a
            // b" and "\ta" are false, and null or empty is false.
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            if (str.IndexOf(' ') == 0)
            {
                return true;
            }
            if (str.LastIndexOf(' ') == str.Length - 1)
            {
                return true;
            }
            return false;
        }

        internal static bool dateCheck(string str)
        {
            try
            {
                // Only the exact 14-digit yyyyMMddHHmmss form passes; separators or a different
                // length return false.
                DateTime.ParseExact(str, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static string dateCompress(string str)
        {
            // Accepts anything DateTime.Parse reads under the current culture and outputs the
            // 14-digit form. Unparseable text throws FormatException.
            DateTime dt = DateTime.Parse(str);
            return dt.ToString("yyyyMMddHHmmss");
        }

        internal static string dateDeCompress(string str)
        {
            // The reverse of dateCompress, but the output uses the current culture's default
            // date-time format, so its shape varies by machine.
            DateTime dt = DateTime.ParseExact(str, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
            return dt.ToString();
        }

        //字符相加
        public static string jsonCombine(string json1, string json2)
        {
            if (String.IsNullOrWhiteSpace(json1) && String.IsNullOrWhiteSpace(json2))
            {
                return "";
            }
            if (String.IsNullOrWhiteSpace(json1))
            {
                return json2;
            }
            if (String.IsNullOrWhiteSpace(json2))
            {
                return json1;
            }

            // Drops trailing characters from json1 until it ends in '}'. If there is no '}', the
            // string empties and the index exception ends the loop.
            while (true)
            {
                try
                {
                    if (json1[json1.Length - 1] != '}')
                    {
                        json1 = json1.Remove(json1.Length - 1);
                    }
                    else
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }

            // Drops leading characters from json2 until it starts with '{', stopping the same way
            // when none is found.
            while (true)
            {
                try
                {
                    if (json2[0] != '{')
                    {
                        json2 = json2.Remove(0, 1);
                    }
                    else
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }

            string result = json1 + json2;
            // Every "}{" is replaced, including any inside string values. {"a":1} plus {"b":2}
            // becomes {"a":1,"b":2}.
            result = result.Replace("}{", ",");
            return result;
        }

        //下面的方法用于组装一般接口中的商品名称，从rd.productname变为宏观税种“+”+细分类”+“+ 商品名
        internal static List<ReceiptDetail> setFullProductNames(List<ReceiptDetail> lrd)
        {
            foreach (ReceiptDetail rd in lrd)
            {
                // Mutates the same list it returns. A null taxSortName yields "**" followed by the
                // product name.
                rd.fullProductName = "*" + rd.taxSortName + "*" + rd.productName;
            }
            return lrd;
        }
        //下面方法用于数字的转型，主要是金额相关的数值计算使用。因为涉及到数值显示的精度问题，推荐使用这些数值模式
        internal static decimal strtodec(string str)
        {
            return Decimal.Parse(str);
        }

        public static string createzero(string value, int digits)
        {
            decimal num = Decimal.Parse(value);
            // Pads or rounds to exactly digits places: ("2", 2) gives "2.00" and ("2.345", 2)
            // gives "2.35".
            return Decimal.Round(num, digits, MidpointRounding.AwayFromZero).ToString("f" + digits);

        }
        public static string multiply(string left, string right, int digits)
        {
            decimal num = Decimal.Parse(left);
            decimal y = Decimal.Parse(right);
            // Rounds the product: "3" times "1.005" is 3.015, which gives "3.02" at two digits.
            return Decimal.Round(Decimal.Multiply(num, y), digits, MidpointRounding.AwayFromZero).ToString("f" + digits);

        }

        public static string multiply(string left, string right)
        {
            decimal num = Decimal.Parse(left);
            decimal y = Decimal.Parse(right);
            // No rounding, so the result keeps the combined scale: "1.5" times "2.25" gives
            // "3.375".
            return Decimal.Multiply(num, y).ToString();

        }

        public static string divide(string left, string right, int digits)
        {
            decimal num = Decimal.Parse(left);
            decimal y = Decimal.Parse(right);
            // ("10", "3", 2) gives "3.33". A zero divisor throws DivideByZeroException.
            return Decimal.Round(Decimal.Divide(num, y), digits, MidpointRounding.AwayFromZero).ToString("f" + digits);
        }

        public static bool span(string min, string max, string target)
        {
            // Inclusive on both ends: ("1", "10", "10") is true. Negative or non-digit input
            // throws during parsing.
            uint gmin = uint.Parse(min), gmax = uint.Parse(max), gtarget = uint.Parse(target);
            if ((gtarget >= gmin) && (gtarget <= gmax))
            {
                return true;
            }
            return false;
        }

        public static string uintplus(string str1, string str2)
        {
            uint a = uint.Parse(str1), b = uint.Parse(str2);
            // In the default unchecked context a sum past 4294967295 wraps around, so "4294967295"
            // plus "1" gives "0".
            return (a + b).ToString();
        }
        public static string uintminus(string str1, string str2)
        {
            uint a = uint.Parse(str1), b = uint.Parse(str2);
            // Widening to long lets a smaller minuend go negative: "3" minus "5" gives "-2" rather
            // than a wrapped uint.
            return ((long)a - b).ToString();
        }

        public static string numtrans(string str,int n)
        {
            Decimal dec = Decimal.Parse(str);
            return (Decimal.Round(dec, n, MidpointRounding.AwayFromZero)).ToString("f" +n);
        }

        //省略小数截取长度大于n的字符
        internal static string trimRound(string value, int digits)
        {

            // Strips trailing zeros after the point, and the point itself if nothing remains, then
            // rounds without padding. "1.2350" with 2 digits becomes "1.235" and then "1.24";
            // "5.000" becomes "5". Text without '.' is left as is.
            int i;
            if (value.IndexOf('.') >= 0)
            {
                for (i = value.Length - 1; i >= 0; i--)
                {
                    if (value[i] == '.')
                    {
                        value = value.Remove(i);
                        break;
                    }

                    if (value[i] != '0')
                    {
                        break;
                    }

                    value = value.Remove(i);
                }
            }

            Decimal dec = Decimal.Parse(value);
            return (Decimal.Round(dec, digits, MidpointRounding.AwayFromZero)).ToString();
        }

        //除法
        public static string divide(string left, string right)
        {
            decimal num = Decimal.Parse(left);
            decimal y = Decimal.Parse(right);
            // Unrounded, so "1" divided by "3" gives 28 decimal places.
            return Decimal.Divide(num, y).ToString();
        }

        //加法
        public static string add(string left, string right)
        {
            decimal num = Decimal.Parse(left);
            decimal y = Decimal.Parse(right);
            // The result keeps the larger scale of the two inputs: "1.10" plus "2" gives "3.10".
            return Decimal.Add(num, y).ToString();
        }

        //减法
        public static string minus(string left, string right)
        {
            decimal num = Decimal.Parse(left);
            decimal y = Decimal.Parse(right);
            return Decimal.Subtract(num, y).ToString();
        }

        //四舍五入保留长度为digits
        public static string roundFixed(string value, int digits)
        {
            decimal num = Decimal.Parse(value);
            // Behaves like createzero and numtrans: round away from zero, then print exactly
            // digits places.
            return (Decimal.Round(num, digits, MidpointRounding.AwayFromZero)).ToString("f" + digits);
        }


    }
}
