// Stand-in for the invoicing host framework that part 001 runs inside (Alritec.Framework.Plugin.Core
// and its Util, Crypto and Registry parts): only the members part 001 calls.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Alritec.Framework.Plugin.Core
{
	public static class ProductName
	{
		public static string innerVersion = "FWKP_V2.0";
	}

	public static class MessageManager
	{
		/// <summary>The user's text for a card return code.</summary>
		public static string GetMessageInfo(string retCode)
		{
			switch (retCode)
			{
				case "1999":
					return "小规模纳税人不能开具增值税专用发票";
				case "603":
					return "金税设备中没有此发票";
				case "604":
					return "金税设备中没有可用的发票";
				default:
					return "金税设备返回错误，错误号：" + retCode;
			}
		}
	}
}

namespace Alritec.Framework.Plugin.Core.Util
{
	public static class ToolUtil
	{
		/// <summary>The return code of a card status text "TCD_code_sequence".</summary>
		public static int GetReturnErrCode(string status)
		{
			string[] parts = status.Split('_');
			return int.Parse(parts[1]);
		}

		public static byte[] GetBytes(string text)
		{
			return Encoding.GetEncoding("GBK").GetBytes(text);
		}

		public static string GetString(byte[] data)
		{
			return Encoding.GetEncoding("GBK").GetString(data);
		}

		public static string FormatDateTime(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}

	/// <summary>
	/// The host's settings: the add elements (key, value) of config.xml beside the program.
	/// </summary>
	public static class PropertyUtil
	{
		public static string GetValue(string key)
		{
			return GetValue(key, null);
		}

		public static string GetValue(string key, string defaultValue)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
			if (!File.Exists(path))
			{
				return defaultValue;
			}
			XElement entry = XElement.Load(path).Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
			return entry == null ? defaultValue : (string)entry.Attribute("value");
		}
	}
}

namespace Alritec.Framework.Plugin.Core.Crypto
{
	public static class AES_Crypt
	{
		public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
		{
			using (Aes aes = Aes.Create())
			using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
			{
				return encryptor.TransformFinalBlock(data, 0, data.Length);
			}
		}

		/// <summary>Decrypts data; the token is the caller's own encrypted time stamp.</summary>
		public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, byte[] token)
		{
			using (Aes aes = Aes.Create())
			using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
			{
				return decryptor.TransformFinalBlock(data, 0, data.Length);
			}
		}
	}

	public static class MD5_Crypt
	{
		/// <summary>The MD5 of the GBK text as upper-case hex.</summary>
		public static string GetHashStr(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding("GBK").GetBytes(text))).Replace("-", "");
			}
		}
	}
}

namespace Alritec.Framework.Plugin.Core.Registry
{
	/// <summary>
	/// The host's licence check. This stand-in has no registration file and no licence server,
	/// so the check always refuses.
	/// </summary>
	public static class RegisterManager
	{
		public static bool PreMakeInvoice()
		{
			return false;
		}
	}
}
