/*
 * Holds date and time fields in declared order, so the layout matches what native code expects.
 */
#region Using Directives
using System.Runtime.InteropServices;

#endregion

namespace Alritec.FTaxBase
{
	[StructLayout(LayoutKind.Sequential)]
	public struct DATE_TIME
	{
		public ushort year;

		public byte month;

		public byte day;

		public byte hour;

		public byte min;

		public byte sec;

		public byte Reserved;
	}
}
