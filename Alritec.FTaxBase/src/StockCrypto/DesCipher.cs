/*
 * Encrypts and decrypts byte arrays with DES in CBC mode, zero padding, and a key and IV fixed in
 * code; OilInventory uses it to store the stock records. Neither method throws: on any failure the
 * input array is returned as it was, so a caller cannot tell an unchanged input from a result.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace StockCrypto
{
	internal class DesCipher
	{
		internal static byte[] Encrypt(byte[] data)
		{
			byte[] result;
			try
			{
				byte[] rgbKey = Encoding.UTF8.GetBytes("KEY_HERE");
				byte[] rgbIV = Encoding.UTF8.GetBytes("IV_HERE_");
				DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
				dESCryptoServiceProvider.Mode = CipherMode.CBC;
				// Zero padding extends the output to a multiple of 8 bytes, so 18 bytes become 24.
				// Decryption does not strip that padding, so callers must handle trailing zeros.
				dESCryptoServiceProvider.Padding = PaddingMode.Zeros;
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, dESCryptoServiceProvider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
				cryptoStream.Write(data, 0, data.Length);
				cryptoStream.FlushFinalBlock();
				result = memoryStream.ToArray();
			}
			catch
			{
				result = data;
			}
			return result;
		}

		internal static byte[] Decrypt(byte[] data)
		{
			byte[] result;
			try
			{
				byte[] rgbKey = Encoding.UTF8.GetBytes("KEY_HERE");
				byte[] rgbIV = Encoding.UTF8.GetBytes("IV_HERE_");
				DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
				dESCryptoServiceProvider.Mode = CipherMode.CBC;
				dESCryptoServiceProvider.Padding = PaddingMode.Zeros;
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, dESCryptoServiceProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
				cryptoStream.Write(data, 0, data.Length);
				cryptoStream.FlushFinalBlock();
				result = memoryStream.ToArray();
			}
			catch
			{
				result = data;
			}
			return result;
		}
	}
}
