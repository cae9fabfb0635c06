// Stand-in for the tax card itself (the device behind the tax card driver). It plays the card that
// a data file describes (TaxCardDevice.xml beside this assembly, or the file TAXCARD_DEVICE names),
// keeps the invoices it issues for the life of the process, and answers each command from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace TaxCardStandIn
{
	internal class CardInvoice
	{
		public int Type;
		public string Code;
		public uint Number;
		public int Status;
		public long Amount;
		public long Tax;
		public double Rate;
		public DateTime Date;
		public string Buyer;
		public string RedNotice;
		public byte[] Detail;
		public byte[] Signature;
		public string Mw;
		public string Jym;
		public uint Index;
		public uint Sequence;
		public bool Uploaded;
		public DateTime WasteTime;
	}

	internal class Stock
	{
		public int Type;
		public string Code;
		public uint Start;
		public uint Next;
		public uint End;
		public string Source;
	}

	internal class TaxCardDevice
	{
		private static readonly Dictionary<string, TaxCardDevice> cards = new Dictionary<string, TaxCardDevice>();

		private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

		internal readonly XElement Profile;

		internal readonly List<CardInvoice> Invoices = new List<CardInvoice>();

		internal readonly List<Stock> Stocks = new List<Stock>();

		/// <summary>Volumes the card can read in, by where they wait: JSP, BSP, NInvoiceFunction, FJ, RETURN.</summary>
		internal readonly List<Stock> Waiting = new List<Stock>();

		internal byte[] Oil = new byte[0];

		internal byte[] OilReport = new byte[0];

		internal int ResetRequests;

		internal readonly List<VolumeStore.Transfer> Transfers = new List<VolumeStore.Transfer>();

		internal readonly Dictionary<string, byte[]> ResetData = new Dictionary<string, byte[]>();

		private List<CardInvoice> backupInvoices;

		private List<Stock> backupStocks;

		private byte[] companyInfo;

		private TimeSpan clockOffset = TimeSpan.Zero;

		private int driveState;

		/// <summary>The month (yyyyMM) of the last tax report, 0 before any.</summary>
		internal int Reported;

		private TaxCardDevice(XElement profile)
		{
			Profile = profile;
			certificate = Path.Combine(Path.GetTempPath(), "taxcard-cert-" + System.Diagnostics.Process.GetCurrentProcess().Id + "-" + cards.Count);
			File.WriteAllText(certificate, Text("certPassword"));
			companyInfo = Gbk.GetBytes(Text("companyInfo"));
			foreach (XElement stock in profile.Elements("stock").Concat(profile.Elements("waiting")))
			{
				uint start = (uint)stock.Attribute("start");
				Stock volume = new Stock { Type = (int)stock.Attribute("type"), Code = (string)stock.Attribute("code"), Start = start, Next = start, End = start + (uint)stock.Attribute("count") - 1, Source = (string)stock.Attribute("source") };
				(stock.Name == "stock" ? Stocks : Waiting).Add(volume);
			}
			foreach (XElement download in profile.Elements("download"))
			{
				uint start = (uint)download.Attribute("start");
				Transfers.Add(new VolumeStore.Transfer { State = "download", Volume = new Stock { Type = (int)download.Attribute("type"), Code = (string)download.Attribute("code"), Start = start, Next = start, End = start + (uint)download.Attribute("count") - 1 } });
			}
		}

		/// <summary>The card on the machine, or null when its data file is missing.</summary>
		internal static TaxCardDevice Attached()
		{
			string path = Environment.GetEnvironmentVariable("TAXCARD_DEVICE");
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(Path.GetDirectoryName(typeof(TaxCardDevice).Assembly.Location), "TaxCardDevice.xml");
			}
			lock (cards)
			{
				TaxCardDevice card;
				if (!cards.TryGetValue(path, out card) && File.Exists(path))
				{
					card = new TaxCardDevice(XElement.Load(path));
					cards[path] = card;
				}
				if (card != null)
				{
					Environment.SetEnvironmentVariable("TAXCARD_CERT_PASSWORD", card.certificate);
				}
				return card;
			}
		}

		internal string Text(string name)
		{
			return (string)Profile.Attribute(name) ?? "";
		}

		/// <summary>The file of the certificate's password, which CertSecurity's ChangeCertPwd changes.</summary>
		private readonly string certificate;

		internal string CertPassword
		{
			get { return File.ReadAllText(certificate); }
		}

		internal DateTime Clock
		{
			get { return DateTime.Now + clockOffset; }
		}

		internal int Machine
		{
			get { return int.Parse(Text("machine")); }
		}

		/// <summary>Runs one command frame; the reply goes to reply, the result is the return code.</summary>
		internal int Execute(string text, byte[] frame, byte[] reply, IntPtr staging)
		{
			string[] t = text.Split(' ');
			switch (t[0])
			{
				case "0":
					return Start(t, reply);
				case "1":
					if (t.Length < 3 || t[2] != Text("password"))
					{
						return 522;
					}
					driveState = 5;
					WriteCardData(reply);
					return 0;
				case "2":
					return 522;
				case "3":
					driveState = 0;
					return 0;
				case "20":
					return driveState;
				case "23":
					Encoding.ASCII.GetBytes(Text("version").PadRight(9).Substring(0, 9)).CopyTo(reply, 0);
					Encoding.ASCII.GetBytes(Text("largeStorage") == "YES" ? "YES" : "NO ").CopyTo(reply, 12);
					Bcd(Text("versionDate") + "0000", reply, 15);
					return 0;
				case "30":
					WriteCardData(reply);
					return 0;
				case "16":
					return State(reply);
				case "21":
					return Function21(t, frame, reply, staging);
			}
			if (driveState != 5)
			{
				return 0x2B6E;
			}
			return InvoiceStore.Execute(this, t, frame, reply);
		}

		/// <summary>
		/// "0 T K": T is the configured tax code, each character c at index i written as the two
		/// letters of c ^ 0xC1 ^ i; the card answers 510 with its clock and serial.
		/// </summary>
		private int Start(string[] t, byte[] reply)
		{
			StringBuilder taxCode = new StringBuilder();
			for (int i = 0; i + 1 < t[1].Length; i += 2)
			{
				taxCode.Append((char)((((t[1][i] - 'A') << 4) | (t[1][i + 1] - 'A')) ^ 0xC1 ^ (i / 2)));
			}
			if (taxCode.ToString() != Text("taxCode"))
			{
				return 904;
			}
			reply[0] = 0xFF;
			Bcd(Clock.ToString("yyyyMMddHHmm"), reply, 1);
			Gbk.GetBytes(Text("region").PadRight(6).Substring(0, 6)).CopyTo(reply, 7);
			BitConverter.GetBytes(ulong.Parse(Text("serial"))).Take(5).ToArray().CopyTo(reply, 13);
			reply[18] = 0;
			driveState = 1;
			return 510;
		}

		private int Function21(string[] t, byte[] frame, byte[] reply, IntPtr staging)
		{
			switch (t[1])
			{
				case "B":
					return WriteText(Text("compressCode"), reply);
				case "x":
					reply[2] = (byte)((Convert.ToInt32(Text("compressCode"), 16) << 4) | (Machine & 15));
					return 0;
				case "d":
					string bs = Text("bsNumber");
					return WriteText(bs.Length == 21 ? bs + "\0\0\0" : bs, reply);
				case "r":
					BitConverter.GetBytes((ushort)companyInfo.Length).CopyTo(reply, 0);
					companyInfo.CopyTo(reply, 2);
					return 0;
				case "s":
					companyInfo = Staged(staging, int.Parse(t[2]));
					return 0;
				case "T":
					clockOffset = DateTime.ParseExact(t[2], "yyyyMMddHHmmss", null) - DateTime.Now;
					return 0;
				case "8":
					return 0;
				case "O":
				case "P":
					return VolumeStore.RemoteReset(this, t[1], Staged(staging, int.Parse(t[2])), reply);
				case "c":
				case "A":
					return 0;
				case "C":
				case "D":
				case "N":
				case "M":
				case "j":
				case "k":
				case "l":
				case "m":
				case "J":
				case "K":
					return VolumeStore.Function21(this, t[1], Staged(staging, int.Parse(t[2])), reply);
				case "t":
					return InvoiceStore.UploadFlags(this, Staged(staging, int.Parse(t[2])), BitConverter.ToUInt16(frame, 1000), reply);
				case "L":
					DateTime start = new DateTime(Clock.Year, Clock.Month, 1);
					WriteTime(start, reply, 2);
					WriteTime(start.AddMonths(1).AddMinutes(-1), reply, 8);
					return 0;
			}
			return InvoiceStore.Function21(this, t, frame, reply);
		}

		private static byte[] Staged(IntPtr staging, int length)
		{
			byte[] data = new byte[length];
			System.Runtime.InteropServices.Marshal.Copy(staging, data, 0, length);
			return data;
		}

		private static void WriteTime(DateTime time, byte[] reply, int offset)
		{
			BitConverter.GetBytes((ushort)time.Year).CopyTo(reply, offset);
			reply[offset + 2] = (byte)time.Month;
			reply[offset + 3] = (byte)time.Day;
			reply[offset + 4] = (byte)time.Hour;
			reply[offset + 5] = (byte)time.Minute;
		}

		private static int WriteText(string text, byte[] reply)
		{
			byte[] bytes = Gbk.GetBytes(text);
			BitConverter.GetBytes((ushort)bytes.Length).CopyTo(reply, 0);
			bytes.CopyTo(reply, 2);
			return 0;
		}

		/// <summary>Writes the digits of text as BCD, two to a byte.</summary>
		internal static void Bcd(string text, byte[] reply, int offset)
		{
			for (int i = 0; i + 1 < text.Length; i += 2)
			{
				reply[offset + i / 2] = (byte)(((text[i] - '0') << 4) | (text[i + 1] - '0'));
			}
		}

		/// <summary>An amount in cents as the card writes it: 6 bytes, little-endian.</summary>
		internal static void Amount48(long cents, byte[] data, int offset)
		{
			Array.Copy(BitConverter.GetBytes(cents), 0, data, offset, 6);
		}

		internal static long Cents(string yuan)
		{
			return (long)Math.Round(decimal.Parse(yuan, System.Globalization.CultureInfo.InvariantCulture) * 100m);
		}

		/// <summary>The card's "no invoices left" flag: 1 when every volume is used up.</summary>
		internal byte Empty
		{
			get { return (byte)(Stocks.All(s => s.Next > s.End) ? 1 : 0); }
		}

		/// <summary>A rate list: its length, each rate in tenths of a percent, their byte sum.</summary>
		private static void RateBlock(int[] rates, byte[] data, int offset)
		{
			data[offset] = (byte)(rates.Length + 1);
			byte sum = 0;
			for (int i = 0; i < rates.Length; i++)
			{
				data[offset + 1 + i] = (byte)(rates[i] * 10);
				sum += data[offset + 1 + i];
			}
			data[offset + 1 + rates.Length] = sum;
		}

		/// <summary>The card-data block the card gives when it is opened or restarted.</summary>
		private void WriteCardData(byte[] data)
		{
			DateTime clock = Clock;
			data[0] = (byte)int.Parse(Text("invoiceLimitExponent"));
			data[1] = (byte)(Machine >> 8);
			data[45] = (byte)Machine;
			data[43] = (byte)(Machine == 0 ? 1 : 0);
			Gbk.GetBytes(Text("taxCode").PadRight(16).Substring(0, 16)).CopyTo(data, 2);
			Bcd(clock.ToString("yyyyMMddHHmmss"), data, 18);
			Bcd(new DateTime(clock.Year, clock.Month, 1).AddMonths(1).ToString("yyyyMMdd"), data, 32);
			data[40] = Empty;
			byte[] name = Gbk.GetBytes(Text("corporation"));
			data[46] = (byte)name.Length;
			name.CopyTo(data, 47);
			Bcd(new DateTime(clock.Year, clock.Month, 1).AddMonths(-1).ToString("yyyyMM") + "150000", data, 155);
			data[161] = (byte)(Text("companyType") == "" ? 0 : int.Parse(Text("companyType")));
			int[] rates = ((string)Profile.Element("rates")).Split(',').Select(int.Parse).ToArray();
			RateBlock(rates, data, 177);
			RateBlock(rates, data, 207);
			data[237] = 0xAA;
			MemoryStream auth = new MemoryStream();
			foreach (XElement a in Profile.Elements("auth"))
			{
				byte[] record = new byte[20];
				record[0] = (byte)(int)a.Attribute("type");
				Amount48(Cents((string)a.Attribute("invoiceLimit")), record, 1);
				Amount48(Cents((string)a.Attribute("monthLimit")), record, 7);
				Amount48(Cents((string)a.Attribute("redLimit")), record, 13);
				List<XElement> items = a.Elements("rate").ToList();
				record[19] = (byte)items.Count;
				auth.Write(record, 0, 20);
				foreach (XElement item in items)
				{
					auth.Write(BitConverter.GetBytes((int)item.Attribute("item")), 0, 3);
					auth.Write(BitConverter.GetBytes((int)((decimal)item.Attribute("value") * 1000)), 0, 3);
				}
			}
			int p = WriteTags(data, Tag(data, 238, 6, Summed(auth)));
			data[p] = 0;
			data[p + 1] = 0;
			data[p + 2] = 0;
			data[4096] = (byte)'0';
			data[4097] = (byte)'0';
			for (int i = 0; i < 3; i++)
			{
				data[4098 + i] = Convert.ToByte(Text("region").Substring(i * 2, 2), 16);
			}
			WriteTypeRecords(data, 4101);
			data[4338] = (byte)int.Parse(Text("taxpayerKind"));
			Encoding.ASCII.GetBytes(Text("industry").PadRight(10, '0').Substring(0, 10)).CopyTo(data, 4339);
			data[4349] = (byte)'0';
			List<XElement> auths = Profile.Elements("auth").ToList();
			int length = 20 * auths.Count + 3;
			BitConverter.GetBytes((ushort)length).CopyTo(data, 4355);
			for (int i = 0; i < auths.Count; i++)
			{
				int o = 4357 + 20 * i;
				data[o] = (byte)(int)auths[i].Attribute("type");
				Amount48(Cents((string)auths[i].Attribute("invoiceLimit")), data, o + 1);
				Amount48(Cents((string)auths[i].Attribute("offlineLimit")), data, o + 13);
			}
			int end = 4357 + length;
			data[end] = 0xFF;
			data[end + 30] = (byte)int.Parse(Text("cipherVersion"));
			BitConverter.GetBytes(ushort.Parse(Text("effectDate").Substring(0, 4))).CopyTo(data, end + 31);
			data[end + 33] = byte.Parse(Text("effectDate").Substring(4, 2));
			Encoding.ASCII.GetBytes(Text("beginDate")).CopyTo(data, end + 34);
		}

		/// <summary>
		/// The card-data tags the profile may add: industry authorisations (7: a count, each code in
		/// 3 bytes, its name's length and name, then their byte sum), the tax authority (28: a 5-byte
		/// code and the name), the registration text (29) and the refined-oil dates (36).
		/// </summary>
		private int WriteTags(byte[] data, int p)
		{
			List<XElement> industries = Profile.Elements("industryAuth").ToList();
			if (industries.Count > 0)
			{
				MemoryStream block = new MemoryStream();
				block.WriteByte((byte)industries.Count);
				foreach (XElement industry in industries)
				{
					byte[] name = Gbk.GetBytes((string)industry.Attribute("name"));
					block.Write(BitConverter.GetBytes((int)industry.Attribute("code")), 0, 3);
					block.WriteByte((byte)name.Length);
					block.Write(name, 0, name.Length);
				}
				p = Tag(data, p, 7, Summed(block));
			}
			XElement authority = Profile.Element("authority");
			if (authority != null)
			{
				p = Tag(data, p, 28, BitConverter.GetBytes((long)authority.Attribute("code")).Take(5).Concat(Gbk.GetBytes((string)authority.Attribute("name"))).ToArray());
			}
			foreach (XElement text in Profile.Elements("registration").Concat(Profile.Elements("oilDates")))
			{
				p = Tag(data, p, text.Name == "registration" ? 29 : 36, Gbk.GetBytes((string)text));
			}
			return p;
		}

		/// <summary>The block followed by the byte sum of its bytes.</summary>
		private static byte[] Summed(MemoryStream block)
		{
			block.WriteByte((byte)block.ToArray().Sum(b => (int)b));
			return block.ToArray();
		}

		/// <summary>A tag at p: its id, its payload's length in 2 bytes, the payload; gives the next p.</summary>
		private static int Tag(byte[] data, int p, int id, byte[] payload)
		{
			data[p] = (byte)id;
			BitConverter.GetBytes((ushort)payload.Length).CopyTo(data, p + 1);
			payload.CopyTo(data, p + 3);
			return p + 3 + payload.Length;
		}

		/// <summary>The report dates of the kinds 11, 12, 41, 42 and 51: 26-byte records.</summary>
		private void WriteTypeRecords(byte[] data, int offset)
		{
			DateTime month = new DateTime(Clock.Year, Clock.Month, 1);
			int typeRecord = 0;
			foreach (XElement a in Profile.Elements("auth").Where(a => new[] { 11, 12, 41, 42, 51 }.Contains((int)a.Attribute("type"))))
			{
				int o = offset + typeRecord++ * 26;
				data[o] = (byte)(int)a.Attribute("type");
				Bcd(month.AddMonths(-1).ToString("yyyyMM") + "150000", data, o + 8);
				Bcd(month.AddMonths(1).ToString("yyyyMM") + "15", data, o + 14);
				Bcd(month.AddMonths(2).ToString("yyyyMM") + "15", data, o + 18);
			}
		}

		/// <summary>"16": the card's state.</summary>
		private int State(byte[] data)
		{
			data[0] = Empty;
			data[3] = (byte)(Machine == 0 ? 1 : 0);
			data[4] = (byte)Machine;
			data[1000] = (byte)(Machine >> 8);
			WriteTypeRecords(data, 39);
			return 0;
		}

		/// <summary>"31 0": keeps a copy of the card's invoices and volumes.</summary>
		internal int Backup()
		{
			backupInvoices = new List<CardInvoice>(Invoices);
			backupStocks = Stocks.Select(s => new Stock { Type = s.Type, Code = s.Code, Start = s.Start, Next = s.Next, End = s.End }).ToList();
			return 0;
		}

		/// <summary>"31 1 count": puts the copy back when it holds that many invoices.</summary>
		internal int Restore(int count)
		{
			if (backupInvoices == null || backupInvoices.Count != count)
			{
				return 0x2B70;
			}
			Invoices.Clear();
			Invoices.AddRange(backupInvoices);
			Stocks.Clear();
			Stocks.AddRange(backupStocks);
			return 0;
		}

		/// <summary>Signs data with the card's certificate key.</summary>
		internal string Sign(string data)
		{
			using (HMACSHA256 hmac = new HMACSHA256(Gbk.GetBytes(Text("serial") + Text("certPassword"))))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Gbk.GetBytes(data)));
			}
		}
	}
}
