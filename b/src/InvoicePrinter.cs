/*
 * Prints an invoice in blue 9-point text at fixed positions, with helpers that shape each value
 * before drawing. print creates the brush, pen, font and a right-aligned StringFormat, hooks
 * OnPrintPage and runs the job. Positions are EP times a layout value, passed through getPoint,
 * which adds the offset that setPosition accumulates. Text width is judged by byte count in the
 * system default encoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Printing;
using System.Drawing;

partial class InvoicePrinter : Printer
{
    float xfix, yfix;
    float EP;

    PrintJson printobj;
    PrintDocument pd;
    SolidBrush brush;
    Pen pen;
    Font font;
    StringFormat right;
    String ErrorMessage;

    private PointF getPoint(float x, float y)
    {
        return new PointF(xfix + x, yfix + y);
    }
    /// <summary>
    /// Picks 9, 7 or 5 point by byte length: below change1 gives 9, below change2 gives 7,
    /// otherwise 5. With change1 = 20 and change2 = 40, a 25-byte string gets 7.
    /// </summary>
    private static float getSize(string str, int change1, int change2, int row)
    {
        int length = Encoding.Default.GetBytes(str).Length;
        if (length < change1)
            return 9;
        else if (length < change2)
            return 7;
        else return 5;
    }
    private static float getSize(string str)
    {
        int length = Encoding.Default.GetBytes(str).Length;
        if (length < 50)
            return 9;
        else if (length < 70)
            return 7;
        else return 5;
    }
    private static string formatAmount(string str)
    {
        double num = Convert.ToDouble(str);
        if (num >= 0)
            return num.ToString("0.00");
        else
        {
            num *= -1;
            return num.ToString("0.00") + "-";
        }
    }
    /// <summary>
    /// Splits text into chunks of at most num bytes. When a chunk would end on the first half of a
    /// double-byte character, that byte is carried over to start the next chunk. A non-empty
    /// remainder is appended, and empty input gives one empty string.
    /// </summary>
    private static List<string> getLineList(string str, int num)
    {
        List<byte> bytes = new List<byte>(Encoding.Default.GetBytes(str));
        List<byte> line = new List<byte>();
        List<string> lines = new List<string>();

        int flag = 1;
        for (int i = 0; i < bytes.Count; ++i)
        {
            line.Add(bytes[i]);
            // A byte above 128 at a character's start is a lead byte; the byte after it ends the
            // character, whatever its value.
            if (flag < 0 || bytes[i] > 128)
                flag = -flag;
            if (line.Count == num)
            {
                if (flag > 0)
                {
                    lines.Add(Encoding.Default.GetString(line.ToArray()));
                    line.Clear();
                }
                else
                {
                    // Worked example with num = 2 and bytes 0x41, 0xB0, 0xA1. After the second
                    // byte the chunk is full, but 0xB0 is a lead byte. It is dropped and the
                    // one-byte chunk is emitted. 0xB0 then starts the next chunk, and the trail
                    // byte completes it.
                    line.RemoveAt(line.Count - 1);
                    lines.Add(Encoding.Default.GetString(line.ToArray()));
                    line.Clear();
                    line.Add(bytes[i]);
                }
            }
        }
        if (line.Count > 0 || lines.Count == 0)
            lines.Add(Encoding.Default.GetString(line.ToArray()));
        return lines;
    }
    /// <summary>
    /// Spells an amount string in Chinese capital numerals with 圆, 角 and 分 units, with 负 in front
    /// when the input starts with a minus. Digits are read from the right and each gets a unit by
    /// its position, so the input must have at most two digits after the point. The Replace chain
    /// then merges zero runs and drops units that follow zeros.
    /// </summary>
    private static string MoneyToUpper(string LowerMoney)
    {
        bool IsNegative = false; // 是否是负数
        if (LowerMoney.Trim().Substring(0, 1) == "-")
        {
            // 是负数则先转为正数
            LowerMoney = LowerMoney.Trim().Remove(0, 1);
            IsNegative = true;
        }
        string strLower = null;
        string strUpart = null;
        string strUpper = "";
        int iTemp = 0;
        // "12.5" becomes "12.50" and "12" becomes "12.00", so the point sits third from the right
        // and position 3 maps to 圆.
        if (LowerMoney.IndexOf(".") > 0)
        {
            if (LowerMoney.IndexOf(".") == LowerMoney.Length - 2)
            {
                LowerMoney = LowerMoney + "0";
            }
        }
        else
        {
            LowerMoney = LowerMoney + ".00";
        }
        strLower = LowerMoney;
        iTemp = 1;
        strUpper = "";
        while (iTemp <= strLower.Length)
        {
            switch (strLower.Substring(strLower.Length - iTemp, 1))
            {
                case ".":
                    strUpart = "圆";
                    break;
                case "0":
                    strUpart = "零";
                    break;
                case "1":
                    strUpart = "壹";
                    break;
                case "2":
                    strUpart = "贰";
                    break;
                case "3":
                    strUpart = "叁";
                    break;
                case "4":
                    strUpart = "肆";
                    break;
                case "5":
                    strUpart = "伍";
                    break;
                case "6":
                    strUpart = "陆";
                    break;
                case "7":
                    strUpart = "柒";
                    break;
                case "8":
                    strUpart = "捌";
                    break;
                case "9":
                    strUpart = "玖";
                    break;
            }
            // Position 1 is 分, 2 is 角, 3 is the point, 4 is the units digit with no unit. Then 拾,
            // 佰, 仟 repeat, with 万 at 8, 亿 at 12 and 万 again at 16.
            switch (iTemp)
            {
                case 1:
                    strUpart = strUpart + "分";
                    break;
                case 2:
                    strUpart = strUpart + "角";
                    break;
                case 3:
                    strUpart = strUpart + "";
                    break;
                case 4:
                    strUpart = strUpart + "";
                    break;
                case 5:
                    strUpart = strUpart + "拾";
                    break;
                case 6:
                    strUpart = strUpart + "佰";
                    break;
                case 7:
                    strUpart = strUpart + "仟";
                    break;
                case 8:
                    strUpart = strUpart + "万";
                    break;
                case 9:
                    strUpart = strUpart + "拾";
                    break;
                case 10:
                    strUpart = strUpart + "佰";
                    break;
                case 11:
                    strUpart = strUpart + "仟";
                    break;
                case 12:
                    strUpart = strUpart + "亿";
                    break;
                case 13:
                    strUpart = strUpart + "拾";
                    break;
                case 14:
                    strUpart = strUpart + "佰";
                    break;
                case 15:
                    strUpart = strUpart + "仟";
                    break;
                case 16:
                    strUpart = strUpart + "万";
                    break;
                default:
                    strUpart = strUpart + "";
                    break;
            }
            strUpper = strUpart + strUpper;
            iTemp = iTemp + 1;
        }
        // Trace for "105": the loop gives 壹佰零拾伍圆零角零分. Then 零拾 becomes 零 and 零角零分 becomes 整,
        // leaving 壹佰零伍圆整.
        strUpper = strUpper.Replace("零拾", "零");
        strUpper = strUpper.Replace("零佰", "零");
        strUpper = strUpper.Replace("零仟", "零");
        strUpper = strUpper.Replace("零零零", "零");
        strUpper = strUpper.Replace("零零", "零");
        strUpper = strUpper.Replace("零角零分", "整");
        strUpper = strUpper.Replace("零分", "整");
        strUpper = strUpper.Replace("零角", "零");
        strUpper = strUpper.Replace("零亿零万零圆", "亿圆");
        strUpper = strUpper.Replace("亿零万零圆", "亿圆");
        strUpper = strUpper.Replace("零亿零万", "亿");
        strUpper = strUpper.Replace("零万零圆", "万圆");
        strUpper = strUpper.Replace("零亿", "亿");
        strUpper = strUpper.Replace("零万", "万");
        strUpper = strUpper.Replace("零圆", "圆");
        strUpper = strUpper.Replace("零零", "零");

        // 对壹圆以下的金额的处理
        if (strUpper.Substring(0, 1) == "圆")
        {
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "零")
        {
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "角")
        {
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "分")
        {
            strUpper = strUpper.Substring(1, strUpper.Length - 1);
        }
        if (strUpper.Substring(0, 1) == "整")
        {
            strUpper = "零圆整";
        }
        if (IsNegative == true)
        {
            return "负" + strUpper;
        }
        else
        {
            return strUpper;
        }
    }

    private void PrintMX(PrintPageEventArgs e, List<InvoiceDetail> dt)
    {
        int height = 0;
        foreach (InvoiceDetail dr in dt)
        {
            if (dr == null || dr.productName == null || dr.productName=="")
                break;
            List<string> content = getLineList("*" + dr.taxSortName + "*" + dr.productName, 27);
            if (content.Count + height > 8)
                break;
            for (int i = 0; i < content.Count; ++i)
            {
                e.Graphics.DrawString(content[i], font, brush, getPoint(EP * 10 - 7, EP * (4.5f * (i + height) + 49)));
            }
            // Moves a leading minus to the end on the item itself, so "-2" becomes "2-" in the
            // caller's data; a later call finds no leading minus and leaves it.
            if (dr.amount[0] == '-')
            {
                dr.amount = dr.amount.Replace("-", "") + "-";
            }
            float rp = 4.5f * height + 49;
            e.Graphics.DrawString(dr.model, font, brush, getPoint(EP * 61, EP * rp));
            e.Graphics.DrawString(dr.unit, font, brush, getPoint(EP * 87, EP * rp));
            // Calls that pass right treat x as the right edge, so the numeric columns line up on
            // their last digit.
            e.Graphics.DrawString(dr.amount, font, brush, getPoint(EP * 112, EP * rp), right);
            e.Graphics.DrawString(formatAmount(dr.priceExTax), font, brush, getPoint(EP * 135, EP * rp), right);
            e.Graphics.DrawString(formatAmount(dr.sumExTax), font, brush, getPoint(EP * 165, EP * rp), right);
            // taxRate is taken as a fraction, so "0.13" prints as "13%".
            e.Graphics.DrawString((Convert.ToDouble(dr.taxRate) * 100).ToString("0") + "%", font, brush, getPoint(EP * 168, EP * rp));
            e.Graphics.DrawString(formatAmount(dr.taxAmount), font, brush, getPoint(EP * 203, EP * rp), right);
            height += content.Count;
        }
    }

    /// <summary>
    /// Returns 0 in every case; the StringFormat, brush, pen and font exist only until Print
    /// returns.
    /// </summary>
    public override int print()
    {
        right = new StringFormat();
        right.Alignment = StringAlignment.Far;

        pd = new PrintDocument();

        brush = new SolidBrush(Color.Blue);
        pen = new Pen(new SolidBrush(Color.Blue));
        font = new Font("SimSun", 9);

        pd.PrintPage += new PrintPageEventHandler(this.OnPrintPage);

        pd.Print();
        pd.Dispose();
        brush.Dispose();
        pen.Dispose();
        font.Dispose();
        right.Dispose();

        return 0;
    }

    /// <summary>
    /// Adds to the offset rather than replacing it, scaled by EP, so two calls of (1, 0) move the
    /// print by 2 × EP.
    /// </summary>
    public override void setPosition(float x, float y)
    {
        xfix = xfix + EP * x;
        yfix = yfix + EP * y;
    }

    public string getErrorMessage()
    {
        return ErrorMessage;
    }
}
