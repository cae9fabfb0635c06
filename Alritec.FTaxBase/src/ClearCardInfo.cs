/*
 * Holds an invoice kind, an invoice period and a time string as one value.
 */
#region Using Directives

#endregion

namespace Alritec.FTaxBase
{
	public struct ClearCardInfo
	{
		public ushort InvKind;

		public ushort InvPeriod;

		public string CSTime;
	}
}
