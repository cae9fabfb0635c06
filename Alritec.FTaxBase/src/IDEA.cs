using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// The IDEA block cipher on 8-byte blocks with a 16-byte key.
	/// </summary>
	public class IDEA
	{
		private byte[] key;

		private readonly IdeaEngine encryptor = new IdeaEngine();

		private readonly IdeaEngine decryptor = new IdeaEngine();

		/// <summary>
		/// Keeps a copy of key, so later changes to the caller's array leave it alone. Only the
		/// encryption engine is set up here.
		/// </summary>
		public void GetEncryptoKey(byte[] key)
		{
			this.key = (byte[])key.Clone();
			encryptor.Init(true, new KeyParameter(this.key));
		}

		/// <summary>
		/// Must run after GetEncryptoKey, because it uses the key stored then. A later
		/// GetEncryptoKey does not rekey decryption until this is called again.
		/// </summary>
		public void MakeDecryptoKey()
		{
			decryptor.Init(false, new KeyParameter(key));
		}

		/// <summary>
		/// Processes one 8-byte block, from offset 0 of input into offset 0 of output.
		/// </summary>
		public void Encrypto(byte[] input, byte[] output)
		{
			encryptor.ProcessBlock(input, 0, output, 0);
		}

		public void Decrypto(byte[] input, byte[] output)
		{
			decryptor.ProcessBlock(input, 0, output, 0);
		}
	}
}
