#region Using Directives
#endregion

namespace Alritec.FTaxBase
{
	public enum CTaxCardType
	{
		tctAddedTax,
		tctFuelTax,
		tctWasteOld,
		tctAgentInv,
		tctBizCommerce,
		tctCommonInv,
		tctMultiInv,
		tctSpecial
	}
}
