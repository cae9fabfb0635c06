/*
 * Names the two device kinds the library tells apart.
 */
#region Using Directives
using MiscHelper;

#endregion

namespace Alritec.FTaxBase
{
	public enum DeviceType
	{
		UsbKey2,
		TB
	}
}
