/*
 * Holds an oil stock snapshot parsed from a 324-byte record: a serial number with an operation
 * type, one optional cached item, and a list of stock items stored DES-encrypted. The constructor
 * keeps the raw bytes and calls Load, which appends to the list. Reset clears the in-memory state
 * and parses those same bytes again. Serialize writes the current state back into the layout that
 * Load reads.
 */
using StockCrypto;

namespace Alritec.FTaxBase
{
	public class OilInventory
	{
		private byte[] rawData;

		private string serialNumber;

		private int opType;

		private OilInventoryItem stockCache;

		private System.Collections.Generic.List<OilInventoryItem> stock;

		public string SLLSH
		{
			get
			{
				return this.serialNumber;
			}
			set
			{
				this.serialNumber = value;
			}
		}

		public int OPType
		{
			get
			{
				return this.opType;
			}
			set
			{
				this.opType = value;
			}
		}

		public OilInventoryItem OilStockCache
		{
			get
			{
				return this.stockCache;
			}
			set
			{
				this.stockCache = value;
			}
		}

		public System.Collections.Generic.List<OilInventoryItem> OilStock
		{
			get
			{
				return this.stock;
			}
		}

		/// <summary>
		/// Linear search that returns the first item whose type id matches, or null when none does.
		/// </summary>
		public OilInventoryItem this[int typeId]
		{
			get
			{
				OilInventoryItem result = null;
				foreach (OilInventoryItem current in this.stock)
				{
					if (current.GetOilTypeId() == typeId)
					{
						result = current;
						break;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Same first-match search by code, using ordinal string equality; returns null when the
		/// code is absent.
		/// </summary>
		public OilInventoryItem this[string code]
		{
			get
			{
				OilInventoryItem result = null;
				foreach (OilInventoryItem current in this.stock)
				{
					if (current.Code == code)
					{
						result = current;
						break;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Stock must be cleared first because Load only appends. Parsing rawData again restores
		/// the state as constructed, so any changes made since are lost; a null rawData leaves
		/// everything empty.
		/// </summary>
		public void Reset()
		{
			this.serialNumber = string.Empty;
			this.opType = -1;
			this.stockCache = null;
			this.stock.Clear();
			this.Load(this.rawData);
		}

		/// <summary>
		/// Layout, with every unset byte 255: bytes 0-31 hold the serial as UTF-8, 32 the op type
		/// plus one, 33 the cache type id, 34-41 the cache value as a double, 88-89 the ciphertext
		/// length as a ushort, and 90 onward the encrypted stock records.
		/// </summary>
		internal byte[] Serialize()
		{
			byte[] array = new byte[324];
			for (int i = 0; i < 324; i++)
			{
				array[i] = 255;
			}
			if (!string.IsNullOrWhiteSpace(this.serialNumber))
			{
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(this.serialNumber);
				// Serial bytes beyond 32 are cut, and the op type is written only together with a
				// serial, so an op type of -1 is stored as 0.
				System.Array.Copy(bytes, array, System.Math.Min(bytes.Length, 32));
				array[32] = (byte)(this.opType + 1);
			}
			if (this.stockCache != null)
			{
				array[33] = (byte)this.stockCache.GetOilTypeId();
				// The decimal passes through a double, so values with more digits than a double
				// holds lose precision.
				System.BitConverter.GetBytes((double)this.stockCache.Value).CopyTo(array, 34);
			}
			if (this.stock != null && this.stock.Count > 0)
			{
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				// Each record is 9 bytes: a type id byte followed by the 8-byte double value.
				for (int i = 0; i < this.stock.Count; i++)
				{
					memoryStream.WriteByte((byte)this.stock[i].GetOilTypeId());
					byte[] bytes2 = System.BitConverter.GetBytes((double)this.stock[i].Value);
					memoryStream.Write(bytes2, 0, bytes2.Length);
				}
				byte[] plain = memoryStream.ToArray();
				byte[] array2 = DesCipher.Encrypt(plain);
				ushort value = (ushort)array2.Length;
				byte[] bytes3 = System.BitConverter.GetBytes(value);
				// The ciphertext must fit in the 234 bytes after offset 90. With 8-byte zero
				// padding at most 25 records fit (25×9 = 225, padded to 232), and a longer array
				// makes CopyTo throw.
				bytes3.CopyTo(array, 88);
				if (value > 0)
				{
					array2.CopyTo(array, 90);
				}
			}
			else
			{
				// GetBytes(0) yields a 4-byte int, so bytes 88-91 become zero; Load then reads
				// length 0 and adds no items.
				byte[] bytes4 = System.BitConverter.GetBytes(0);
				bytes4.CopyTo(array, 88);
			}
			return array;
		}

		internal OilInventory(byte[] data)
		{
			this.serialNumber = string.Empty;
			this.opType = -1;
			this.stock = new System.Collections.Generic.List<OilInventoryItem>();
			this.rawData = data;
			this.Load(data);
		}

		private void Load(byte[] data)
		{
			if (data == null)
			{
				return;
			}
			TaxCardLogger.Debug("解析业务流水号");
			bool flag = false;
			// The serial counts as present if any of its 32 bytes is not 255.
			for (int i = 0; i < 32; i++)
			{
				if (data[i] != 255)
				{
					flag = true;
				}
			}
			if (flag)
			{
				// The serial ends at the first 255 byte, or runs the full 32 bytes if there is
				// none.
				int length = System.Array.IndexOf(data, (byte)255, 0, 32);
				this.serialNumber = System.Text.Encoding.UTF8.GetString(data, 0, length < 0 ? 32 : length);
				// A stored byte of 0 gives op type -1, matching what Serialize writes.
				this.opType = (int)(data[32] - 1);
			}
			TaxCardLogger.Debug("解析库存退回缓存数");
			// A type byte of 255 means there is no cached item, so type id 255 cannot be stored as
			// one.
			if (data[33] != 255)
			{
				decimal d = (decimal)System.BitConverter.ToDouble(data, 34);
				this.stockCache = new OilInventoryItem((int)data[33], d.ToString());
			}
			TaxCardLogger.Debug("解析库存数据");
			// Both length bytes at 255 mean the stock area was never written.
			if (data[88] != 255 || data[89] != 255)
			{
				ushort num = System.BitConverter.ToUInt16(data, 88);
				byte[] array = new byte[(int)num];
				System.Array.Copy(data, 90, array, 0, (int)num);
				byte[] array2 = DesCipher.Decrypt(array);
				if (array2 != null && array2.Length >= 9)
				{
					int num2 = 0;
					// Records are read 9 bytes at a time, and a shorter tail such as cipher
					// padding is skipped: 2 records are 18 bytes, padded to 24, leaving 6 bytes
					// ignored. A type id unknown to OilInventoryItem throws, leaving the earlier
					// items already added.
					while (num2 < array2.Length && array2.Length - num2 >= 9)
					{
						decimal d;
						d = (decimal)System.BitConverter.ToDouble(array2, num2 + 1);
						this.stock.Add(new OilInventoryItem((int)array2[num2], d.ToString()));
						num2 += 9;
					}
				}
			}
		}
	}
}
