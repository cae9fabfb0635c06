using System.Text;
using Xunit;

public class QRStrTests
{
    // CRC-16 with polynomial 0x8005, initial value 0, computed bit by bit.
    static int Crc16(string text)
    {
        int crc = 0;
        // Bytes are taken in GB18030, so non-ASCII text changes the CRC.
        foreach (byte b in Encoding.GetEncoding("GB18030").GetBytes(text))
        {
            crc ^= b << 8;
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x8005) & 0xFFFF : (crc << 1) & 0xFFFF;
        }
        return crc;
    }

    [Theory]
    [InlineData("10", "12345678901234567890")]
    [InlineData("01", "")]
    public void GetContentEndsWithTheCrcOfItsText(string fpzl, string expectedCheck)
    {
        string content = QRStr.GetContent(fpzl, "044031900111", "00001234", "1005.50", "20261214", "12345678901234567890");
        string head = "01," + fpzl + ",044031900111,00001234,1005.50,20261214," + expectedCheck + ",";
        Assert.StartsWith(head, content);
        // The CRC is written in hex without padding and followed by a comma.
        Assert.Equal(head + Crc16(head).ToString("X") + ",", content);
    }

    [Fact]
    public void CrcIsTheStandardCheckValue()
    {
        // 0xFEE8 is the usual check value over "123456789" for this polynomial with zero start and
        // no reflection.
        Assert.Equal(0xFEE8, QRStr.GetCRCValue(Encoding.ASCII.GetBytes("123456789")));
        Assert.Throws<System.ArgumentNullException>(() => QRStr.GetCRC(null));
    }
}
