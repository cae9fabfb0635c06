/*
 * Computes a 16-byte block hash incrementally. Update buffers input into a 16-word block and runs
 * Transform each time 64 bytes are complete, and Transform folds the block into a 4-word state
 * over 64 steps. FinishHash pads the last block, appends the bit count and copies out the state
 * bytes. Call Update any number of times, then FinishHash once; InitState runs only from the
 * constructor, so an instance is not reset after finishing.
 */
using System;

namespace StockCrypto
{
	internal class Md5Hasher
	{
		/// <summary>
		/// Sixty-four constants, one added in each step of Round and indexed by that step.
		/// </summary>
		private static uint[] SineTable = new uint[]
		{
			3614090360u,
			3905402710u,
			606105819u,
			3250441966u,
			4118548399u,
			1200080426u,
			2821735955u,
			4249261313u,
			1770035416u,
			2336552879u,
			4294925233u,
			2304563134u,
			1804603682u,
			4254626195u,
			2792965006u,
			1236535329u,
			4129170786u,
			3225465664u,
			643717713u,
			3921069994u,
			3593408605u,
			38016083u,
			3634488961u,
			3889429448u,
			568446438u,
			3275163606u,
			4107603335u,
			1163531501u,
			2850285829u,
			4243563512u,
			1735328473u,
			2368359562u,
			4294588738u,
			2272392833u,
			1839030562u,
			4259657740u,
			2763975236u,
			1272893353u,
			4139469664u,
			3200236656u,
			681279174u,
			3936430074u,
			3572445317u,
			76029189u,
			3654602809u,
			3873151461u,
			530742520u,
			3299628645u,
			4096336452u,
			1126891415u,
			2878612391u,
			4237533241u,
			1700485571u,
			2399980690u,
			4293915773u,
			2240044497u,
			1873313359u,
			4264355552u,
			2734768916u,
			1309151649u,
			4149444226u,
			3174756917u,
			718787259u,
			3951481745u
		};

		private static byte[] ShiftTable = new byte[]
		{
			7,
			12,
			17,
			22,
			5,
			9,
			14,
			20,
			4,
			11,
			16,
			23,
			6,
			10,
			15,
			21
		};

		/// <summary>
		/// The pending input block as 16 words; bytes move in and out of it through ToBytes and
		/// ToWords in machine byte order.
		/// </summary>
		private uint[] block;

		private uint[] state;

		private uint[] working;

		/// <summary>
		/// Total bytes hashed so far; its low 6 bits give the offset within the current block.
		/// </summary>
		private uint byteCount;

		public Md5Hasher()
		{
			this.block = new uint[16];
			this.state = new uint[4];
			this.working = new uint[4];
			this.InitState();
		}

		private void InitState()
		{
			this.state[0] = 19088743u;
			this.state[1] = 2309737967u;
			this.state[2] = 4275878552u;
			this.state[3] = 1985229328u;
			this.byteCount = 0u;
		}

		private void Transform()
		{
			for (int i = 0; i < 4; i++)
			{
				this.working[i] = this.state[i];
			}
			// Each step updates one working word and the next step rotates the roles, so the words
			// are updated in the order 0, 3, 2, 1.
			for (int i = 0; i < 64; i++)
			{
				switch (i & 3)
				{
				case 0:
					this.working[0] = this.Round(this.working[0], this.working[1], this.working[2], this.working[3], i);
					break;
				case 1:
					this.working[3] = this.Round(this.working[3], this.working[0], this.working[1], this.working[2], i);
					break;
				case 2:
					this.working[2] = this.Round(this.working[2], this.working[3], this.working[0], this.working[1], i);
					break;
				case 3:
					this.working[1] = this.Round(this.working[1], this.working[2], this.working[3], this.working[0], i);
					break;
				}
			}
			for (int i = 0; i < 4; i++)
			{
				// Adding the result back into state chains this block to all earlier ones.
				this.state[i] += this.working[i];
			}
		}

		private uint Round(uint a, uint b, uint c, uint d, int step)
		{
			// Each group of 16 steps uses its own mixing formula and message word order. For step
			// 17 the index is (1×5+1)&15 = 6, and for step 33 it is (1×3+5)&15 = 8.
			int num = step >> 4;
			switch (num)
			{
			case 0:
				a += (b & c) | ((~b & d) + this.block[step & 15]);
				break;
			case 1:
				a += (b & d) | ((c & ~d) + this.block[(step - 16) * 5 + 1 & 15]);
				break;
			case 2:
				a += b ^ c ^ (d + this.block[(step - 32) * 3 + 5 & 15]);
				break;
			case 3:
				a += c ^ ((b & ~d) + this.block[(step - 48) * 7 & 15]);
				break;
			}
			return b + this.RotateLeft(a + Md5Hasher.SineTable[step], (int)Md5Hasher.ShiftTable[num * 4 + step & 3]);
		}

		private uint RotateLeft(uint value, int shift)
		{
			return value << shift | value >> 32 - shift;
		}

		private byte[] ToBytes(uint[] words)
		{
			int num = words.Length * 4;
			byte[] array = new byte[num];
			for (int i = 0; i < words.Length; i++)
			{
				byte[] bytes = BitConverter.GetBytes(words[i]);
				bytes.CopyTo(array, i * 4);
			}
			return array;
		}

		private uint[] ToWords(byte[] bytes)
		{
			int num = bytes.Length / 4;
			uint[] array = new uint[num];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = BitConverter.ToUInt32(bytes, i * 4);
			}
			return array;
		}

		/// <summary>
		/// Reads input from index 0, so length must not exceed input.Length.
		/// </summary>
		public void Update(byte[] input, uint length)
		{
			int num2 = 0;
			while (length > 0u)
			{
				// For example, with 10 bytes buffered and 60 given, 54 fill the block and trigger
				// Transform, then the loop stores the remaining 6 at offset 0.
				uint num = this.byteCount & 63u;
				byte[] array = this.ToBytes(this.block);
				if (length + num >= 64u)
				{
					uint num3 = num;
					while (num3 < 64u)
					{
						array[(int)num3] = input[num2++];
						num3 += 1u;
					}
					this.block = this.ToWords(array);
					this.Transform();
					length -= 64u - num;
					this.byteCount += 64u - num;
				}
				else
				{
					uint num3 = num;
					while (num3 < num + length)
					{
						array[(int)num3] = input[num2++];
						num3 += 1u;
					}
					this.byteCount += length;
					length = 0u;
				}
				this.block = this.ToWords(array);
			}
		}

		public void FinishHash(byte[] output, uint length)
		{
			uint num = this.byteCount & 63u;
			byte[] array = this.ToBytes(this.block);
			// A marker byte of 1 follows the data. An offset above 55 leaves no room for the
			// 8-byte length, so that block is zero-filled and processed, and a second block is
			// started with words 0-13 cleared.
			array[(int)num] = 1;
			if (num > 55u)
			{
				uint num2 = num + 1u;
				while (num2 < 64u)
				{
					array[(int)num2] = 0;
					num2 += 1u;
				}
				this.block = this.ToWords(array);
				this.Transform();
				for (int i = 0; i < 14; i++)
				{
					this.block[i] = 0u;
				}
				array = this.ToBytes(this.block);
			}
			else
			{
				uint num2 = num + 1u;
				while (num2 < 56u)
				{
					array[(int)num2] = 0;
					num2 += 1u;
				}
			}
			this.block = this.ToWords(array);
			// The byte count times eight goes in word 15 and its top three bits in word 14.
			// Because byteCount is a uint, the count wraps after 4 GiB of input.
			this.block[14] = this.byteCount >> 29;
			this.block[15] = this.byteCount << 3;
			this.Transform();
			byte[] array2 = this.ToBytes(this.state);
			// Copies the first length bytes of the 16-byte state, so length must be at most 16.
			for (int i = 0; i < length; i++)
			{
				output[i] = array2[i];
			}
		}
	}
}
