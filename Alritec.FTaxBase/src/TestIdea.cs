/*
 * Encrypts or decrypts a file block by block with IDEA, keyed from a fixed 16-byte seed and, for
 * modes below 3, the password. Even modes encrypt and odd modes decrypt. In each block the first 8
 * bytes are masked with the key and then become key bytes 8 to 15, so every block is rekeyed from
 * its own plaintext header.
 */
#region Using Directives
using System.IO;
using System.Runtime.ConstrainedExecution;
using StockCrypto;

#endregion

namespace Alritec.FTaxBase
{
	public class TestIdea
	{
		private string password;

		public TestIdea(string password) {
			this.password = "";
			this.password = password;
		}

		public int FileCrypto(int mode, string sourcePath, string targetPath, int blockSize)
		{
			byte[] array = new byte[blockSize];
			byte[] array2 = new byte[blockSize];
			byte[] bytes = System.Text.Encoding.GetEncoding("GBK").GetBytes("1234567890abcdef");
			// Pads the stored password to 16 characters in place, so the padding carries over to
			// later calls.
			password = password.PadRight(16, ' ');
			if (mode < 3) {
				byte[] bytes2 = System.Text.Encoding.GetEncoding("GBK").GetBytes(password);
				// Only the first 15 password bytes are folded in, at i%8, so key bytes 0 to 6
				// receive two bytes each and byte 7 receives one.
				for (int i = 0; i < 15; i++) {
					bytes[i % 8] ^= bytes2[i];
				}
			}

			IDEA iDEA = new IDEA();
			iDEA.GetEncryptoKey(bytes);
			iDEA.MakeDecryptoKey();
			int result = 0;
			using (FileStream bufferedStream = File.Open(sourcePath, FileMode.Open, FileAccess.Read)) {
				using (FileStream bufferedStream2 = new FileStream(targetPath, FileMode.Create, FileAccess.Write)) {
					int num = bufferedStream.Read(array, 0, blockSize);
					while (num > 0) {
						if (mode % 2 == 0) {
							for (int j = 0; j < 8; j++) {
								// Encrypting gives c = ~p ^ k and decrypting gives ~(c ^ k), which
								// restores p, so both ends see the same header bytes for the
								// rekeying.
								array2[j] = (byte)(~array[j] ^ bytes[j]);
							}

							for (int j = 0; j < 8; j++) {
								bytes[j + 8] = array[j];
							}

							iDEA.GetEncryptoKey(bytes);
							int num2 = (num - 8) / 8;
							for (int j = 0; j < num2; j++) {
								if (mode < 3) {
									for (int k = 0; k < 8; k++) {
										// In modes below 3, each byte is XORed with its offset
										// minus 8; the byte at offset 19, for example, is XORed
										// with 11.
										array[j * 8 + 8 + k] ^= (byte)(j * 8 + k);
									}
								}

								byte[] subArray = CommonTool.GetSubArray(array, 8 + j * 8, 8);
								byte[] subArray2 = CommonTool.GetSubArray(array2, 8 + j * 8, 8);
								iDEA.Encrypto(subArray, subArray2);
								CommonTool.SetInBytes(array2, subArray2, 8 + j * 8);
							}
						} else {
							for (int j = 0; j < 8; j++) {
								array2[j] = (byte)(~(array[j] ^ bytes[j]));
							}

							for (int j = 0; j < 8; j++) {
								bytes[j + 8] = array2[j];
							}

							iDEA.GetEncryptoKey(bytes);
							iDEA.MakeDecryptoKey();
							int num2 = (num - 8) / 8;
							for (int j = 0; j < num2; j++) {
								byte[] subArray3 = CommonTool.GetSubArray(array, 8 + j * 8, 8);
								byte[] array4 = new byte[8];
								iDEA.Decrypto(subArray3, array4);
								CommonTool.SetInBytes(array2, array4, 8 + j * 8);
								if (mode < 3) {
									for (int l = 0; l < 8; l++) {
										array2[j * 8 + 8 + l] ^= (byte)(j * 8 + l);
									}
								}
							}
						}

						// Bytes after the last full group of 8 are copied without change.
						int num5 = num / 8 * 8;
						for (int j = num5; j < num; j++) {
							array2[j] = array[j];
						}

						bufferedStream2.Write(array2, 0, num);
						num = bufferedStream.Read(array, 0, blockSize);
					}
				}
			}

			// Always returns 0; I/O failures surface as exceptions from the streams.
			return result;
		}
	}
}
