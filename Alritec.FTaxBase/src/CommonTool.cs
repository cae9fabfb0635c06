using System;
using System.Text;
using Microsoft.Win32;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// The card's settings (kept in the registry) and the byte and date helpers of its replies.
	/// </summary>
	public static class CommonTool
	{
		internal const string SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alritec\FTaxBase";

		private static string GetSetting(string name, string defaultValue)
		{
			try
			{
				object value = Registry.GetValue(SettingsKey, name, null);
				return value == null ? defaultValue : value.ToString();
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Stores the taxpayer's tax code and organisation code that the card is opened with.
		/// </summary>
		public static bool setRegKey(string nsrsbh, string orgcode)
		{
			try
			{
				Registry.SetValue(SettingsKey, "TaxCode", nsrsbh ?? "");
				Registry.SetValue(SettingsKey, "OrgCode", orgcode ?? "");
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static string GetTaxCode()
		{
			return GetSetting("TaxCode", "");
		}

		public static string GetOrgCode()
		{
			return GetSetting("OrgCode", "");
		}

		/// <summary>The machine number, in decimal; 0 is the main machine.</summary>
		public static string GetMachine()
		{
			return GetSetting("Machine", "0");
		}

		/// <summary>"CARD" signs on the card's certificate; anything else on the signing server.</summary>
		public static string GetInvSignServer()
		{
			return GetSetting("InvSignServer", "CARD");
		}

		/// <summary>"WRITELOG" turns the card log on.</summary>
		public static string GetLogCfg()
		{
			return GetSetting("LogCfg", "");
		}

		/// <summary>The electronic invoice flag.</summary>
		public static string GetDzfpFlag()
		{
			return GetSetting("DZFP", "");
		}

		public static long ToPow10(int n)
		{
			long result = 1L;
			for (int i = 0; i < n; i++)
			{
				result *= 10L;
			}
			return result;
		}

		private static int Bcd(byte b)
		{
			return (b >> 4) * 10 + (b & 15);
		}

		/// <summary>
		/// A BCD date of 4 to 7 bytes: year (2 bytes), month, day, then hour, minute and second as far
		/// as the length goes. Both modes use this layout. A date that does not exist gives MinValue.
		/// </summary>
		public static DateTime AcqTaxDateTime(byte[] data, int offset, int length, int mode)
		{
			int[] parts = new int[7];
			for (int i = 0; i < length && i < 7; i++)
			{
				parts[i] = Bcd(data[offset + i]);
			}
			return MakeDate(parts[0] * 100 + parts[1], parts[2], parts[3], length > 4 ? parts[4] : 0, length > 5 ? parts[5] : 0, length > 6 ? parts[6] : 0);
		}

		public static DateTime AcqTaxDateTime(byte year1, byte year2, byte month, byte day, byte hour, byte minute, int second)
		{
			return MakeDate(Bcd(year1) * 100 + Bcd(year2), Bcd(month), Bcd(day), Bcd(hour), Bcd(minute), second);
		}

		public static DateTime AcqTaxDateTime(byte year1, byte year2, byte month, byte day)
		{
			return MakeDate(Bcd(year1) * 100 + Bcd(year2), Bcd(month), Bcd(day), 0, 0, 0);
		}

		private static DateTime MakeDate(int year, int month, int day, int hour, int minute, int second)
		{
			try
			{
				return new DateTime(year, month, day, hour, minute, second);
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>The NUL-terminated text at offset.</summary>
		public static string GetStingByteArray(byte[] data, int offset)
		{
			int end;
			return GetStingByteArray(data, offset, out end);
		}

		/// <summary>The NUL-terminated text at offset; end is the index of its NUL.</summary>
		public static string GetStingByteArray(byte[] data, int offset, out int end)
		{
			end = offset;
			while (end < data.Length && data[end] != 0)
			{
				end++;
			}
			return Encoding.Default.GetString(data, offset, end - offset);
		}

		public static byte[] GetSubArray(byte[] data, int offset, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(data, offset, result, 0, Math.Min(length, data.Length - offset));
			return result;
		}

		public static byte[] ByteArrayMerge(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			first.CopyTo(result, 0);
			second.CopyTo(result, first.Length);
			return result;
		}

		/// <summary>The number written as text in a fixed-length field; an empty field is "0".</summary>
		public static string GetStringFromBuffer(byte[] data, int offset, int length)
		{
			string text = Encoding.ASCII.GetString(data, offset, length).Trim('\0', ' ');
			return text.Length == 0 ? "0" : text;
		}

		public static void SetInBytes(byte[] target, byte[] source, int offset)
		{
			Array.Copy(source, 0, target, offset, source.Length);
		}
	}
}
