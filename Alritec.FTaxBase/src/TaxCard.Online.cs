/*
 * Extends TaxCard with the online invoice-volume operations of the tax device: querying and
 * confirming downloaded, allotted or returned invoice volumes, remote-reset handshakes, capability
 * flags and building the permission flag set. Most calls follow one path: optionally stage input
 * bytes at the pointer returned by ReadTaxCardWithRetry, build a command with BuildCommandBuffer
 * from a command number and a list of string arguments, send it through ReadTaxCardIntoBuffer,
 * keep the status in _retCode, and decode fixed reply offsets only when that status is 0. Whenever
 * bytes are staged, the second list argument equals the number of bytes written there. Several
 * methods decode the class-level responseBuffer, so a later call overwrites what an earlier one
 * left; others use a local 71680-byte buffer. Decoded volume records land in UnlockInvoice, whose
 * TypeCode comes from ParseTypeCode or BuildInvoiceCode depending on the top two bits of the
 * code's first byte.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq.Expressions;
using StockCrypto;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        /// <summary>
        /// 金税盘网上，获取金税盘未解锁发票
        /// </summary>
        public UnlockInvoice NInvGetUnlockInvoice(int invtype)
        {
            {
                // Gets the staging pointer before anything is written to it; the single
                // invoice-type byte written at offset 0 matches the "1" passed with the "C"
                // argument.
                byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
                IntPtr ins;
                ReadTaxCardWithRetry(inBuffer, out ins);
                // The byte cast keeps only the low 8 bits, so an invtype of 257 is staged as 1.
                Marshal.WriteByte(ins, 0, (byte)invtype);
                List<string> taxInput = new List<string>();
                taxInput.Add("C");
                taxInput.Add("1");
                // Local 70 KB reply buffer (70 × 1024 = 71680), the same size CreateResponseBuffer
                // returns; the shared responseBuffer is not touched here.
                byte[] buffer = new byte[71680];
                byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);
                // Logs the first 20 bytes of the built command in hex, so BuildCommandBuffer must
                // return at least 20 bytes.
                TaxCardLogger.Debug("查询金税盘网上购票已下载未解锁状态输入参数>>>>>>" + BitConverter.ToString(inbuf, 0, 20));
                _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
                UnlockInvoice unlockInv = null;
                // On a non-zero status the method returns null, so callers must check for null
                // before reading fields.
                if (_retCode == 0)
                {
                    unlockInv = new UnlockInvoice();
                    unlockInv.Buffer = new byte[40];
                    // Reply layout: byte 2 is the kind, bytes 3-6 the number as UInt32, bytes 7-8
                    // the count as UInt16, bytes 9-13 the five-byte type code, bytes 14-53 the
                    // 40-byte record; BitConverter reads in host byte order, little-endian on
                    // usual hardware.
                    unlockInv.Kind = buffer[2];
                    unlockInv.Number = BitConverter.ToUInt32(buffer, 3).ToString();
                    unlockInv.Count = BitConverter.ToUInt16(buffer, 7);
                    byte[] tmp = new byte[5];
                    int i;
                    for (i = 9; i < 14; i++)
                    {
                        tmp[i - 9] = buffer[i];
                    }
                    // Checks that both top bits of the first code byte are set: 0xC5 & 0xC0 = 0xC0
                    // takes BuildInvoiceCode, while 0x45 & 0xC0 = 0x40 takes ParseTypeCode over
                    // all five bytes.
                    if ((tmp[0] & 0xC0) != 0xC0)
                    {
                        unlockInv.TypeCode = ParseTypeCode(tmp, (byte)5);
                    }
                    else
                    {
                        unlockInv.TypeCode = BuildInvoiceCode(tmp);
                    }
                    // Copies exactly 40 bytes into the freshly allocated Buffer; the reply must
                    // hold at least 54 bytes, which the 71680-byte buffer always does.
                    for (i = 14; i < 54; i++)
                    {
                        unlockInv.Buffer[i - 14] = buffer[i];
                    }
                }
                return unlockInv;
            }
        }

        /// <summary>
        /// 金税盘网上,写入已下载发票信息写入核对结果信息；
        /// 输入为：1位0=成功；1=失败+52位下载发票信息
        /// </summary>
        public void NInvWirteConfirmResult(int type, byte[] data, int count)
        {
            // Staging order: count bytes of data at offsets 0 to count-1, then the one-byte result
            // type at offset count, giving count+1 bytes in all, which is the length sent with
            // "D". A data array shorter than count throws IndexOutOfRangeException before anything
            // is sent.
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr ins;
            ReadTaxCardWithRetry(inBuffer, out ins);
            for (int i = 0; i < count; i++)
            {
                Marshal.WriteByte(ins, i, data[i]);
            }
            Marshal.WriteByte(ins, count, (byte)type);
            List<string> taxInput = new List<string>();
            taxInput.Add("D");
            taxInput.Add((count+1).ToString());
            byte[] buffer = new byte[71680];
            byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);
            TaxCardLogger.Debug("写入网上购票局端确认结果,调用CallTax开始...");
            _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
            TaxCardLogger.Debug("写入网上购票局端确认结果,调用CallTax结束...");
            // ReadStateInfo runs only after a successful write, so the cached state is refreshed
            // only when the device accepted the result.
            if (_retCode == 0)
            {
                ReadStateInfo();
            }
        }

        /// <summary>
        /// 金税盘云开票，请求一卷发票。如增值税发票数量分配；7:增值税专用发票；11:增值税电子专用发票;9:增值税电子普通发票;51：增值税电子普通发票(卷式)
        /// </summary>
        public UnlockInvoice NInvAllotToSubMachine(string protocol, Int64 ekp, Int64 bz, InvoiceType invoiceType, int count)
        {
            TaxCardLogger.Debug("NInvAllotToSubMachine start>>>>>>>>>>");
            UnlockInvoice unlockInvoice = new UnlockInvoice();
            unlockInvoice.Buffer = null;

            // Arguments go in this order as decimal strings: "2", protocol, ekp, bz, the numeric
            // value of the invoice type and count; they are packed under command 19.
            List<string> taxInput = new List<string>();
            taxInput.Add("2");
            taxInput.Add(protocol);
            taxInput.Add(ekp.ToString());
            taxInput.Add(bz.ToString());
            taxInput.Add(((int)invoiceType).ToString());
            taxInput.Add(count.ToString());
            byte[] arrayCommand = BuildCommandBuffer(19, 0, taxInput);
            // Decodes the shared responseBuffer, so the fields must be read before any other call
            // on this instance reuses that buffer.
            _retCode = ReadTaxCardIntoBuffer(arrayCommand, responseBuffer);
            if (RetCode == 0)
            {
                TaxCardLogger.Debug("NInvAllotToSubMachine60字节：" + BitConverter.ToString(responseBuffer, 0, 60));
                // The sold-out flag here is read as a UInt16 from bytes 0-1.
                _stateInfo.IsInvEmpty = BitConverter.ToUInt16(responseBuffer, 0);
                unlockInvoice.Buffer = new byte[40];

                if (responseBuffer[2] == 0x38)     //55卷票的长度是56如果是专票TLV数据的头：36 卷票长字段用0X38（56）最大Count会547超255正常字段不够用
                {
                    unlockInvoice.Kind = responseBuffer[3];
                    unlockInvoice.Number = BitConverter.ToUInt32(responseBuffer, 4).ToString();
                    // In the long form the count is a 4-byte value at offset 8, placed before the
                    // type code; the cast to Int32 is unchecked by default, so a value above
                    // int.MaxValue would become negative.
                    unlockInvoice.Count = (Int32)BitConverter.ToUInt32(responseBuffer, 8);

                    byte[] tmp = new byte[5];
                    int i;
                    for (i = 12; i < 17; i++)
                    {
                        tmp[i - 12] = responseBuffer[i];
                    }
                    if ((tmp[0] & 0xC0) != 0xC0)
                    {
                        unlockInvoice.TypeCode = ParseTypeCode(tmp, 5);
                    }
                    else
                    {
                        unlockInvoice.TypeCode = BuildInvoiceCode(tmp);
                    }
                    // Machine is a UInt16 at bytes 17-18, and the 40-byte record follows at 19-58.
                    unlockInvoice.Machine = BitConverter.ToUInt16(responseBuffer, 17);
                    for (i = 19; i < 59; i++)
                    {
                        unlockInvoice.Buffer[i - 19] = responseBuffer[i];
                    }
                }
                else
                {
                    // Short form: kind at 3, number at 4-7, type code at 8-12, then count as
                    // UInt16 at 13-14, machine at 15-16 and the record at 17-56; here the count
                    // follows the code instead of preceding it.
                    unlockInvoice.Kind = responseBuffer[3];
                    unlockInvoice.Number = BitConverter.ToUInt32(responseBuffer, 4).ToString();

                    byte[] tmp = new byte[5];
                    int i;
                    for (i = 8; i < 13; i++)
                    {
                        tmp[i - 8] = responseBuffer[i];
                    }
                    if ((tmp[0] & 0xC0) != 0xC0)
                    {
                        unlockInvoice.TypeCode = ParseTypeCode(tmp, 5);
                    }
                    else
                    {
                        unlockInvoice.TypeCode = BuildInvoiceCode(tmp);
                    }
                    unlockInvoice.Count = BitConverter.ToUInt16(responseBuffer, 13);
                    unlockInvoice.Machine = BitConverter.ToUInt16(responseBuffer, 15);
                    for (i = 17; i < 57; i++)
                    {
                        unlockInvoice.Buffer[i - 17] = responseBuffer[i];
                    }
                }

                TaxCardLogger.Debug("NInvAllotToSubMachine解析出40字节：" + BitConverter.ToString(unlockInvoice.Buffer, 0, 40));
            }
            // Unlike NInvGetUnlockInvoice, this method never returns null: on failure the object
            // comes back with Buffer set to null and no other field assigned, so callers test
            // Buffer or RetCode.
            return unlockInvoice;
        }

        /// <summary>
        /// 金税盘网上，查询金税盘未解锁发票
        /// </summary>
        public UnlockInvoice NInvSearchUnlockFromMain()
        {
            TaxCardLogger.Debug("NInvSearchUnlockFromMain start>>>>>>>>>>");
            UnlockInvoice unlockInvoice = new UnlockInvoice();
            unlockInvoice.Buffer = null;

            List<string> taxInput = new List<string>();
            // Nothing is staged for this query, which is why the length argument is "0".
            taxInput.Add("j");
            taxInput.Add("0");
            byte[] arrayCommand = BuildCommandBuffer(21, 0, taxInput);

            _retCode = ReadTaxCardIntoBuffer(arrayCommand, responseBuffer);
            if (RetCode == 0)
            {
                TaxCardLogger.Debug("NInvSearchUnlockFromMain字节：" + BitConverter.ToString(responseBuffer, 0, 60));
                unlockInvoice.Buffer = new byte[40];

                // Reply layout, shared with NRetInvGetSubUnlocks and NRetInvGetMainUnlocks: kind
                // at 2, number at 3-6, type code at 7-11, count at 12-13, machine at 14-15 and the
                // 40-byte record at 16-55.
                unlockInvoice.Kind = responseBuffer[2];
                unlockInvoice.Number = BitConverter.ToUInt32(responseBuffer, 3).ToString();

                byte[] tmp = new byte[5];
                int i;
                for (i = 7; i < 12; i++)
                {
                    tmp[i - 7] = responseBuffer[i];
                }
                if ((tmp[0] & 0xC0) != 0xC0)
                {
                    unlockInvoice.TypeCode = ParseTypeCode(tmp, 5);
                }
                else
                {
                    unlockInvoice.TypeCode = BuildInvoiceCode(tmp);
                }
                unlockInvoice.Count = BitConverter.ToUInt16(responseBuffer, 12);
                unlockInvoice.Machine = BitConverter.ToUInt16(responseBuffer, 14);
                for (i = 16; i < 56; i++)
                {
                    unlockInvoice.Buffer[i - 16] = responseBuffer[i];
                }
                TaxCardLogger.Debug("NInvSearchUnlockFromMain解析出40字节：" + BitConverter.ToString(unlockInvoice.Buffer, 0, 40));
            }
            // As in NInvAllotToSubMachine, failure yields a non-null object whose Buffer is null.
            return unlockInvoice;
        }

        /// <summary>
        /// 金税盘网上，写入已下载发票信息写入核对结果信息；
        /// 输入为：1位0=成功；1=失败+52位下载发票信息
        /// </summary>
        public void NInvWriteConfirmFromMain(byte[] days, int count)
        {
            // Stages the first count bytes of days and sends count as the length with "k"; days
            // must hold at least count bytes or the loop throws.
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr ins;
            ReadTaxCardWithRetry(inBuffer, out ins);
            for (int i = 0; i < count; i++)
            {
                Marshal.WriteByte(ins, i, days[i]);
            }
            List<string> taxInput = new List<string>();
            taxInput.Add("k");
            taxInput.Add(((int)count).ToString());
            byte[] buffer = new byte[71680];
            byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);
            // Only the status is kept in _retCode; nothing is decoded from the reply, and unlike
            // NInvWirteConfirmResult no ReadStateInfo follows a success.
            _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
        }

        /// <summary>
        /// 金税盘网上，查询当前分机上抄的需要退回的发票
        /// </summary>
        public UnlockInvoice NRetInvGetSubUnlocks()
        {
            // Lower-case "l" with "0": no staged input, the device only reports.
            List<string> taxInput = new List<string>();
            taxInput.Add("l");
            taxInput.Add("0");
            byte[] arrayCommand = BuildCommandBuffer(21, 0, taxInput);
            byte[] outputBuffer = new byte[71680];
            TaxCardLogger.Debug(">>>>>>>>>>>>>查询分机网络退票已退回未解锁发票--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(arrayCommand, outputBuffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>查询分机网络退票已退回未解锁发票--结束>>>>>>>>");
            // Returns null on failure, unlike NInvSearchUnlockFromMain, which returns an object
            // with a null Buffer.
            UnlockInvoice unlockInv = null;
            if (_retCode == 0)
            {
                unlockInv = new UnlockInvoice();
                unlockInv.Buffer = new byte[40];

                // Same 56-byte layout as NInvSearchUnlockFromMain, decoded from the local
                // outputBuffer.
                unlockInv.Kind = outputBuffer[2];
                unlockInv.Number = BitConverter.ToUInt32(outputBuffer, 3).ToString();

                byte[] tmp = new byte[5];
                int i;
                for (i = 7; i < 12; i++)
                {
                    tmp[i - 7] = outputBuffer[i];
                }
                if ((tmp[0] & 0xC0) != 0xC0)
                {
                    unlockInv.TypeCode = ParseTypeCode(tmp, 5);
                }
                else
                {
                    unlockInv.TypeCode = BuildInvoiceCode(tmp);
                }
                unlockInv.Count = BitConverter.ToUInt16(outputBuffer, 12);
                unlockInv.Machine = BitConverter.ToUInt16(outputBuffer, 14);
                for (i = 16; i < 56; i++)
                {
                    unlockInv.Buffer[i - 16] = outputBuffer[i];
                }

            }
            return unlockInv;
        }

        /// <summary>
        /// 金税盘网上，分机端在退回发票卷确认完成后，会存储退卷确认信息到本地，需要用户在下一步去云端退回发票卷完成本次退卷操作
        /// </summary>
        public void NRetInvWriteSubResult(byte[] days)
        {
            // The whole days array is staged and its length is sent with "m"; an empty array
            // stages nothing and sends "0".
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr ins;
            TaxCardLogger.Debug(">>>>>>>>>>>>>写入分机网络退回发票确认结果--开始>>>>>>>>");
            ReadTaxCardWithRetry(inBuffer, out ins);
            TaxCardLogger.Debug(">>>>>>>>>>>>>写入分机网络退回发票确认结果--开始>>>>>>>>");
            for (int i = 0; i < days.Length; i++)
            {
                Marshal.WriteByte(ins, i, days[i]);
            }
            List<string> taxInput = new List<string>();
            taxInput.Add("m");
            taxInput.Add(days.Length.ToString());
            byte[] buffer = new byte[71680];
            byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);

            _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
            if (_retCode == 0)
            {
                // State is re-read only when the device accepted the confirmation.
                ReadStateInfo();
            }
        }

        /// <summary>
        /// 金税盘网上，查询当前主机下抄票，可帮助发票上抄的发票--和分机是反过来的
        /// </summary>
        public UnlockInvoice NRetInvGetMainUnlocks()
        {
            List<string> taxInput = new List<string>();
            // Upper-case "J" is a distinct command letter from lower-case "j" and "l", though the
            // reply is decoded with the same offsets.
            taxInput.Add("J");
            taxInput.Add("0");
            byte[] arrayCommand = BuildCommandBuffer(21, 0, taxInput);
            byte[] outputBuffer = new byte[71680];
            TaxCardLogger.Debug(">>>>>>>>>>>>>查询主机网络收回发票已收回未解锁发票--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(arrayCommand, outputBuffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>查询主机网络收回发票已收回未解锁发票--开始>>>>>>>>");
            // Null on failure, so callers must check before reading fields.
            UnlockInvoice unlockInv = null;
            if (_retCode == 0)
            {
                unlockInv = new UnlockInvoice();
                unlockInv.Buffer = new byte[40];

                unlockInv.Kind = outputBuffer[2];
                unlockInv.Number = BitConverter.ToUInt32(outputBuffer, 3).ToString();

                byte[] tmp = new byte[5];
                int i;
                for (i = 7; i < 12; i++)
                {
                    tmp[i - 7] = outputBuffer[i];
                }
                if ((tmp[0] & 0xC0) != 0xC0)
                {
                    unlockInv.TypeCode = ParseTypeCode(tmp, 5);
                }
                else
                {
                    unlockInv.TypeCode = BuildInvoiceCode(tmp);
                }
                unlockInv.Count = BitConverter.ToUInt16(outputBuffer, 12);
                unlockInv.Machine = BitConverter.ToUInt16(outputBuffer, 14);
                for (i = 16; i < 56; i++)
                {
                    unlockInv.Buffer[i - 16] = outputBuffer[i];
                }
            }
            return unlockInv;
        }

        /// <summary>
        /// 金税盘网上，主机端在退回发票卷确认完成后，会存储退卷确认信息到本地，需要用户在下一步去云端退回发票卷完成本次退卷操作
        /// </summary>
        public void NRetInvWriteMainResult(byte[] days)
        {
            // Stages every byte of days; its length, not a separate count parameter, is sent with
            // "K".
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr ins;
            ReadTaxCardWithRetry(inBuffer, out ins);
            for (int i = 0; i < days.Length; i++)
            {
                Marshal.WriteByte(ins, i, days[i]);
            }

            List<string> taxInput = new List<string>();
            taxInput.Add("K");
            taxInput.Add(days.Length.ToString());
            byte[] buffer = new byte[71680];
            byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);
            TaxCardLogger.Debug(">>>>>>>>>>>>>写入主机网络收回发票确认结果--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>写入主机网络收回发票确认结果--开始>>>>>>>>");
            if (_retCode == 0)
            {
                // State is re-read only after a successful write.
                ReadStateInfo();
            }
        }

        /// <summary>
        /// 金税盘网上，分机端退回发票，告诉金税盘需要退回的发票卷类型以及数量
        /// </summary>
        public UnlockInvoice NRetInvSubMachineReturnInvVol(int invtype)
        {
            // The returned object is always non-null; on failure Buffer is never assigned.
            UnlockInvoice unlockInvoice = new UnlockInvoice();
            List<string> taxInput = new List<string>();

            string pipeName = "NInvoiceFunction";

            taxInput.Add("3");
            taxInput.Add(invtype.ToString());
            byte[] arrayCommand = BuildCommandBuffer(13, 0, taxInput);
            // The 16-character pipe name is encoded as GBK and copied into the command at offsets
            // 1000-1015, past the area BuildCommandBuffer fills from the argument list.
            byte[] pipeNameBytes = Encoding.GetEncoding("GBK").GetBytes(pipeName);
            pipeNameBytes.CopyTo(arrayCommand, 1000);
            TaxCardLogger.Debug(">>>>>>>>>>>>>分机通过网络退回发票卷--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(arrayCommand, responseBuffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>分机通过网络退回发票卷--结束>>>>>>>> " + this._retCode + ",返回值：" + BitConverter.ToString(responseBuffer, 0, 100));
            if (RetCode == 0)
            {
                TaxCardLogger.Debug(">>>>>>>>>>>>>1");
                // Only byte 0 is taken as the sold-out flag here, whereas NInvAllotToSubMachine
                // reads a UInt16 from bytes 0-1.
                _stateInfo.IsInvEmpty = responseBuffer[0];   //发票售完标志
                if (responseBuffer[2] == 0x38)     //55卷票的长度是56如果是专票TLV数据的头：36 卷票长字段用0X38（56）最大Count会547超255正常字段不够用
                {
                    unlockInvoice.Buffer = new byte[40];
                    unlockInvoice.Kind = responseBuffer[3];
                    unlockInvoice.Number = BitConverter.ToUInt32(responseBuffer, 4).ToString();
                    // Long-form count: four bytes at offset 8, cast unchecked to int.
                    unlockInvoice.Count = (int)BitConverter.ToUInt32(responseBuffer, 8);
                    byte[] tmp = new byte[5];
                    int i;
                    for (i = 12; i < 17; i++)
                    {
                        tmp[i - 12] = responseBuffer[i];
                    }
                    if ((tmp[0] & 0xC0) != 0xC0)
                    {
                        unlockInvoice.TypeCode = ParseTypeCode(tmp, (byte)5);
                    }
                    else
                    {
                        unlockInvoice.TypeCode = BuildInvoiceCode(tmp);
                    }
                    // Machine at 17-18 and the record at 19-58, the same offsets
                    // NInvAllotToSubMachine uses for the long form.
                    unlockInvoice.Machine = BitConverter.ToUInt16(responseBuffer, 17);
                    for (i = 19; i < 59; i++)
                    {
                        unlockInvoice.Buffer[i - 19] = responseBuffer[i];
                    }
                    TaxCardLogger.Debug(">>>>>>>>>>>>>4");
                }
                else
                {
                    // Short form mirrors NInvAllotToSubMachine: code at 8-12, count at 13-14,
                    // machine at 15-16 and the record at 17-56.
                    unlockInvoice.Buffer = new byte[40];
                    unlockInvoice.Kind = responseBuffer[3];
                    unlockInvoice.Number = BitConverter.ToUInt32(responseBuffer, 4).ToString();
                    TaxCardLogger.Debug(">>>>>>>>>>>>>2");
                    byte[] tmp = new byte[5];
                    int i;
                    for (i = 8; i < 13; i++)
                    {
                        tmp[i - 8] = responseBuffer[i];
                    }
                    if ((tmp[0] & 0xC0) != 0xC0)
                    {
                        unlockInvoice.TypeCode = ParseTypeCode(tmp, 5);
                    }
                    else
                    {
                        unlockInvoice.TypeCode = BuildInvoiceCode(tmp);
                    }
                    TaxCardLogger.Debug(">>>>>>>>>>>>>3");
                    unlockInvoice.Count = BitConverter.ToUInt16(responseBuffer, 13);
                    unlockInvoice.Machine = BitConverter.ToUInt16(responseBuffer, 15);
                    for (i = 17; i < 57; i++)
                    {
                        unlockInvoice.Buffer[i - 17] = responseBuffer[i];
                    }
                    TaxCardLogger.Debug(">>>>>>>>>>>>>4");
                }
            }

            return unlockInvoice;
        }

        /// <summary>
        /// 金税盘网上，主机端向分机索取回发票卷--用于主机收回发票
        /// </summary>
        public UnlockInvoice NRetInvGetFromSubMachine(int invtype, byte[] days)
        {
            // The argument list stays empty; every input is instead written directly into the
            // command at fixed offsets.
            List<string> taxInput = new List<string>();
            byte[] outputBuffer = new byte[71680];
            byte[] arrayCommand = BuildCommandBuffer(10, 0, taxInput);
            byte[] pipeNameBytes = Encoding.GetEncoding("GBK").GetBytes("NInvoiceFunction");
            pipeNameBytes.CopyTo(arrayCommand, 1000);
            // Command layout: pipe name at 1000-1015, days length as UInt16 in host byte order at
            // 1016-1017, days from 1018, invtype at 1058. That leaves room for 40 bytes of days;
            // because invtype is written after the copy, it overwrites the 41st byte of a longer
            // array. A length above 65535 wraps, so 70000 is sent as 4464, and CopyTo throws
            // ArgumentException if the command is too short.
            byte[] daysLength = BitConverter.GetBytes((UInt16)days.Length);
            daysLength.CopyTo(arrayCommand, 1016);
            days.CopyTo(arrayCommand, 1018);
            arrayCommand[1058] = (byte)invtype;
            TaxCardLogger.Debug(">>>>>>>>>>>>>主机网络收回发票卷--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(arrayCommand, outputBuffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>主机网络收回发票卷--结束>>>>>>>>");
            // Returns null in every case; the outcome is visible only through _retCode and
            // RetCode.
            return null;
        }

        /// <summary>
        /// 写入金税盘扩容区网络发票确认结果；
        /// </summary>
        public void NRetInvExtInvConfirm(ExtInvType extInvType, byte[] data, int count)
        {
            // Stages the extension type at offset 0 and then data[0] to data[count-1] at offsets 1
            // to count, so count+1 bytes go with "M".
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr ins;
            ReadTaxCardWithRetry(inBuffer, out ins);
            Marshal.WriteByte(ins, 0, (byte)extInvType);
            for (int i = 1; i < (count + 1); i++)
            {
                Marshal.WriteByte(ins, i, data[i - 1]);
            }
            List<string> taxInput = new List<string>();
            taxInput.Add("M");
            taxInput.Add((count + 1).ToString());
            byte[] buffer = new byte[71680];
            byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);
            TaxCardLogger.Debug(">>>>>>>>>>>>>扩容区网络发票确认结果--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>扩容区网络发票确认结果--结束>>>>>>>>返回值：" + _retCode);
        }

        /// <summary>
        /// 查询金税盘扩容发票区是否存在指定发票种类和数量的未解锁发票；
        /// </summary>
        public UnlockInvoice NRetInvExtSearchUnlock(ExtInvType extInvType, InvoiceType invoiceType)
        {
            // Stays null unless the device answers with status 0.
            UnlockInvoice unlockInvoice = null;
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr ins;
            ReadTaxCardWithRetry(inBuffer, out ins);
            // Two bytes are staged, the extension type and then the invoice type, matching the "2"
            // sent with "N"; both are truncated to their low byte.
            Marshal.WriteByte(ins, 0, (byte)extInvType);
            Marshal.WriteByte(ins, 1, (byte)invoiceType);
            List<string> taxInput = new List<string>();
            taxInput.Add("N");
            taxInput.Add("2");
            byte[] buffer = new byte[71680];
            byte[] inbuf = BuildCommandBuffer(21, 0, taxInput);
            TaxCardLogger.Debug(">>>>>>>>>>>>>查询扩容缓存区未解锁发票--开始>>>>>>>>");
            _retCode = ReadTaxCardIntoBuffer(inbuf, buffer);
            TaxCardLogger.Debug(">>>>>>>>>>>>>查询扩容缓存区未解锁发票--结束>>>>>>>>返回值：" + _retCode);
            if (_retCode == 0)
            {
                unlockInvoice = new UnlockInvoice();
                unlockInvoice.Buffer = new byte[40];
                // Layout: kind at 2, number at 3-6, count as UInt32 at 7-10, type code at 11-15,
                // machine at 16-17, record at 18-57, the long-form order without a leading tag
                // byte.
                unlockInvoice.Kind = buffer[2];
                unlockInvoice.Number = BitConverter.ToUInt32(buffer, 3).ToString();
                // Unchecked cast: a count above int.MaxValue would become negative.
                unlockInvoice.Count = (int)BitConverter.ToUInt32(buffer, 7);
                byte[] tmp = new byte[5];
                int i;
                for (i = 11; i < 16; i++)
                {
                    tmp[i - 11] = buffer[i];
                }
                if ((tmp[0] & 0xC0) != 0xC0)
                {
                    unlockInvoice.TypeCode = ParseTypeCode(tmp, (byte)5);
                }
                else
                {
                    unlockInvoice.TypeCode = BuildInvoiceCode(tmp);
                }
                unlockInvoice.Machine = BitConverter.ToUInt16(buffer, 16);
                for (i = 18; i < 58; i++)
                {
                    unlockInvoice.Buffer[i - 18] = buffer[i];
                }
            }
            return unlockInvoice;
        }

        /// <summary>
        /// 查询金税盘设备功能标志
        /// </summary>
        private bool QueryDeviceFlag(int flag)
        {
            // PrepareDevice runs before every flag query, so each Is… call makes its own device
            // round trip.
            PrepareDevice();
            List<string> list = new List<string>();
            bool val = false;
            list.Clear();
            list.Add("a");
            list.Add("0");
            list.Add(flag.ToString());
            list.Add("0");
            // 0x1d is command 29; the arguments are "a", "0", the flag number and "0".
            byte[] inbuf = BuildCommandBuffer(0x1d, 0, list);
            _retCode = ReadTaxCardIntoBuffer(inbuf, responseBuffer);
            // Only a reply byte 4 of exactly 1 means supported; 0, 2 or any failure status all
            // yield false.
            if ((_retCode == 0) && (responseBuffer[4] == 1))
            {
                val = true;
            }
            return val;
        }

        /// <summary>
        /// 远程服务器是否支持远程重置税控盘
        /// </summary>
        public bool IsRemoteResetTaxCard()
        {
            // Differs from IsRemoteResetTaxCode only by querying flag 4 instead of 5.
            return QueryDeviceFlag(4);
        }

        /// <summary>
        /// 远程服务器是否支持远程重置税控盘
        /// </summary>
        public bool IsRemoteResetTaxCode()
        {
            // Flag 5; the summary matches IsRemoteResetTaxCard, but the device answers a different
            // flag.
            return QueryDeviceFlag(5);
        }

        /// <summary>
        /// 是否支持扩容管理
        /// </summary>
        public bool IsInvExtend()
        {
            return QueryDeviceFlag(3);
        }

        /// <summary>
        /// 是否支持勤政电子
        /// </summary>
        public bool IsQZD()
        {
            return QueryDeviceFlag(1);
        }

        /// <summary>
        /// 获取金税盘设备信息
        /// </summary>
        /// <returns></returns>
        public string GetDeviceType()
        {
            PrepareDevice();
            List<string> list = new List<string>();
            string val = string.Empty;
            list.Clear();
            list.Add("a");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            // The same command 29 with flag "0" returns device information rather than a yes/no
            // byte.
            byte[] inbuf = BuildCommandBuffer(0x1d, 0, list);
            _retCode = ReadTaxCardIntoBuffer(inbuf, responseBuffer);
            if (_retCode == 0)
            {
                // Decodes reply bytes 4-9 as GBK text; zero bytes come through as '\0' characters,
                // and a failure returns an empty string.
                val = Encoding.GetEncoding("GBK").GetString(responseBuffer, 4, 6);
            }
            return val;
        }

        /// <summary>
        /// 申请远程重置金税盘
        /// </summary>
        /// <returns></returns>
        public byte[] ApplyRemoteResetTaxCard()
        {
            // Returns null on failure, otherwise the 8 bytes at reply offsets 2-9.
            byte[] val = null;
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr zero;
            ReadTaxCardWithRetry(inBuffer, out zero);
            // Two ASCII letter bytes are staged, matching the "2" sent with "O".
            Marshal.WriteByte(zero, 0, (byte)'S');
            Marshal.WriteByte(zero, 1, (byte)'Q');
            List<string> list = new List<string>();
            // 0x11800 equals 71680, the same size as the other local reply buffers.
            byte[] outputBuffer = new byte[0x11800];
            list.Add("O");
            list.Add("2");
            // 0x15 is command 21, the same number used by the unlock queries; the first argument
            // "O" selects the reset operation.
            byte[] inbuf = BuildCommandBuffer(0x15, 0, list);
            _retCode = ReadTaxCardIntoBuffer(inbuf, outputBuffer);
            if (_retCode == 0)
            {
                val = new byte[8];
                Array.Copy(outputBuffer, 2, val, 0, 8);
            }
            return val;
        }

        /// <summary>
        /// 更新远程更新金税盘信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lenth"></param>
        public void UpdateRemoteResetTaxCard(byte[] data, int lenth)
        {
            // Stages two letter bytes and then lenth bytes of data from offset 2, so lenth+2 bytes
            // are sent; a data array shorter than lenth throws before anything is sent.
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr zero;
            ReadTaxCardWithRetry(inBuffer, out zero);
            Marshal.WriteByte(zero, 0, (byte)'B');
            Marshal.WriteByte(zero, 1, (byte)'G');
            for (int i = 2; i < (lenth + 2); i++)
            {
                Marshal.WriteByte(zero, i, data[i - 2]);
            }
            List<string> list = new List<string>();
            byte[] outputBuffer = new byte[0x11800];
            list.Add("O");
            list.Add((lenth + 2).ToString());
            byte[] inbuf = BuildCommandBuffer(0x15, 0, list);
            // This log line decodes at most the first 100 bytes of data.
            TaxCardLogger.Debug("更新设备数据Inbuf:" + Encoding.GetEncoding("GBK").GetString(data, 0, Math.Min(data.Length, 100)));
            _retCode = ReadTaxCardIntoBuffer(inbuf, outputBuffer);
            if (_retCode == 0)
            {
                // The device is restarted only after the update succeeds; on failure only _retCode
                // records the outcome.
                ReStartTaxCard();
            }
        }

        /// <summary>
        /// 服务器端申请重置BSP参数
        /// </summary>
        /// <returns></returns>
        public byte[] ApplyRemoteResetBSP()
        {
            // Same handshake as ApplyRemoteResetTaxCard, with "P" in place of "O": returns null on
            // failure, otherwise 8 bytes from reply offset 2.
            byte[] val = null;
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr zero;
            ReadTaxCardWithRetry(inBuffer, out zero);
            Marshal.WriteByte(zero, 0, (byte)'S');
            Marshal.WriteByte(zero, 1, (byte)'Q');
            List<string> list = new List<string>();
            byte[] outputBuffer = new byte[0x11800];
            list.Add("P");
            list.Add("2");
            byte[] inbuf = BuildCommandBuffer(0x15, 0, list);
            _retCode = ReadTaxCardIntoBuffer(inbuf, outputBuffer);
            if (_retCode == 0)
            {
                val = new byte[8];
                Array.Copy(outputBuffer, 2, val, 0, 8);
            }
            return val;
        }

        /// <summary>
        /// 更新远程更新BSP信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lenth"></param>
        public void UpdateRemoteResetBSP(byte[] data, int lenth)
        {
            // Mirrors UpdateRemoteResetTaxCard with "P": two letter bytes, then lenth data bytes,
            // with lenth+2 sent as the length.
            byte[] inBuffer = new byte[] { 0x04, 0x01, 0x00, 0x00 };
            IntPtr zero;
            ReadTaxCardWithRetry(inBuffer, out zero);
            Marshal.WriteByte(zero, 0, (byte)'B');
            Marshal.WriteByte(zero, 1, (byte)'G');
            for (int i = 2; i < (lenth + 2); i++)
            {
                Marshal.WriteByte(zero, i, data[i - 2]);
            }
            List<string> list = new List<string>();
            byte[] outputBuffer = new byte[0x11800];
            list.Add("P");
            list.Add((lenth + 2).ToString());
            byte[] inbuf = BuildCommandBuffer(0x15, 0, list);
            TaxCardLogger.Debug("更新设备数据Inbuf:" + Encoding.GetEncoding("GBK").GetString(data, 0, Math.Min(data.Length, 100)));
            _retCode = ReadTaxCardIntoBuffer(inbuf, outputBuffer);
            if (_retCode == 0)
            {
                // Restart follows only a successful BSP update.
                ReStartTaxCard();
            }
        }

        /// <summary>
        /// 更新备注字段到数据库
        /// </summary>
        /// <returns></returns>
        public string UpdateDybzToDB(int hphmType, string hphm, string invnum)
        {
            return "0000";
        }

        /// <summary>
        /// The accessors forward to the invVolumnWriter delegate field: adding to a null field
        /// stores the single handler, and removing the last handler sets it back to null.
        /// </summary>
        public event WriteInvVolumn WriteInvVolumDB
        {
            add { this.invVolumnWriter += value; }
            remove { this.invVolumnWriter -= value; }
        }

        /// <summary>
        /// 将反写入发票结果更新到数据库
        /// </summary>
        private void RaiseWriteInvVolume(InvVolumeApp application)
        {
            // With no subscribers nothing happens; otherwise every handler runs in subscription
            // order, and an exception from one stops the rest and propagates to the caller.
            if (this.invVolumnWriter != null)
            {
                this.invVolumnWriter(application);
            }
        }

        /// <summary>
        /// 分配70K内存
        /// </summary>
        /// <returns></returns>
        private byte[] CreateResponseBuffer()
        {
            // Returns a new zero-filled 70 KB array on each call, so callers never share it.
            return new byte[71680];
        }

        /// <summary>
        /// 转换字节数组为ulong
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourceOffset"></param>
        /// <returns></returns>
        private ulong ReadUInt48(byte[] source, int sourceOffset)
        {
            // Copies six bytes into the low positions of an 8-byte array and leaves the top two
            // zero. On a little-endian host 01 02 00 00 00 00 gives 0x0201 = 513, and the maximum
            // is 2^48 - 1; sourceOffset + 6 must not exceed source.Length.
            byte[] buffer = new byte[8];
            for (int i = 0; i < 6; i++)
            {
                buffer[i] = source[sourceOffset + i];
            }
            buffer[6] = 0;
            buffer[7] = 0;
            return BitConverter.ToUInt64(buffer, 0);
        }

        /// <summary>
        /// 判断税控盘中销项企业是否具有权限
        /// </summary>
        private void _initSQXXList()
        {
            // A new SQXXLIST is built on every call, so flags no branch below assigns keep the
            // type's default values.
            this._sqxxlist = new SQXXLIST();
            this._sqxxlist.ISXT = false;
            this._sqxxlist.ISSNY = false;
            // Requires more than 10 characters, so a name of exactly 10 is skipped; only its first
            // 10 characters are compared with the SpecialTaxCodes values.
            if (!string.IsNullOrEmpty(this.corpAgentName) && this.corpAgentName.Length > 10)
            {
                string str = this.corpAgentName.Substring(0, 10);
                if (SpecialTaxCodes.XTQY1.Equals(str) || SpecialTaxCodes.XTQY3.Equals(str) || SpecialTaxCodes.XTQY2.Equals(str))
                {
                    this._sqxxlist.ISXT = true;
                }
                if (str.Equals(SpecialTaxCodes.SNYQY))
                {
                    this._sqxxlist.ISSNY = true;
                }
            }
            this._sqxxlist.ISZYFP = false;
            this._sqxxlist.ISPTFP = false;
            this._sqxxlist.ISHY = false;
            this._sqxxlist.ISJDC = false;
            this._sqxxlist.ISESC = false;
            this._sqxxlist.ISPTFPDZ = false;
            this._sqxxlist.ISPTFPJSP = false;
            // Each listed PZSQType sets the flag for its invoice type; duplicate entries change
            // nothing, unmatched types are ignored, and a null or empty list leaves every flag
            // false.
            if ((this._sqInfo.PZSQType != null) && (this._sqInfo.PZSQType.Count > 0))
            {
                foreach (PZSQType type in this._sqInfo.PZSQType)
                {
                    if (type.invType == InvoiceType.special)
                    {
                        this._sqxxlist.ISZYFP = true;
                    }
                    if (type.invType == InvoiceType.common)
                    {
                        this._sqxxlist.ISPTFP = true;
                    }
                    if (type.invType == InvoiceType.transportation)
                    {
                        this._sqxxlist.ISHY = true;
                    }
                    if (type.invType == InvoiceType.vehiclesales)
                    {
                        this._sqxxlist.ISJDC = true;
                    }
                    if (type.invType == InvoiceType.Electronic)
                    {
                        this._sqxxlist.ISPTFPDZ = true;
                    }
                    if (type.invType == InvoiceType.volticket)
                    {
                        this._sqxxlist.ISPTFPJSP = true;
                    }
                    if (type.invType == InvoiceType.secondhandcar)
                    {
                        this._sqxxlist.ISESC = true;
                    }
                }
            }
            this._sqxxlist.ISNCPSG = false;
            this._sqxxlist.ISNCPXS = false;
            // "1" sets ISNCPSG, "2" sets ISNCPXS, "3" sets both; any other value leaves both
            // false.
            if (!string.IsNullOrEmpty(this._sqInfo.SGQYBZ))
            {
                if (this._sqInfo.SGQYBZ == "1")
                {
                    this._sqxxlist.ISNCPSG = true;
                }
                else if (this._sqInfo.SGQYBZ == "2")
                {
                    this._sqxxlist.ISNCPXS = true;
                }
                else if (this._sqInfo.SGQYBZ == "3")
                {
                    this._sqxxlist.ISNCPSG = true;
                    this._sqxxlist.ISNCPXS = true;
                }
            }
            this._sqxxlist.ISXGM = false;
            this._sqxxlist.ISYBNSR = false;
            // "1" sets ISYBNSR and "8" sets ISXGM; every other value leaves both false.
            if (!string.IsNullOrEmpty(this._sqInfo.NSRXZ))
            {
                if (this._sqInfo.NSRXZ == "1")
                {
                    this._sqxxlist.ISYBNSR = true;
                }
                else if (this._sqInfo.NSRXZ == "8")
                {
                    this._sqxxlist.ISXGM = true;
                }
            }
            this._sqxxlist.ISTDQY = this._sqInfo.ISTDQY;
            this._sqxxlist.ISTLQY = this._sqInfo.ISTLQY;
            // Only "1" or "0" assign ISDZFPQY; any other value, null included, leaves it at the
            // SQXXLIST default. The same holds for ISDXQY below.
            if (this._sqInfo.DZFPQYBZ == "1")
            {
                this._sqxxlist.ISDZFPQY = true;
            }
            else if (this._sqInfo.DZFPQYBZ == "0")
            {
                this._sqxxlist.ISDZFPQY = false;
            }
            if (this._sqInfo.DXQYBS == "1")
            {
                this._sqxxlist.ISDXQY = true;
            }
            else if (this._sqInfo.DXQYBS == "0")
            {
                this._sqxxlist.ISDXQY = false;
            }
            this._sqxxlist.ISCPYSC = false;
            this._sqxxlist.ISCPYJX = false;
            this._sqxxlist.ISCPYBMD = false;
            // Formats the tax clock as yyyyMMdd and parses it to an 8-digit integer, so the date
            // range checks below are plain integer comparisons against fields in that format.
            int num = int.Parse(this._taxClock.ToString("yyyyMMdd"));
            if (this._sqInfo.CPYBZ == "1")
            {
                // 0x5f5e0ff is 99999999, but int.TryParse writes 0 to its out argument when
                // parsing fails, so the preset never survives: an unparsable start date becomes 0
                // and admits any date, while an unparsable end date becomes 0 and no date passes.
                // Both bounds are inclusive.
                int num2 = 0x5f5e0ff;
                int num3 = 0;
                int.TryParse(this._sqInfo.CPYQYSJ, out num2);
                int.TryParse(this._sqInfo.CPYJZSJ, out num3);
                if ((num >= num2) && (num <= num3))
                {
                    this._sqxxlist.ISCPYSC = true;
                }
            }
            else if (this._sqInfo.CPYBZ == "2")
            {
                int num4 = 0x5f5e0ff;
                int num5 = 0;
                int.TryParse(this._sqInfo.CPYQYSJ, out num4);
                int.TryParse(this._sqInfo.CPYJZSJ, out num5);
                if ((num >= num4) && (num <= num5))
                {
                    this._sqxxlist.ISCPYJX = true;
                }
            }
            // Checked independently of CPYBZ, so ISCPYBMD can be true alongside either of the
            // flags above.
            if (this._sqInfo.CPYBMDBZ == "1")
            {
                int num6 = 0x5f5e0ff;
                int num7 = 0;
                int.TryParse(this._sqInfo.CPYBMDQYSJ, out num6);
                int.TryParse(this._sqInfo.CPYBMDJZSJ, out num7);
                if ((num >= num6) && (num <= num7))
                {
                    this._sqxxlist.ISCPYBMD = true;
                }
            }
        }

        /// <summary>
        /// 字符串填充
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <param name="fillChar"></param>
        /// <returns></returns>
        private string PadLeft2(string s, int length, char fillChar)
        {
            // Prepends fillChar until the length is reached: ("7", 3, '0') gives "007", while a
            // string already that long, or a length of zero or less, is returned unchanged; a null
            // s throws NullReferenceException.
            while (s.Length < length)
            {
                s = fillChar + s;
            }
            return s;
        }

        /// <summary>
        /// 获取指定卷的第一张未使用的发票
        /// </summary>
        internal Int32 QueryInvVolumeCount(Int32 volume)
        {
            Int32 val = -1;
            // 0x3e8 is 1000, so volume 1 is sent as parameter 1002 and volume 7 as 1008.
            Int32 num2 = (volume + 0x3e8) + 1;
            // Command 4 takes no argument list; the volume travels only in the numeric parameter.
            byte[] inputBuffer = BuildCommandBuffer(4, num2, null);
            _retCode = ReadTaxCardIntoBuffer(inputBuffer, responseBuffer);
            if (RetCode == 0)
            {
                // Reads a UInt16 from bytes 0-1 of the shared responseBuffer; 0xFFFF maps to -1,
                // as does any failure status, so valid results run from 0 to 65534.
                val = BitConverter.ToUInt16(responseBuffer, 0);
                if (val == 0xffff)
                {
                    val = -1;
                }
            }
            return val;
        }

        /// <summary>
        /// 返回卷数
        /// </summary>
        /// <returns></returns>
        private int FindLastMonthlyIndex()
        {
            int result = 0;
            int num2;
            // Probes volumes 1 to 7 in order and stops at the first one that reports -1.
            for (num2 = 1; num2 <= 7; num2++)
            {
                int num;
                if ((num = this.QueryInvVolumeCount(num2)) < 0)
                {
                    break;
                }
                // The detail query always passes 0L, whatever the loop volume; the value from
                // QueryInvVolumeCount is only tested for its sign.
                InvDetail detail = this.QueryInvDetailAdjusted(0L);
                int month = detail.Date.Month;
                int year = detail.Date.Year;
                // A later matching volume overrides an earlier one, so result ends as the highest
                // probed volume whose detail date falls in the system month and year.
                if (month == this.SysMonth && year == this.SysYear)
                {
                    result = num2;
                }
            }
            // Adds one: with no match it returns 1, and if volumes 1 and 2 match and volume 3
            // reports -1, it returns 3.
            return result + 1;
        }

        /// <summary>
        /// 将金税盘税控盘返回的时间字节数组转换成字符串
        /// </summary>
        /// <param name="input">输入缓冲区</param>
        private string ParseTypeCode(byte[] input, int length)
        {
            // Reads from offset 0 for length bytes; every caller in this file passes the five code
            // bytes and a length of 5.
            return this.ToNibbleString(input, 0, length);
        }
    }
}
