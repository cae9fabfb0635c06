using System;

namespace Alritec.FTaxBase
{
	public class ErrInvFace
	{
		public int Type;

		public int ErrNo;

		public string InvCode;

		public uint InvNo;

		public int Count;

		public byte[] Reserve;

		public ErrInvFace()
		{
			// Reserve always starts as six zero bytes.
			Reserve = new byte[6];
		}
	}
}
