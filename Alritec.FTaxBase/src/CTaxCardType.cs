/*
 * Lists the tax card kinds; the last four names reuse earlier values, so they compare equal to
 * those members.
 */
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
		tctSpecial,
		tctUserTax = tctAgentInv,
		tctVATTaxEncrypt = tctSpecial,
		TAX_CARD_TYPE_OFFLINE = tctSpecial,
		TAX_CARD_TYPE_DISK = tctSpecial
	}
}
