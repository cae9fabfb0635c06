/*
 * Prints a record held in XprintJson: an amount, a creation time, a QR code, ids, a plate number
 * and a park name. print hooks OnPrintPage and runs one job, returning 0 in every case.
 * setPosition does nothing, and getErrorMessage returns the message once and then clears it.
 */
using System;
using System.Drawing.Printing;
using System.Drawing;




class XprintJson
{
    public XprintJson()
    {
        actualAmount = 0;
        createdAt = "";
        qrCode = "";
        exitId = "";
        printerId = "";
        plateNumber = "";
        orderId = "";
        parkName = "";
    }

    public double actualAmount;
    public string createdAt;
    public string qrCode;
    public string exitId;
    public string printerId;
    public string plateNumber;
    public string orderId;
    public string parkName;
}



partial class  Xprinter: Printer
{

    PrintDocument pd;
    Font TitleFont, font;
    SolidBrush brush;
    String ErrorMessage;
    XprintJson printobj;

    public override int print()
    {
        pd = new PrintDocument();

        pd.PrintPage += new PrintPageEventHandler(this.OnPrintPage);

        pd.Print();
        pd.Dispose();

        return 0;
    }

    public override void setPosition(float x, float y)
    {
    }

    public string getErrorMessage()
    {
        string errorMessage = ErrorMessage;
        ErrorMessage = "";
        return errorMessage;
    }
}
