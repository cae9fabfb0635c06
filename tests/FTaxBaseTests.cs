using System;
using System.IO;
using System.Linq;
using Alritec.FTaxBase;
using Xunit;

public class FTaxBaseTests
{
    static string Temp(string name)
    {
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
        new TestIdea("other").FileCrypto(1, cipher, wrong, 40);

        Assert.NotEqual(data, File.ReadAllBytes(cipher));
        Assert.Equal(data, File.ReadAllBytes(back));
        Assert.NotEqual(data, File.ReadAllBytes(wrong));
    }

    [Fact]
    public void LoggerWritesBesideTheProgram()
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "66.log");
        string message = "log line " + Guid.NewGuid();
        Logger.Log(message);
        Logger.LogAlways(message + " always");
        string text = File.ReadAllText(log, System.Text.Encoding.Default);
        Assert.Contains("-----" + message + "\r\n", text);
        Assert.Contains(message + " always", text);
    }
}
