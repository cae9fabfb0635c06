/*
 * Exposes one native entry point from JsDevInfoDll.dll; outLength is passed by reference, so the
 * native call may change it.
 */
#region Using Directives
using System.Runtime.InteropServices;
using Alritec.FTaxBase.Messages;
using MiscHelper;
using StockCrypto;

#endregion

namespace Alritec.FTaxBase
{
	public class WebInvStockAPI
	{
		[DllImport("JsDevInfoDll.dll", EntryPoint = "jsk_operate_r")]
		public static extern int jsk_operate_r(byte command, byte subCommand, short param, string devicePath, byte[] inData, ushort inLength, byte[] outData, ref ushort outLength);
	}
}
