using System;
using System.IO;
using System.Linq;
using Alritec.FTaxBase;
using Xunit;

public class FTaxBaseTests
{
    static string Temp(string name)
    {
        // A GUID prefix gives each call its own file, so repeated or parallel runs never share
        // one.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
    }

    [Fact]
    public void FileCryptoEncryptsAndDecryptsBackOnlyWithTheSamePassword()
    {
        string plain = Temp("plain"), cipher = Temp("cipher"), back = Temp("back"), wrong = Temp("wrong");
        byte[] data = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(plain, data);

        new TestIdea("secret").FileCrypto(2, plain, cipher, 40);
        new TestIdea("secret").FileCrypto(1, cipher, back, 40);
        // A wrong password must still produce a file, only not the plain bytes; an exception here
        // would fail the test.
        new TestIdea("other").FileCrypto(1, cipher, wrong, 40);

        Assert.NotEqual(data, File.ReadAllBytes(cipher));
        Assert.Equal(data, File.ReadAllBytes(back));
        Assert.NotEqual(data, File.ReadAllBytes(wrong));
    }

    [Fact]
    public void StockHashTakesEachByteOnceAndPadsTheLastBlock()
    {
        byte[] data = Enumerable.Range(0, 188).Select(i => (byte)(i * 13)).ToArray();
        StockCrypto.Md5Hasher whole = new StockCrypto.Md5Hasher(), parts = new StockCrypto.Md5Hasher(), padded = new StockCrypto.Md5Hasher();
        byte[] a = new byte[16], b = new byte[16];
        whole.Update(data, 188);
        whole.FinishHash(a, 16);
        // Splitting at 30 leaves a partial 64-byte block, so the second Update must join the
        // carried 30 bytes with the next 34 before it takes whole blocks.
        parts.Update(data.Take(30).ToArray(), 30);
        parts.Update(data.Skip(30).ToArray(), 158);
        parts.FinishHash(b, 16);
        Assert.Equal(a, b);

        // 60 bytes sit in the last block: the padding byte 1 fills it, and a block of zeros ends
        // with the bit count.
        byte[] tail = new byte[68];
        tail[0] = 1;
        // 188 bytes are 1504 bits, written little-endian.
        BitConverter.GetBytes(188u << 3).CopyTo(tail, 64);
        padded.Update(data, 188);
        padded.Update(tail, 68);
        // The private field is found by its name "state", so renaming it breaks this check;
        // FinishHash must reach the same state as this hand padding.
        uint[] state = (uint[])typeof(StockCrypto.Md5Hasher).GetField("state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(padded);
        Assert.Equal(a, state.SelectMany(BitConverter.GetBytes).ToArray());
    }

    [Fact]
    public void LoggerWritesBesideTheProgram()
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "66.log");
        string message = "log line " + Guid.NewGuid();
        Logger.Log(message);
        Logger.LogAlways(message + " always");
        string text = File.ReadAllText(log, System.Text.Encoding.Default);
        // Log puts "-----" before the message and CRLF after it; the file is read with
        // Encoding.Default, so the writer has to use that encoding too.
        Assert.Contains("-----" + message + "\r\n", text);
        Assert.Contains(message + " always", text);
    }
}
