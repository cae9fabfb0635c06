using System.Collections.Generic;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// The card's state as read from the card-data block and the "16" state command.
	/// </summary>
	public class TaxStateInfo
	{
		public long InvLimit;
		public string TaxCode;
		public string DriverVersion;
		public ushort IsInvEmpty;
		public byte IsRepReached;
		public byte IsLockReached;
		public byte IsMainMachine;
		public byte IsWithChild;
		public ushort MachineNumber;
		public byte CompanyType;
		public byte TutorialFlag;
		public byte BigAmountInvCount;
		public byte MajorVersion;
		public byte MinorVersion;
		public string CompanyAuth;
		public byte LockedDays;
		public byte ICCardNo;
		public byte ICBuyInv;
		public byte ICRetInv;
		public byte TBCardNo;
		public byte TBBuyInv;
		public byte TBRetInv;
		public ushort ushort_0;
		public ushort ushort_1;
		public ushort ushort_2;
		public ushort ushort_3;
		public ushort ushort_4;
		public ushort ushort_5;
		public ushort ushort_6;
		public ushort ushort_7;
		public ushort ushort_8;
		public ushort ushort_9;
		public ushort ushort_10;
		/// <summary>
		/// Initialized here so GetInvTypeInfo never runs on a null list.
		/// </summary>
		public List<InvTypeInfo> InvTypeInfo = new List<InvTypeInfo>();

		/// <summary>
		/// The state of one invoice kind, or an empty record when the card holds none.
		/// </summary>
		public InvTypeInfo GetInvTypeInfo(InvoiceType invType)
		{
			// Find returns the default of InvTypeInfo when nothing matches; with duplicates the
			// first match wins.
			return InvTypeInfo.Find(i => i.InvType == (int)invType);
		}
	}
}
