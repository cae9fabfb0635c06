// Part of the tax card stand-in: the card's invoice volumes coming in and going out (read from the
// report disk, returned, reclaimed, read from a main machine), its backup, its remote reset
// requests, its feature flags and its refined-oil stock records.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TaxCardStandIn
{
	internal static class VolumeStore
	{
		private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

		private static readonly string[] Functions = { "", "JSP", "BSP", "NInvoiceFunction" };

		internal static int Execute(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			switch (t[0])
			{
				case "9":
					return Read(card, FunctionAt(frame), reply);
				case "10":
					return TakeBack(card, reply);
				case "12":
					return Read(card, "FJ", reply, int.Parse(t[1]), int.Parse(t[2]));
				case "13":
					return t[1] == "3" ? SubMachineReturn(card, int.Parse(t[2]), reply) : Return(card, int.Parse(t[1]), int.Parse(t[2]), reply);
				case "19":
					return Allot(card, int.Parse(t[5]), int.Parse(t[6]), reply);
				case "31":
					return t[1] == "0" ? card.Backup() : card.Restore(int.Parse(t[2]));
				case "29":
					return t[1] == "a" ? Flag(card, int.Parse(t[3]), reply) : 0x2B6E;
				case "35":
					return Oil(card, t, frame, reply);
			}
			return 0x2B6E;
		}

		private static string FunctionAt(byte[] frame)
		{
			int end = Array.IndexOf(frame, (byte)0, 1000);
			return Encoding.ASCII.GetString(frame, 1000, end - 1000);
		}

		/// <summary>
		/// Reads the waiting volumes of a source into the card (at most count of kind when a kind is
		/// given). A volume whose numbers the card already holds is refused: the answer is then
		/// 0x1FE with the refused volumes as 33-byte records from 14.
		/// </summary>
		private static int Read(TaxCardDevice card, string source, byte[] reply, int kind = -1, int count = int.MaxValue)
		{
			List<Stock> incoming = card.Waiting.Where(w => w.Source == source && (kind < 0 || w.Type == kind)).Take(count).ToList();
			List<Stock> refused = new List<Stock>();
			foreach (Stock volume in incoming)
			{
				card.Waiting.Remove(volume);
				if (card.Stocks.Any(s => s.Code == volume.Code && s.Next <= volume.End && volume.Start <= s.End))
				{
					refused.Add(volume);
				}
				else
				{
					card.Stocks.Add(volume);
				}
			}
			reply[0] = card.Empty;
			if (refused.Count == 0)
			{
				return 0;
			}
			BitConverter.GetBytes((ushort)refused.Count).CopyTo(reply, 2);
			BitConverter.GetBytes((ushort)incoming.Count).CopyTo(reply, 4);
			BitConverter.GetBytes((ushort)(incoming.Count - refused.Count)).CopyTo(reply, 6);
			for (int i = 0; i < refused.Count; i++)
			{
				int o = 14 + 33 * i;
				reply[o] = (byte)refused[i].Type;
				BitConverter.GetBytes((ushort)1).CopyTo(reply, o + 1);
				Gbk.GetBytes(refused[i].Code).CopyTo(reply, o + 3);
				BitConverter.GetBytes(refused[i].Start).CopyTo(reply, o + 19);
				BitConverter.GetBytes(refused[i].End + 1 - refused[i].Start).CopyTo(reply, o + 23);
			}
			return 0x1FE;
		}

		/// <summary>"13 kind index": the unused rest of a volume goes back to where kind reads from.</summary>
		private static int Return(TaxCardDevice card, int kind, int index, byte[] reply)
		{
			List<Stock> volumes = card.Stocks.Where(s => s.Next <= s.End).ToList();
			if (index < 0 || index >= volumes.Count || kind < 1 || kind >= Functions.Length)
			{
				return 0x83;
			}
			Stock volume = volumes[index];
			card.Stocks.Remove(volume);
			card.Waiting.Add(new Stock { Type = volume.Type, Code = volume.Code, Start = volume.Next, Next = volume.Next, End = volume.End, Source = Functions[kind] });
			reply[0] = card.Empty;
			return 0;
		}

		/// <summary>"29 a 0 flag 0": [4] 1 when the card has the feature; flag 0 gives the device type at 4.</summary>
		private static int Flag(TaxCardDevice card, int flag, byte[] reply)
		{
			if (flag == 0)
			{
				Gbk.GetBytes(card.Text("deviceType").PadRight(6).Substring(0, 6)).CopyTo(reply, 4);
			}
			else
			{
				reply[4] = (byte)(card.Text("features").Split(',').Contains(flag.ToString()) ? 1 : 0);
			}
			return 0;
		}

		/// <summary>
		/// "35 A|B length" writes the card's oil record from 1000, "35 E length" that of the report
		/// disk; "35 C 0" and "35 F 0" read them back after a 2-byte length.
		/// </summary>
		private static int Oil(TaxCardDevice card, string[] t, byte[] frame, byte[] reply)
		{
			switch (t[1])
			{
				case "A":
				case "B":
				case "E":
					byte[] record = new byte[int.Parse(t[2])];
					Array.Copy(frame, 1000, record, 0, record.Length);
					if (t[1] == "E")
					{
						card.OilReport = record;
					}
					else
					{
						card.Oil = record;
					}
					return 0;
				case "C":
				case "F":
					byte[] held = t[1] == "C" ? card.Oil : card.OilReport;
					BitConverter.GetBytes((ushort)held.Length).CopyTo(reply, 0);
					held.CopyTo(reply, 2);
					return 0;
			}
			return 0x2B6E;
		}

		/// <summary>
		/// "21 O|P length" with a staged tag: "SQ" asks for a reset request (8 bytes at 2), "BG"
		/// followed by the reset data stores that data for the card (O) or the report disk (P).
		/// </summary>
		internal static int RemoteReset(TaxCardDevice card, string target, byte[] staged, byte[] reply)
		{
			string tag = Encoding.ASCII.GetString(staged, 0, 2);
			if (tag == "SQ")
			{
				card.ResetRequests++;
				BitConverter.GetBytes(ulong.Parse(card.Text("serial")) * 100 + (ulong)card.ResetRequests).CopyTo(reply, 2);
				return 0;
			}
			if (tag != "BG")
			{
				return 0x2B6E;
			}
			card.ResetData[target] = staged.Skip(2).ToArray();
			return 0;
		}
	
		/// <summary>
		/// A volume moving between the card and the bureau or another machine: downloaded online
		/// and still locked ("download"), allotted to a sub-machine ("allot"), returned by a
		/// sub-machine ("subreturn") or taken back by the main machine ("mainreturn"), until the
		/// other side's result is written.
		/// </summary>
		internal class Transfer
		{
			public string State;
			public Stock Volume;
			public int Machine;

			/// <summary>The 40-byte voucher of the volume the other side confirms.</summary>
			public byte[] Voucher
			{
				get
				{
					byte[] data = Gbk.GetBytes(State + Volume.Type + Volume.Code + Volume.Next + "-" + Volume.End + "@" + Machine);
					using (var sha = System.Security.Cryptography.SHA256.Create())
					using (var sha1 = System.Security.Cryptography.SHA1.Create())
					{
						return sha.ComputeHash(data).Concat(sha1.ComputeHash(data).Take(8)).ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Writes a transfer in one of the layouts the card answers with: its kind, first number,
		/// count, code, machine and voucher at the given offsets, the count as 2 or 4 bytes.
		/// </summary>
		private static int Write(Transfer transfer, byte[] reply, int kind, int number, int count, bool longCount, int code, int machine, int voucher)
		{
			if (transfer == null)
			{
				return 0x2B71;
			}
			uint invoices = transfer.Volume.End + 1 - transfer.Volume.Next;
			reply[kind] = (byte)transfer.Volume.Type;
			BitConverter.GetBytes(transfer.Volume.Next).CopyTo(reply, number);
			(longCount ? BitConverter.GetBytes(invoices) : BitConverter.GetBytes((ushort)invoices)).CopyTo(reply, count);
			InvoiceStore.WriteCode(transfer.Volume.Code, reply, code);
			BitConverter.GetBytes((ushort)transfer.Machine).CopyTo(reply, machine);
			transfer.Voucher.CopyTo(reply, voucher);
			return 0;
		}

		private static Transfer First(TaxCardDevice card, string state, int type = -1)
		{
			return card.Transfers.FirstOrDefault(x => x.State == state && (type < 0 || x.Volume.Type == type));
		}

		/// <summary>The last count unused invoices of the card's first volume of a kind that has them, taken out of its stock.</summary>
		private static Stock TakeOut(TaxCardDevice card, int type, uint count)
		{
			Stock stock = card.Stocks.FirstOrDefault(s => s.Type == type && s.Next <= s.End && s.End + 1 - s.Next >= count);
			if (stock == null)
			{
				return null;
			}
			Stock taken = new Stock { Type = type, Code = stock.Code, Start = stock.End + 1 - count, Next = stock.End + 1 - count, End = stock.End };
			stock.End -= count;
			return taken;
		}

		/// <summary>"19 2 protocol machine flag kind count": allots invoices of the card to a sub-machine.</summary>
		private static int Allot(TaxCardDevice card, int type, int count, byte[] reply)
		{
			Stock taken = count > 0 ? TakeOut(card, type, (uint)count) : null;
			if (taken == null)
			{
				return 0x2B71;
			}
			Transfer transfer = new Transfer { State = "allot", Volume = taken, Machine = 1 };
			card.Transfers.Add(transfer);
			card.Waiting.Add(new Stock { Type = type, Code = taken.Code, Start = taken.Start, Next = taken.Next, End = taken.End, Source = "FJ" });
			return Write(transfer, reply, 3, 4, 13, false, 8, 15, 17);
		}

		/// <summary>"13 3 kind": a sub-machine sends the rest of its volume of a kind back to the main machine.</summary>
		private static int SubMachineReturn(TaxCardDevice card, int type, byte[] reply)
		{
			Stock stock = card.Stocks.FirstOrDefault(s => s.Type == type && s.Next <= s.End);
			if (stock == null)
			{
				return 0x2B71;
			}
			Stock taken = TakeOut(card, type, stock.End + 1 - stock.Next);
			Transfer transfer = new Transfer { State = "subreturn", Volume = taken, Machine = card.Machine };
			card.Transfers.Add(transfer);
			card.Waiting.Add(new Stock { Type = type, Code = taken.Code, Start = taken.Start, Next = taken.Next, End = taken.End, Source = "RETURN" });
			reply[0] = card.Empty;
			return Write(transfer, reply, 3, 4, 13, false, 8, 15, 17);
		}

		/// <summary>"10": the main machine takes back the volumes its sub-machines returned.</summary>
		private static int TakeBack(TaxCardDevice card, byte[] reply)
		{
			foreach (Stock volume in card.Waiting.Where(w => w.Source == "RETURN").ToList())
			{
				card.Transfers.Add(new Transfer { State = "mainreturn", Volume = volume, Machine = 1 });
			}
			return Read(card, "RETURN", reply);
		}

		/// <summary>
		/// The "21" commands of volume transfers: search a pending transfer (C, N, j, l, J) and write
		/// the other side's result for it (D, M, k, m, K).
		/// </summary>
		internal static int Function21(TaxCardDevice card, string letter, byte[] staged, byte[] reply)
		{
			Transfer transfer;
			switch (letter)
			{
				case "C":
					return Write(First(card, "download", staged[0]), reply, 2, 3, 7, false, 9, 54, 14);
				case "N":
					return Write(First(card, "download", staged[1]), reply, 2, 3, 7, true, 11, 16, 18);
				case "j":
					return Write(First(card, "allot"), reply, 2, 3, 12, false, 7, 14, 16);
				case "l":
					return Write(First(card, "subreturn"), reply, 2, 3, 12, false, 7, 14, 16);
				case "J":
					return Write(First(card, "mainreturn"), reply, 2, 3, 12, false, 7, 14, 16);
				case "D":
				case "M":
					byte[] voucher = staged.Skip(letter == "M" ? 1 : 0).Take(40).ToArray();
					transfer = card.Transfers.FirstOrDefault(x => x.State == "download" && x.Voucher.SequenceEqual(voucher));
					if (transfer == null)
					{
						return 0x2B71;
					}
					card.Transfers.Remove(transfer);
					if (letter == "M" || staged[staged.Length - 1] == 0)
					{
						card.Stocks.Add(transfer.Volume);
					}
					return 0;
				case "k":
				case "m":
				case "K":
					transfer = First(card, letter == "k" ? "allot" : letter == "m" ? "subreturn" : "mainreturn");
					if (transfer == null)
					{
						return 0x2B71;
					}
					card.Transfers.Remove(transfer);
					return 0;
			}
			return 0x2B6E;
		}
}
}
