namespace Alritec.FTaxBase
{
	/// <summary>
	/// Invoice kinds; each value is the code the card uses for it.
	/// </summary>
	public enum InvoiceType
	{
		/// <summary>
		/// ParseTaxCardData maps any card code without a member here to bk1.
		/// </summary>
		special = 0,
		Special_Machine = 1,
		common = 2,
		transportation = 11,
		vehiclesales = 12,
		volticket = 41,
		secondhandcar = 42,
		Electronic = 51,
		InvoiceTypeOfTollForCar = 252,
		InvoiceTypeOfBillServer = 253,
		InvoiceTypeOfBankDraft = 254,
		bk1 = 255
	}

	public enum ECardType
	{
		ectDefault,
		ectKPN,
		ectSK,
		ectNewBulky,
		ECTVATTaxCard,
		CTYPE_MEMORY,
		/// <summary>
		/// ECT_None and ectDefault share the value 0, so they compare equal, and ToString may print
		/// either name.
		/// </summary>
		ECT_None = ectDefault
	}

	public enum DrvState
	{
		dsClose,
		dsFirstPasswd,
		dsSecondPasswd,
		dsInvReturn,
		dsInvAllot,
		dsOpen
	}

	public enum RepResult
	{
		rrSuccess,
		rrNextCard,
		rrFault
	}

	public enum InvResult
	{
		irSuccess,
		irFault,
		irWaste
	}

	public enum ExtInvType : byte
	{
	}
}
