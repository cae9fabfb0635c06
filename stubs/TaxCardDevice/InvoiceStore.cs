// Part of the tax card stand-in: the card's invoice commands (current number, cipher, issue, void,
// query, upload flags, month totals) answered from the invoices the card has issued.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace TaxCardStandIn
{
	internal static class InvoiceStore
	{
		private const int NotFound = 603;

		private const int NoStock = 604;

		private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

		internal static int Execute(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			switch (t[0])
			{
				case "5":
					return t.Length == 9 ? CurrentCode(card, int.Parse(t[8]), reply) : Issue(card, t, frame, reply);
				case "25":
					return Cipher(card, t, frame, reply);
				case "6":
					return Waste(card, t, frame, reply);
				case "4":
					return Query(card, t, frame, reply);
				case "7":
					return MonthSummary(card, int.Parse(t[1]), reply);
				case "8":
					return int.Parse(t[1]) > int.Parse(card.Clock.ToString("yyyyMM")) ? 83 : MonthTotals(card, int.Parse(t[1]), reply);
				case "11":
					return Report(card, int.Parse(t[1]), reply);
				case "13":
					return t.Length == 2 ? Volumes(card, reply) : VolumeStore.Execute(card, t, frame, reply);
				case "29":
					return t[1] == "1" ? CanWrite(card, int.Parse(t[3]), int.Parse(t[4]), reply) : t[1] == "2" ? Volumes(card, reply) : VolumeStore.Execute(card, t, frame, reply);
			}
			return VolumeStore.Execute(card, t, frame, reply);
		}

		/// <summary>The "21" commands of the invoice store: offline invoices and report flags.</summary>
		internal static int Function21(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			switch (t[1])
			{
				case "n":
					CardInvoice offline = card.Invoices.FirstOrDefault(i => !i.Uploaded);
					BitConverter.GetBytes((ushort)17).CopyTo(reply, 0);
					if (offline == null)
					{
						reply[2] = reply[3] = reply[4] = reply[5] = 0xFF;
						return 0;
					}
					BigEndian(offline.Index, reply, 2);
					BitConverter.GetBytes(offline.Number).CopyTo(reply, 6);
					WriteCode(offline.Code, reply, 10);
					PackTime(offline.Date, reply, 15);
					return 0;
				case "u":
					return 0;
				case "w":
					int type = frame[1000];
					XElement auth = card.Profile.Elements("auth").FirstOrDefault(a => (int)a.Attribute("type") == type);
					TaxCardDevice.Amount48(auth == null ? 0 : TaxCardDevice.Cents((string)auth.Attribute("offlineLimit")), reply, 2);
					TaxCardDevice.Amount48(card.Invoices.Where(i => i.Type == type && !i.Uploaded).Sum(i => i.Amount), reply, 8);
					return 0;
				case "y":
					if (card.Reported == 0)
					{
						reply[2] = reply[3] = 0xFF;
						return 0;
					}
					reply[3] = 1;
					reply[4] = (byte)(card.Reported / 100 >> 4);
					reply[5] = (byte)(((card.Reported / 100 & 15) << 4) | card.Reported % 100);
					return 0;
				case "9":
					BitConverter.GetBytes((ushort)2).CopyTo(reply, 0);
					reply[2] = (byte)(card.Reported % 100);
					reply[3] = (byte)(card.Reported == 0 ? 0 : 1);
					return 0;
			}
			return 0x2B6E;
		}

		/// <summary>
		/// "13 0" and "29 2 0 0 0": the invoice volumes in the card, each a 28-byte record from 8 (first number,
		/// invoices left, code at 14, kind at 19, count at 24), their number at 4.
		/// </summary>
		private static int Volumes(TaxCardDevice card, byte[] reply)
		{
			List<Stock> volumes = card.Stocks.Where(s => s.Next <= s.End).ToList();
			reply[0] = (byte)(volumes.Count == 0 ? 1 : 0);
			BitConverter.GetBytes((uint)volumes.Count).CopyTo(reply, 4);
			for (int i = 0; i < volumes.Count; i++)
			{
				int o = 8 + i * 28;
				uint left = volumes[i].End + 1 - volumes[i].Next, count = volumes[i].End + 1 - volumes[i].Start;
				BitConverter.GetBytes(volumes[i].Start).CopyTo(reply, o);
				BitConverter.GetBytes((ushort)left).CopyTo(reply, o + 4);
				reply[o + 23] = (byte)(left >> 16);
				WriteCode(volumes[i].Code, reply, o + 14);
				reply[o + 19] = (byte)volumes[i].Type;
				reply[o + 24] = (byte)(count >> 16);
				BitConverter.GetBytes((ushort)count).CopyTo(reply, o + 25);
			}
			return 0;
		}

		/// <summary>"29 1 0 type count": [4] the invoices left of the kind, [8] 0 when count fit.</summary>
		private static int CanWrite(TaxCardDevice card, int type, int count, byte[] reply)
		{
			uint left = (uint)card.Stocks.Where(s => s.Type == type).Sum(s => s.End + 1 - s.Next);
			BitConverter.GetBytes(left).CopyTo(reply, 4);
			reply[8] = (byte)(count <= left ? 0 : 1);
			return 0;
		}

		/// <summary>
		/// "11 yyyymm": reports the month; answers the next report date, the reported time and the
		/// period flags.
		/// </summary>
		private static int Report(TaxCardDevice card, int yearMonth, byte[] reply)
		{
			if (yearMonth > int.Parse(card.Clock.ToString("yyyyMM")))
			{
				return 83;
			}
			card.Reported = yearMonth;
			DateTime next = new DateTime(yearMonth / 100, yearMonth % 100, 15).AddMonths(1);
			int[] date = { next.Year / 100, next.Year % 100, next.Month, next.Day };
			for (int i = 0; i < 4; i++)
			{
				reply[2 + i * 2] = (byte)((date[i] / 10 << 4) | date[i] % 10);
			}
			TaxCardDevice.Bcd(card.Clock.ToString("yyyyMMddHHmm"), reply, 16);
			reply[346] = 1;
			reply[347] = 1;
			reply[348] = 1;
			return 0;
		}

		/// <summary>
		/// "7 yyyymm": for each invoice kind a 177-byte record: kind, then for positive voided,
		/// positive, negative voided and negative invoices their count, amount and tax.
		/// </summary>
		private static int MonthSummary(TaxCardDevice card, int yearMonth, byte[] reply)
		{
			List<CardInvoice> month = OfMonth(card, yearMonth / 100, yearMonth % 100);
			for (int r = 0; r < 8; r++)
			{
				int o = r * 177;
				if (r >= card.Stocks.Count)
				{
					reply[o] = 0xFF;
					continue;
				}
				int type = card.Stocks[r].Type;
				reply[o] = (byte)type;
				List<CardInvoice> kind = month.Where(i => i.Type == type).ToList();
				List<CardInvoice>[] groups =
				{
					kind.Where(i => i.Amount >= 0 && i.Status < 0x50).ToList(),
					kind.Where(i => i.Amount >= 0).ToList(),
					kind.Where(i => i.Amount < 0 && i.Status < 0x50).ToList(),
					kind.Where(i => i.Amount < 0).ToList()
				};
				for (int g = 0; g < 4; g++)
				{
					int p = o + 1 + g * 44;
					BitConverter.GetBytes((uint)groups[g].Count).CopyTo(reply, p);
					Encoding.ASCII.GetBytes((Math.Abs(groups[g].Sum(i => i.Amount)) / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).CopyTo(reply, p + 4);
					Encoding.ASCII.GetBytes((Math.Abs(groups[g].Sum(i => i.Tax)) / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).CopyTo(reply, p + 24);
				}
			}
			return 0;
		}

		private static Stock StockOf(TaxCardDevice card, int type)
		{
			return card.Stocks.FirstOrDefault(s => s.Type == type && s.Next <= s.End);
		}

		/// <summary>An invoice code: 10 digits as BCD, 12 digits packed with the top bits set.</summary>
		internal static void WriteCode(string code, byte[] data, int offset)
		{
			if (code.Length == 12)
			{
				data[offset] = (byte)(0xC0 | int.Parse(code.Substring(5, 2)));
				BitConverter.GetBytes(uint.Parse(code.Substring(0, 5) + code.Substring(7, 5))).CopyTo(data, offset + 1);
			}
			else
			{
				TaxCardDevice.Bcd(code, data, offset);
			}
		}

		private static int CurrentCode(TaxCardDevice card, int type, byte[] reply)
		{
			Stock stock = StockOf(card, type);
			reply[9] = (byte)int.Parse(card.Text("invoiceLimitExponent"));
			if (stock != null)
			{
				BitConverter.GetBytes(stock.Next).CopyTo(reply, 0);
				WriteCode(stock.Code, reply, 4);
				BitConverter.GetBytes(stock.End).CopyTo(reply, 10);
			}
			return 0;
		}

		/// <summary>The buyer code as the driver encodes it: two letters a character, the first
		/// from 'a' and the second from 'k', mixed with 0xC1, the index and the last three characters.</summary>
		private static string DecodeBuyer(string letters)
		{
			int length = letters.Length / 2;
			char[] code = new char[length];
			for (int i = length - 1; i >= 0; i--)
			{
				int value = ((letters[2 * i] - 'a') << 4) | (letters[2 * i + 1] - 'k');
				value ^= 0xC1 ^ (i % 16);
				if (i < length - 3)
				{
					value ^= code[length - 1 - i % 3];
				}
				code[i] = (char)value;
			}
			return new string(code);
		}

		private static int MwLength(int type)
		{
			return type == 11 ? 144 : type == 12 ? 190 : 108;
		}

		/// <summary>
		/// The invoice cipher: digits and the signs +-*/&lt;&gt; drawn from a hash of the invoice's code,
		/// number, date, buyer, amounts and detail, as long as the invoice kind's cipher.
		/// </summary>
		private static string MakeCipher(TaxCardDevice card, Stock stock, string date, string buyer, string amount, string tax, byte[] detail, int type)
		{
			const string alphabet = "0123456789+-*/<>";
			string seed = card.Text("taxCode") + stock.Code + stock.Next.ToString("00000000") + date + buyer + amount + tax;
			StringBuilder cipher = new StringBuilder();
			using (SHA256 sha = SHA256.Create())
			{
				byte[] block = sha.ComputeHash(Gbk.GetBytes(seed).Concat(detail).ToArray());
				while (cipher.Length < MwLength(type))
				{
					foreach (byte b in block)
					{
						cipher.Append(alphabet[b >> 4]).Append(alphabet[b & 15]);
					}
					block = sha.ComputeHash(block);
				}
			}
			return cipher.ToString(0, MwLength(type));
		}

		private static byte[] Payload(byte[] frame)
		{
			int length = (int)BitConverter.ToUInt32(frame, 1000);
			byte[] payload = new byte[length];
			Array.Copy(frame, 1004, payload, 0, length);
			return payload;
		}

		/// <summary>"25 tc rate notice buyer tax amount detail type frame ncp", detail at 1004.</summary>
		private static int Cipher(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			int type = int.Parse(t[t.Length - 3]);
			Stock stock = StockOf(card, type);
			if (stock == null)
			{
				return NoStock;
			}
			string cipher = MakeCipher(card, stock, card.Clock.ToString("yyyyMMdd"), DecodeBuyer(t[4]), t[6], t[5], Payload(frame), type);
			byte[] bytes = Gbk.GetBytes(cipher);
			BitConverter.GetBytes((ushort)bytes.Length).CopyTo(reply, 0);
			bytes.CopyTo(reply, 2);
			return 0;
		}

		/// <summary>
		/// "5 tc rate notice buyer tax amount detail type frame ncp"; at 1000 the detail length,
		/// detail, "sign", then signature, cipher and check code each after a 2-byte length.
		/// </summary>
		private static int Issue(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			int type = int.Parse(t[t.Length - 3]);
			Stock stock = StockOf(card, type);
			if (stock == null)
			{
				return NoStock;
			}
			byte[] detail = Payload(frame);
			int p = 1004 + detail.Length + 4;
			byte[] signature = new byte[BitConverter.ToUInt16(frame, p)];
			Array.Copy(frame, p + 2, signature, 0, signature.Length);
			p += 2 + signature.Length;
			string mw = Gbk.GetString(frame, p + 2, BitConverter.ToUInt16(frame, p));
			p += 2 + BitConverter.ToUInt16(frame, p);
			string jym = Gbk.GetString(frame, p + 2, BitConverter.ToUInt16(frame, p));
			int status = int.Parse(t[1]);
			long sign = (status & 0x10) == 0 ? -1 : 1;
			CardInvoice invoice = new CardInvoice
			{
				Type = type,
				Code = stock.Code,
				Number = stock.Next++,
				Status = status,
				Rate = double.Parse(t[2], System.Globalization.CultureInfo.InvariantCulture),
				RedNotice = t[3],
				Buyer = DecodeBuyer(t[4]),
				Tax = sign * TaxCardDevice.Cents(t[5]),
				Amount = sign * TaxCardDevice.Cents(t[6]),
				Date = card.Clock,
				Detail = detail,
				Signature = signature,
				Mw = mw,
				Jym = jym,
				Index = (uint)card.Invoices.Count,
				Sequence = (uint)card.Invoices.Count + 1
			};
			card.Invoices.Add(invoice);
			byte[] cipher = Gbk.GetBytes(mw);
			cipher.CopyTo(reply, 0);
			int k = cipher.Length;
			TaxCardDevice.Bcd(invoice.Date.ToString("yyyyMMddHHmm"), reply, k + 1);
			reply[k + 13] = (byte)(StockOf(card, type) == null ? 1 : 0);
			reply[k + 16] = (byte)int.Parse(card.Text("cipherVersion"));
			byte[] check = Gbk.GetBytes(jym);
			check.CopyTo(reply, k + 17);
			int m = k + 17 + check.Length;
			reply[m + 1] = (byte)invoice.Date.Month;
			BigEndian(invoice.Index, reply, m + 6);
			BitConverter.GetBytes(invoice.Sequence).CopyTo(reply, m + 10);
			return 0;
		}

		private static void BigEndian(uint value, byte[] data, int offset)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			bytes.CopyTo(data, offset);
		}

		/// <summary>A time packed as a 12-bit year, 4-bit month, 5-bit day, 5-bit hour, 6-bit minute.</summary>
		private static void PackTime(DateTime time, byte[] data, int offset)
		{
			data[offset] = (byte)(time.Year >> 4);
			data[offset + 1] = (byte)(((time.Year & 15) << 4) | time.Month);
			data[offset + 2] = (byte)((time.Day << 3) | (time.Hour >> 2));
			data[offset + 3] = (byte)(((time.Hour & 3) << 6) | time.Minute);
		}

		private static CardInvoice Find(TaxCardDevice card, string code, string number)
		{
			uint n;
			return uint.TryParse(number, out n) ? card.Invoices.FirstOrDefault(i => i.Code == code && i.Number == n) : null;
		}

		/// <summary>"6 code number tc yyyyMMdd buyer tax amount"; at 1001 the signature after its length.</summary>
		private static int Waste(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			CardInvoice invoice = Find(card, t[1], t[2]);
			if (invoice == null)
			{
				return NotFound;
			}
			if (invoice.Status < 0x50)
			{
				return 0x2B6F;
			}
			invoice.Status = int.Parse(t[3]);
			invoice.Signature = new byte[BitConverter.ToUInt16(frame, 1001)];
			Array.Copy(frame, 1003, invoice.Signature, 0, invoice.Signature.Length);
			invoice.WasteTime = card.Clock;
			BigEndian(invoice.Index, reply, 0);
			PackTime(invoice.WasteTime, reply, 4);
			return 0;
		}

		/// <summary>One invoice in the layout of the card's invoice record.</summary>
		private static int WriteInvoice(CardInvoice invoice, byte[] r)
		{
			if (invoice == null)
			{
				return NotFound;
			}
			long amount = Math.Abs(invoice.Amount);
			long tax = Math.Abs(invoice.Tax);
			r[0] = (byte)invoice.Status;
			BitConverter.GetBytes(invoice.Number).CopyTo(r, 1);
			Array.Copy(BitConverter.GetBytes(amount), 0, r, 5, 5);
			BitConverter.GetBytes((uint)tax).CopyTo(r, 10);
			byte top = (byte)(tax >> 32);
			r[4] = (byte)((r[4] & 0x0F) | (top & 0xF0));
			r[14] = (byte)(invoice.Date.Year / 100);
			r[15] = (byte)(invoice.Date.Year % 100);
			r[16] = (byte)(((top & 0x0F) << 4) | invoice.Date.Month);
			r[17] = (byte)invoice.Date.Day;
			Gbk.GetBytes(invoice.Buyer).Take(19).ToArray().CopyTo(r, 18);
			if (invoice.Code.Length == 12)
			{
				WriteCode(invoice.Code, r, 39);
			}
			else
			{
				Encoding.ASCII.GetBytes(invoice.Code).CopyTo(r, 38);
			}
			byte[] record = invoice.Detail.Concat(Gbk.GetBytes(invoice.Mw.PadRight(MwLength(invoice.Type)).Substring(0, MwLength(invoice.Type)))).Concat(Gbk.GetBytes(invoice.Jym.PadRight(20).Substring(0, 20))).ToArray();
			r[48] = 0x4C;
			BitConverter.GetBytes((ushort)record.Length).CopyTo(r, 49);
			r[57] = (byte)(record.Length >> 16);
			r[64] = (byte)invoice.Type;
			record.CopyTo(r, 65);
			int p = 65 + record.Length;
			BitConverter.GetBytes((ushort)invoice.Signature.Length).CopyTo(r, p);
			invoice.Signature.CopyTo(r, p + 2);
			p += 2 + invoice.Signature.Length;
			BigEndian(invoice.Index, r, p);
			r[p + 4] = (byte)(invoice.Uploaded ? 0 : 1);
			if (invoice.Status < 0x50)
			{
				PackTime(invoice.WasteTime, r, p + 5);
			}
			BitConverter.GetBytes(invoice.Sequence).CopyTo(r, p + 9);
			return 0;
		}

		private static List<CardInvoice> OfMonth(TaxCardDevice card, int year, int month)
		{
			return card.Invoices.Where(i => i.Date.Year == year && i.Date.Month == month).ToList();
		}

		private static int Query(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			int year;
			if (t[1] == "OVER")
			{
				return 0;
			}
			if (t.Length == 3 && t[1] == "1")
			{
				int index = int.Parse(t[2]);
				return WriteInvoice(index < card.Invoices.Count ? card.Invoices[index] : null, reply);
			}
			if (t.Length == 4 && t[3] == "F")
			{
				if (t[1] == "0" && t[2] == "0")
				{
					return WriteInvoice(card.Invoices.LastOrDefault(), reply);
				}
				if (t[1] == "1" && t[2] == "0")
				{
					return WriteInvoice(card.Invoices.FirstOrDefault(i => i.Type == BitConverter.ToUInt16(frame, 1002)), reply);
				}
				return WriteInvoice(Find(card, t[1], t[2]), reply);
			}
			if (t.Length == 5 && t[4] == "1")
			{
				return WriteInvoice(card.Invoices.FirstOrDefault(i => !i.Uploaded), reply);
			}
			if (t.Length == 6 && int.TryParse(t[1], out year) && year < 1000)
			{
				if (t[3] != "0" && t[3] != "1")
				{
					return List(card, t, frame, reply);
				}
				uint from = t[3] == "0" ? 0 : uint.Parse(t[4]), to = t[3] == "0" ? uint.MaxValue : uint.Parse(t[5]);
				uint left = 0;
				foreach (Stock stock in card.Stocks.Where(st => st.Type == int.Parse(t[2])))
				{
					for (uint n = Math.Max(stock.Next, from); n <= stock.End && n <= to; n++)
					{
						left++;
					}
				}
				BitConverter.GetBytes(left).CopyTo(reply, 0);
				return 0;
			}
			if (t.Length == 6 && int.TryParse(t[1], out year) && year > 1000)
			{
				List<CardInvoice> month = OfMonth(card, year, int.Parse(t[2]));
				if (t[3] == "0")
				{
					BitConverter.GetBytes(month.Count > 0 ? 1u : 0u).CopyTo(reply, 0);
				}
				else
				{
					BitConverter.GetBytes((uint)month.Count).CopyTo(reply, 0);
					BitConverter.GetBytes(month.Count > 0 ? month[0].Index : 0u).CopyTo(reply, 4);
				}
				return 0;
			}
			return 0x2B6E;
		}

		/// <summary>
		/// "4 cardType kind condition last limited": the invoices of a kind (all kinds for a
		/// negative kind), the last only when last is 1, from a code and number when limited is 1;
		/// a count and 24-byte records: number, code (16 bytes), index.
		/// </summary>
		private static int List(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			int type = int.Parse(t[2]);
			IEnumerable<CardInvoice> list = card.Invoices.Where(i => type < 0 || i.Type == type);
			if (t[5] == "1")
			{
				byte[] code = new byte[4];
				Array.Copy(frame, 1000, code, 0, 4);
				Array.Reverse(code);
				uint from = BitConverter.ToUInt32(frame, 1004);
				string codeText = BitConverter.ToUInt32(code, 0).ToString();
				list = list.Where(i => long.Parse(i.Code) == long.Parse(codeText) && i.Number >= from);
			}
			List<CardInvoice> found = list.ToList();
			if (t[4] == "1")
			{
				found = found.Skip(Math.Max(0, found.Count - 1)).ToList();
			}
			BitConverter.GetBytes((uint)found.Count).CopyTo(reply, 0);
			for (int n = 0; n < found.Count; n++)
			{
				int o = 4 + n * 24;
				BitConverter.GetBytes(found[n].Number).CopyTo(reply, o);
				Gbk.GetBytes(found[n].Code).CopyTo(reply, o + 4);
				BigEndian(found[n].Index, reply, o + 20);
			}
			return 0;
		}

		/// <summary>
		/// "8 yyyymm": for each invoice kind a 121-byte record: kind, ten counts (opening stock,
		/// bought, closing stock, returned, allotted, reclaimed, positive, positive voided, negative,
		/// negative voided), then the positive and negative amounts and taxes as text.
		/// </summary>
		private static int MonthTotals(TaxCardDevice card, int yearMonth, byte[] reply)
		{
			List<CardInvoice> month = OfMonth(card, yearMonth / 100, yearMonth % 100);
			int r = 0;
			foreach (Stock stock in card.Stocks)
			{
				List<CardInvoice> kind = month.Where(i => i.Type == stock.Type).ToList();
				List<CardInvoice> positive = kind.Where(i => i.Amount >= 0).ToList();
				List<CardInvoice> negative = kind.Where(i => i.Amount < 0).ToList();
				int o = r++ * 121;
				reply[o] = (byte)stock.Type;
				uint left = stock.End + 1 - stock.Next;
				uint[] counts = { left + (uint)kind.Count, 0, left, 0, 0, 0, (uint)positive.Count, (uint)positive.Count(i => i.Status < 0x50), (uint)negative.Count, (uint)negative.Count(i => i.Status < 0x50) };
				for (int i = 0; i < counts.Length; i++)
				{
					BitConverter.GetBytes(counts[i]).CopyTo(reply, o + 1 + i * 4);
				}
				long[] sums = { positive.Sum(i => i.Amount), positive.Sum(i => i.Tax), -negative.Sum(i => i.Amount), -negative.Sum(i => i.Tax) };
				for (int i = 0; i < sums.Length; i++)
				{
					Encoding.ASCII.GetBytes((sums[i] / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).CopyTo(reply, o + 41 + i * 20);
				}
			}
			for (; r < 8; r++)
			{
				reply[r * 121] = 0xFF;
			}
			return 0;
		}

		/// <summary>
		/// "21 t length": the staged text lists "code,number" lines; kind 0 marks them uploaded,
		/// any other kind not uploaded. Answers one byte, 0, when an invoice was found.
		/// </summary>
		internal static int UploadFlags(TaxCardDevice card, byte[] data, int kind, byte[] reply)
		{
			int found = 0;
			foreach (string line in Gbk.GetString(data).Split(new[] { '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = line.Trim().Split(',');
				CardInvoice invoice = parts.Length >= 2 ? Find(card, parts[0], parts[1]) : null;
				if (invoice != null)
				{
					invoice.Uploaded = kind == 0;
					found++;
				}
			}
			if (found > 0)
			{
				BitConverter.GetBytes((ushort)1).CopyTo(reply, 0);
			}
			return 0;
		}
	}
}
