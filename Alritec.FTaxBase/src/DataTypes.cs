using System;
using System.Collections.Generic;

namespace Alritec.FTaxBase
{
	public struct InvCodeNum
	{
		public string InvNum;
		public string InvTypeCode;
		public string EndNum;
	}

	public class InvoiceResult
	{
		public string InvCipher;
		public DateTime InvDate;
		public string CipherVersion;
		public string InvVerify;
		public byte RapPeriod;
		public string InvIndex;
		public string InvSeqNo;
		public InvResult InvResultEnum;
	}

	public class InvWasteResult
	{
		public string AddrIndex;
		public DateTime WasteTime;
	}

	public class InvDetail
	{
		public string SaleTaxCode;
		public bool CancelFlag;
		public uint InvNo;
		public int TaxClass;
		public double Amount;
		public double Tax;
		public DateTime Date;
		public string BuyTaxCode;
		public string TypeCode;
		public int InvType;
		public ushort ClientNum;
		public ushort InvRepPeriod;
		public byte[] OldTypeCode;
		public string OldInvNo;
		public string MW;
		public string JYM;
		public byte[] SignBuffer;
		public string Index;
		public bool IsUpload;
		public DateTime WasteTime;
		public string InvSqeNo;
		public string KeyFlagNo;
		public string InvQryNo;
	}

	public struct InvSimpleDetail
	{
		public uint InvNo;
		public string TypeCode;
		public string Index;
		public DateTime OffTime;
	}

	public struct OfflineInvAmount
	{
		public double InvTotalAmount;
		public double InvAmount;
	}

	public class InvVolumeFace
	{
		public uint InvNo;
		public int Remain;
		public ushort BuyMonth;
		public ushort BuyDay;
		public ushort BuyHour;
		public ushort BuyMinute;
		public string InvCode;
		public byte Type;
		public byte InvLimit;
		public int Count;
		public byte Flag;
	}

	public class InvVolumeApp
	{
		public int InvType;
		public string TypeCode;
		public uint HeadCode;
	}

	public class InvReadReValue
	{
		public ReadNewInfoTotal NoReadInvStock;
		public List<InvVolumeApp> ReadNewInvStock;
	}

	public class ReadNewInfoTotal
	{
		public ushort InvFailed;
		public ushort InvNum;
		public ushort InvSucess;
		public byte[] Reserve = new byte[6];
		public List<ErrInvFace> ErrInfo = new List<ErrInvFace>();
	}

	public class TaxReportResult
	{
		public string ReportDate;
		public string NewOldFlag;
		public string CurPeriod;
		public string Period;
	}

	public struct TaxRepCommInfo
	{
		public int InvType;
		public ulong InvWasteCount;
		public ulong InvCount;
		public ulong NavInvWasteCount;
		public ulong NavInvCount;
		public double InvWasteAmount;
		public double InvWasteTaxAmount;
		public double InvAmount;
		public double InvTaxAmount;
		public double NavInvWasteAmount;
		public double NavInvWasteTaxAmount;
		public double NavInvAmount;
		public double NavInvTaxAmount;
	}

	/// <summary>
	/// ushort_0 to ushort_5, ICBuyInv, ICRetInv and Reserve each take one byte of a 26-byte card
	/// record. The date strings are built from bytes written as hex digits. See ParseTaxCardData.
	/// </summary>
	public struct InvTypeInfo
	{
		public int InvType;
		public int IsRepTime;
		public int IsLockTime;
		public ushort ushort_0;
		public ushort ushort_1;
		public ushort ushort_2;
		public ushort ushort_3;
		public ushort ushort_4;
		public ushort ushort_5;
		public ushort ICBuyInv;
		public ushort ICRetInv;
		public ushort Reserve;
		public string LastRepDate;
		public string NextRepDate;
		public string LockedDate;
	}

	public class UnlockInvoice
	{
		public byte[] Buffer;
		public int Kind;
		public string Number;
		public int Count;
		public string TypeCode;
		public int Machine;
	}

	/// <summary>
	/// The card's authorisation of one invoice kind: its amount limits and tax rates.
	/// </summary>
	public class PZSQType
	{
		public InvoiceType invType;
		public double InvAmountLimit;
		public double MonthAmountLimit;
		public double ReturnAmountLimit;
		public double OffLineAmoutLimit;
		/// <summary>
		/// For kinds 0 and 2, TaxRate ends up with the no-tax rates and TaxRate2 with the tax
		/// rates, once ParseTaxCardData has run.
		/// </summary>
		public List<TaxRateType> TaxRate = new List<TaxRateType>();
		public List<TaxRateType> TaxRate2 = new List<TaxRateType>();
	}

	/// <summary>
	/// Filled by ParseTaxCardData. Most string fields are single characters or joined lists read
	/// from the card.
	/// </summary>
	public class InvSQInfo
	{
		public List<PZSQType> PZSQType = new List<PZSQType>();
		public string HYSQ;
		public string ZGJGDMMC;
		public string DJKHZC;
		public string PZHYSQ;
		public string SGQYBZ;
		public string DZFPQYBZ;
		public string DXQYBS;
		public string XGMKZPBZ;
		public string ZPPSQ;
		public string FXBZ;
		public string DHYBZ;
		public string NSRXZ;
		public string HYLX;
		public string ESCHYLX;
		public string CPYBZ;
		public string CPYBMDBZ;
		public string TLQYBS;
		public string CPYQYSJ;
		public string CPYJZSJ;
		public string CPYBMDQYSJ;
		public string CPYBMDJZSJ;
		public bool ISTDQY;
		public bool ISTLQY;
		public byte LXSSQ;
		public uint LXKPTIME;

		/// <summary>
		/// The authorisation of the invoice kind with this card code ("0", "2", ...), or null.
		/// </summary>
		public PZSQType GetPZSQType(string invTypeCode)
		{
			// Find returns the first match only. It compares against the decimal text of the enum
			// code, so "00" or " 0" never match. Every unknown kind is stored as bk1, so "255"
			// finds only the first of them.
			return PZSQType.Find(p => ((int)p.invType).ToString() == invTypeCode);
		}

		/// <summary>
		/// Same lookup as GetPZSQType, so the result is null when the kind is not authorised.
		/// </summary>
		public PZSQType this[InvoiceType invType]
		{
			get { return GetPZSQType(((int)invType).ToString()); }
		}
	}

	public class SQXXLIST
	{
		public bool ISXT;
		public bool ISSNY;
		public bool ISZYFP;
		public bool ISPTFP;
		public bool ISHY;
		public bool ISJDC;
		public bool ISESC;
		public bool ISPTFPDZ;
		public bool ISPTFPJSP;
		public bool ISNCPSG;
		public bool ISNCPXS;
		public bool ISXGM;
		public bool ISYBNSR;
		public bool ISTDQY;
		public bool ISTLQY;
		public bool ISDZFPQY;
		public bool ISDXQY;
		public bool ISCPYSC;
		public bool ISCPYJX;
		public bool ISCPYBMD;
	}

	public class InvAmountTaxStati
	{
		public int InvType;
		public string InvTypeStr;
		public ulong PeriodEarlyStockNum;
		public ulong BuyNum;
		public ulong PeriodEndStockNum;
		public ulong ReturnInvNum;
		public ulong AllotInvNum;
		public ulong ReclaimStockNum;
		public ulong PlusInvoiceNum;
		public ulong PlusInvWasteNum;
		public ulong NegativeInvoiceNum;
		public ulong NegativeInvWasteNum;
		/// <summary>
		/// Every AmountTax starts non-null, so totals can be added without null checks.
		/// </summary>
		public AmountTax TaxClass17 = new AmountTax();
		public AmountTax TaxClass16 = new AmountTax();
		public AmountTax TaxClass13 = new AmountTax();
		public AmountTax TaxClass11 = new AmountTax();
		public AmountTax TaxClass10 = new AmountTax();
		public AmountTax TaxClass3 = new AmountTax();
		public AmountTax TaxClass4 = new AmountTax();
		public AmountTax TaxClass6 = new AmountTax();
		public AmountTax TaxClassOther = new AmountTax();
		public AmountTax Total = new AmountTax();

		/// <summary>
		/// Only the kind is set here. Counts start at zero and every AmountTax starts empty.
		/// </summary>
		public InvAmountTaxStati(int invType)
		{
			InvType = invType;
		}
	}
}
