/*
 * Names the modes a tax card can be in, from none to maintain.
 */
#region Using Directives
#endregion

namespace Alritec.FTaxBase
{
	public enum CTaxCardMode
	{
		tcmNone,
		tcmSimulate,
		tcmHave,
		tcmMaintain
	}
}
