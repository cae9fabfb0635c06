using System;
using System.Drawing;
using System.Drawing.Printing;

/// <summary>The parking receipt of a thermal printer: the car park, the car, the amount and a QR code.</summary>
partial class Xprinter
{
    public Xprinter()
    {
        TitleFont = new Font("SimSun", 12, FontStyle.Bold);
        font = new Font("SimSun", 9);
        brush = new SolidBrush(Color.Black);
        ErrorMessage = "";
    }

    public override unsafe int ser(Json.Value* value)
    {
        try
        {
            printobj = new XprintJson();
            JsonFields.Fill(printobj, value);
            return 0;
        }
        catch (Exception ex)
        {
            ErrorMessage = "小票打印数据错误：" + ex.Message;
            return -1;
        }
    }

    private void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        JsonFields.HundredthsOfAnInch(e.Graphics);
        XprintJson p = printobj;
        // Positions are in hundredths of an inch and are drawn directly, without getPoint.
        float x = 10, y = 10;
        e.Graphics.DrawString(p.parkName, TitleFont, brush, x, y);
        y += 25;
        foreach (string line in new[] { "车牌号：" + p.plateNumber, "订单号：" + p.orderId, "出口：" + p.exitId, "时间：" + p.createdAt, "金额：" + p.actualAmount.ToString("0.00") + "元" })
        {
            e.Graphics.DrawString(line, font, brush, x, y);
            y += 18;
        }
        JsonFields.DrawQRCode(e.Graphics, p.qrCode, new PointF(x, y + 5), 120, brush);
        // A receipt is always one page.
        e.HasMorePages = false;
    }
}
