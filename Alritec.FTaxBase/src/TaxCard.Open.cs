/*
 * Drives a tax device through a command-buffer interface: opening it and logging in with a
 * certificate, querying invoice volumes and write capacity, restarting it, and moving oil stock
 * between the card inventory and the BSP inventory. Most methods build a command with
 * BuildCommandBuffer, send it through ReadTaxCardIntoBuffer or taxUtil, and decode fixed byte
 * offsets from the shared responseBuffer. Results and failures are reported through the shared
 * _retCode field, which callers must read after each call. Opening runs in order: OpenCardDevice,
 * then PrepareCardOpen and StartTaxDevice, then a password check, with GetDriverVersion and
 * DetectECardType after that. The oil methods write one side first and try to roll it back if the
 * write to the other side fails.
 */
namespace Alritec.FTaxBase
{
    using StockCrypto;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public partial class TaxCard
    {
        /// <summary>
        /// Moves stock from the card inventory to the BSP inventory. It subtracts each item's
        /// absolute value from the matching card entry, writes the card, and then adds the same
        /// amounts on the BSP side through MergeOilInventoryToBSP. For example, card stock 10 with
        /// an item value of -3 leaves 7 on the card and adds 3 on the BSP side. Errors are reported
        /// only through _retCode.
        /// </summary>
        public void ReturnOilInventoryToBSP(List<OilInventoryItem> items)
        {
            int num;
            _retCode = 0;
            OilInventory inventory = SearchOilInventory();
            if (_retCode == 0)
            {
                // A non-blank SLLSH on the card inventory blocks the return before any stock is
                // changed.
                if (!string.IsNullOrWhiteSpace(inventory.SLLSH))
                {
                    _retCode = 0x2ee1;
                }
                else
                {
                    // Items are checked in order against the in-memory copy. Two items of the same
                    // type are subtracted one after the other, each against the value left by the
                    // one before. An early return here leaves the device untouched, because
                    // nothing has been written yet.
                    foreach (OilInventoryItem item in items)
                    {
                        bool flag = false;
                        for (int i = 0; i < inventory.OilStock.Count; i++)
                        {
                            OilInventoryItem item2 = inventory.OilStock[i];
                            if (item.GetOilTypeId() == item2.GetOilTypeId())
                            {
                                // The comparison uses the absolute value, so a returned quantity
                                // of -3 or 3 both need at least 3 in stock.
                                if (item2.Value < Math.Abs(item.Value))
                                {
                                    TaxCardLogger.Debug("库存退回申请失败，库存不足，返回12014>>>");
                                    _retCode = 0x2eee;
                                    return;
                                }
                                flag = true;
                                decimal num3 = item2.Value;
                                decimal num4 = Math.Abs(item.Value);
                                // Rounds to five decimals with midpoint away from zero. For
                                // example, 10.000005 - 0 stays 10.00001.
                                item2.Value = Math.Round(num3 - num4, 5, MidpointRounding.AwayFromZero);
                                string[] textArray1 = new string[] { "退回成品油库存到报税盘：分类编码", item2.Code.ToString(), "—原始库存", num3.ToString(), ",退回库存", num4.ToString(), "，最终库存", item2.Value.ToString() };
                                TaxCardLogger.Record(string.Concat(textArray1));
                                break;
                            }
                        }
                        // A type that is not present on the card fails the whole request with a
                        // separate code, again before any write.
                        if (!flag)
                        {
                            _retCode = 0x2ef0;
                            return;
                        }
                    }
                    // The card is written first, so a later BSP failure needs the rollback below.
                    WriteOilStock(inventory.Serialize(), inventory.Serialize().Length);
                    if ((_retCode == 0) && !MergeOilInventoryToBSP(items))
                    {
                        // Keeps the BSP error code so that it survives the rollback write, which
                        // overwrites _retCode.
                        num = _retCode;
                        TaxCardLogger.Debug("写金税盘成功，写报税盘失败，开始回滚数据...错误号：" + _retCode.ToString());
                        // Rewrites the card with the inventory after Reset. If that write also
                        // fails, it is only logged, and the caller still sees the original BSP
                        // error.
                        inventory.Reset();
                        WriteOilStock(inventory.Serialize(), inventory.Serialize().Length);
                        if (_retCode != 0)
                        {
                            TaxCardLogger.Debug("写金税盘成功，写报税盘失败，金税盘回滚数据失败！退出");
                        }
                        _retCode = num;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the absolute value of each item to the BSP inventory read from
        /// ReadOilDataFromReportDisk and writes the result back. It returns true only when both the
        /// read and the write leave _retCode at 0. For example, BSP stock 4.5 plus an item of -2
        /// becomes 6.5.
        /// </summary>
        private bool MergeOilInventoryToBSP(List<OilInventoryItem> items)
        {
            decimal num4;
            bool flag2;
            bool flag3 = false;
            byte[] bufferBSP = ReadOilDataFromReportDisk();
            if (_retCode == 0)
            {
                OilInventory inventory = new OilInventory(bufferBSP);
                foreach (OilInventoryItem item in items)
                {
                    OilInventoryItem item2 = inventory[item.GetOilTypeId()];
                    if (item2 != null)
                    {
                        decimal num = item2.Value;
                        decimal num2 = Math.Abs(item.Value);
                        // OilTools.CheckStockCount limits the resulting total. A failure returns
                        // before anything is written, so the BSP side stays unchanged.
                        if (!OilTools.CheckStockCount(num + num2))
                        {
                            _retCode = 0x2ef0;
                            return false;
                        }
                        inventory[item.GetOilTypeId()].Value = Math.Round(num + num2, 5, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // A type not yet on the BSP side is appended as a new entry holding its
                        // rounded absolute value.
                        num4 = Math.Abs(item.Value);
                        if (!OilTools.CheckStockCount(num4))
                        {
                            _retCode = 0x2ef0;
                            return false;
                        }
                        num4 = Math.Round(num4, 5, MidpointRounding.AwayFromZero);
                        inventory.OilStock.Add(new OilInventoryItem(item.GetOilTypeId(), num4.ToString()));
                    }
                }
                // Everything is written in one call after all items pass their checks. Success
                // depends on WriteOilFromBSP leaving _retCode at 0.
                WriteOilFromBSP(inventory.Serialize(), inventory.Serialize().Length);
                if (_retCode == 0)
                {
                    flag2 = true;
                }
                else
                {
                    flag2 = flag3;
                }
            }
            else
            {
                flag2 = flag3;
            }
            return flag2;
        }

        /// <summary>
        /// Pulls all non-zero stock from the BSP side into the card inventory. It then clears the
        /// BSP side and returns the BSP items that were moved. It returns null if the card
        /// inventory cannot be read or a total fails the range check. If the BSP read gives no
        /// buffer, it returns null. If the card write fails, it returns an empty list with _retCode
        /// set.
        /// </summary>
        public List<OilInventoryItem> ReadOilInventoryFromBSP()
        {
            TaxCardLogger.Debug("从报税盘读取成品油库存开始>>>");
            _retCode = 0;
            // inventory is the card-side copy that receives the amounts. inventory2 holds the BSP
            // contents and becomes the returned list.
            OilInventory inventory = SearchOilInventory();
            if (_retCode != 0)
            {
                return null;
            }
            List<OilInventoryItem> oilStock = null;
            byte[] bufferBSP = ReadOilDataFromReportDisk();
            if ((_retCode == 0) && (bufferBSP != null))
            {
                oilStock = new List<OilInventoryItem>();
                OilInventory inventory2 = new OilInventory(bufferBSP);
                int index = 0;
                // A while loop is used so entries can be removed in place. After RemoveAt, index--
                // and the index++ at the end of the loop leave index pointing at the entry that
                // moved into the removed slot.
                while (index < inventory2.OilStock.Count)
                {
                    OilInventoryItem item = inventory2.OilStock[index];
                    string[] textArray1 = new string[5];
                    textArray1[0] = "第";
                    textArray1[1] = index.ToString();
                    textArray1[2] = "循环,成品油";
                    textArray1[3] = OilTools.F2CList[item.GetOilTypeId()];
                    textArray1[4] = "的库存为";
                    TaxCardLogger.Debug(string.Concat(textArray1) + item.Value.ToString() + ">>>");
                    if (item.Value == 0)
                    {
                        TaxCardLogger.Debug(string.Concat("成品油", OilTools.F2CList[item.GetOilTypeId()], "的库存为0，自动过滤>>>"));
                        inventory2.OilStock.RemoveAt(index);
                        index--;
                    }
                    else if (inventory[item.GetOilTypeId()] != null)
                    {
                        // Existing card entry: the absolute BSP value is added to it. For example,
                        // card 10.5 plus BSP 2.25 gives 12.75.
                        decimal num3 = inventory[item.GetOilTypeId()].Value;
                        decimal num2 = Math.Abs(item.Value);
                        // A failed range check returns before any write, so neither side is
                        // changed.
                        if (!OilTools.CheckStockCount(num3 + num2))
                        {
                            _retCode = 0x2eef;
                            return null;
                        }
                        inventory[item.GetOilTypeId()].Value = Math.Round(num3 + num2, 5, MidpointRounding.AwayFromZero);
                        string[] textArray2 = new string[] { "从报税盘读入成品油库存：分类编码", item.Code.ToString(), "—原始库存", num3.ToString(), ",读入库存", num2.ToString(), "，最终库存", inventory[item.GetOilTypeId()].Value.ToString() };
                        TaxCardLogger.Record(string.Concat(textArray2));
                    }
                    else
                    {
                        // No card entry for this type yet, so a new one is added with the rounded
                        // absolute BSP value.
                        decimal num5 = Math.Abs(item.Value);
                        if (!OilTools.CheckStockCount(num5))
                        {
                            _retCode = 0x2eef;
                            return null;
                        }
                        num5 = Math.Round(num5, 5, MidpointRounding.AwayFromZero);
                        inventory.OilStock.Add(new OilInventoryItem(item.GetOilTypeId(), num5.ToString()));
                        string[] textArray3 = new string[] { "从报税盘读入成品油库存：分类编码", item.Code.ToString(), "—原始库存0,读入库存", Math.Round(Math.Abs(item.Value), 5, MidpointRounding.AwayFromZero).ToString(), "，最终库存", Math.Round(Math.Abs(item.Value), 5, MidpointRounding.AwayFromZero).ToString() };
                        TaxCardLogger.Record(string.Concat(textArray3));
                    }
                    index++;
                }
                // The card is written before the BSP side is cleared. A failed card write skips
                // the clearing, and the caller receives the empty list created above.
                WriteOilStock(inventory.Serialize(), inventory.Serialize().Length);
                if (_retCode == 0)
                {
                    TaxCardLogger.Debug("写盘成功,开始清报税盘数据>>>");
                    // Rebuilds the BSP inventory from the original buffer and empties it: no
                    // stock, no cache, OPType -1 and a blank SLLSH. The cleared inventory is what
                    // gets written back.
                    OilInventory inventory3 = new OilInventory(bufferBSP);
                    inventory3.OilStock.Clear();
                    inventory3.OilStockCache = null;
                    inventory3.OPType = -1;
                    inventory3.SLLSH = "";
                    WriteOilFromBSP(inventory3.Serialize(), inventory3.Serialize().Length);
                    if (_retCode != 0)
                    {
                        // Holds the BSP write error while the card is rewritten after Reset, then
                        // restores it. The list is still returned below even in this case.
                        int num = _retCode;
                        TaxCardLogger.Debug("写报税盘出错，开始重置金税盘>>>");
                        inventory.Reset();
                        WriteOilStock(inventory.Serialize(), inventory.Serialize().Length);
                        if (_retCode == 0)
                        {
                            TaxCardLogger.Debug("写报税盘出错，重置金税盘成功，库存读入失败，请重新读出>>>");
                        }
                        else
                        {
                            TaxCardLogger.Debug("库存已读入，清除报税盘数据失败，出现数据不一致现象>>>");
                        }
                        _retCode = num;
                    }
                    if (inventory2.OilStock.Count <= 0)
                    {
                        TaxCardLogger.Debug("返回成品油库存为空。");
                    }
                    else
                    {
                        for (int j = 0; j < inventory2.OilStock.Count; j++)
                        {
                            TaxCardLogger.Debug("返回成品油" + OilTools.F2CList[inventory2.OilStock[j].GetOilTypeId()] + "库存为" + inventory2.OilStock[j].ValueString + "，");
                        }
                    }
                    // Returns the filtered BSP entries, which are the amounts read in and exclude
                    // zero-stock types.
                    oilStock = inventory2.OilStock;
                }
            }
            TaxCardLogger.Debug("从报税盘读取成品油库存结束>>>");
            return oilStock;
        }

        /// <summary>
        /// Looks up an extended parameter. A null dictionary or a missing key gives string.Empty
        /// rather than an exception.
        /// </summary>
        public string GetExtandParams(string key)
        {
            if ((this.extandParams != null) && this.extandParams.ContainsKey(key))
            {
                return this.extandParams[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Overwrites the value when the key exists and adds it otherwise.
        /// </summary>
        public void SetExtandParams(string key, string value)
        {
            if ((this.extandParams != null) && this.extandParams.ContainsKey(key))
            {
                this.extandParams[key] = value;
            }
            else
            {
                this.extandParams.Add(key, value);
            }
        }

        /// <summary>
        /// Asks the device, using command 0x1d with sub-mode "1", whether count invoices of the
        /// given type can be written. A zero in response byte 8 sets canWrite and reads invCount as
        /// a UInt32 from bytes 4–7. The returned tag embeds the result code and 29, which is 0x1d
        /// in decimal. For example, code 0 gives "TCD_0_29".
        /// </summary>
        public string CanWriteInvCount(InvoiceType invType, int count, out bool canWrite, out long invCount)
        {
            canWrite = false;
            invCount = 0L;
            List<string> list = new List<string>
            {
                "1",
                "0"
            };
            int invoiceType = (int) invType;
            list.Add(invoiceType.ToString());
            list.Add(count.ToString());
            byte[] inBytes = BuildCommandBuffer(0x1d, 0, list);
            this._retCode = this.ReadTaxCardIntoBuffer(inBytes, this.responseBuffer);
            TaxCardLogger.Debug(string.Format("CanWriteInvCount返回值：{0}", this._retCode.ToString()));
            if (this._retCode == 0)
            {
                // Logs only the first 10 response bytes, which cover the offsets read below.
                TaxCardLogger.Debug(string.Format("CanWriteInvCount返内容：{0}", BitConverter.ToString(this.responseBuffer, 0, 10)));
                if (this.responseBuffer[8] == 0)
                {
                    canWrite = true;
                    invCount = BitConverter.ToUInt32(this.responseBuffer, 4);
                }
                TaxCardLogger.Debug(string.Format("CanWriteInvCount，canWrite{0}，invCount{1}：", canWrite, invCount));
            }
            return ("TCD_" + this._retCode.ToString() + "_29");
        }

        /// <summary>
        /// Reads every invoice volume with command 0x1d and sub-mode "2". The record count is a
        /// UInt32 at offset 4, and 28-byte (0x1c) records start at offset 8. It returns null when
        /// the command fails and an empty list when the count is 0.
        /// </summary>
        public List<InvVolumeFace> GetAllInvInfo()
        {
            List<InvVolumeFace> list = null;
            List<string> list2 = new List<string>();
            list2.Clear();
            list2.Add("2");
            list2.Add("0");
            list2.Add("0");
            list2.Add("0");
            byte[] inBytes = BuildCommandBuffer(0x1d, 0, list2);
            this._retCode = this.ReadTaxCardIntoBuffer(inBytes, this.responseBuffer);
            if (this._retCode != 0)
            {
                return list;
            }
            list = new List<InvVolumeFace>();
            uint num2 = BitConverter.ToUInt32(this.responseBuffer, 4);
            TaxCardLogger.Debug("GetAllInvInfo：" + num2.ToString());
            TaxCardLogger.Debug("GetAllInvInfo,data：" + BitConverter.ToString(this.responseBuffer, 0, ((int) num2) * 0x1c));
            for (int i = 0; i < num2; i++)
            {
                InvVolumeFace item = new InvVolumeFace();
                // Record i starts at 8 + 28*i. For example, i = 1 starts at 36, with InvNo in
                // bytes 36–39.
                item.InvNo = BitConverter.ToUInt32(this.responseBuffer, 8 + (i * 0x1c));
                // Remain is 24 bits: the low 16 bits come from base+4 and the high byte from
                // base+23. For example, a low part of 5 and a high byte of 1 give 65541.
                item.Remain = BitConverter.ToUInt16(this.responseBuffer, (8 + (i * 0x1c)) + 4) + (this.responseBuffer[(8 + (i * 0x1c)) + 0x17] * 0x10000);
                item.BuyMonth = BitConverter.ToUInt16(this.responseBuffer, (8 + (i * 0x1c)) + 6);
                item.BuyDay = BitConverter.ToUInt16(this.responseBuffer, (8 + (i * 0x1c)) + 8);
                item.BuyHour = BitConverter.ToUInt16(this.responseBuffer, (8 + (i * 0x1c)) + 10);
                item.BuyMinute = BitConverter.ToUInt16(this.responseBuffer, (8 + (i * 0x1c)) + 12);
                byte[] buffer = new byte[5];
                for (int j = 0; j < 5; j++)
                {
                    buffer[j] = this.responseBuffer[(((8 + (i * 0x1c)) + 14) + j)];
                }
                // The first of the five code bytes at base+14 chooses the decoder. When both of
                // its top two bits are set, BuildInvoiceCode is used; otherwise ParseTypeCode is
                // used.
                if ((buffer[0] & 0xc0) != 0xc0)
                {
                    item.InvCode = ParseTypeCode(buffer, 5);
                }
                else
                {
                    item.InvCode = BuildInvoiceCode(buffer);
                }
                item.Type = this.responseBuffer[((8 + (i * 0x1c)) + 14) + 5];
                item.InvLimit = this.responseBuffer[((8 + (i * 0x1c)) + 14) + 6];
                // Count is also 24 bits: the high byte is at base+24 and the low UInt16 is at
                // base+25.
                item.Count = (this.responseBuffer[((8 + (i * 0x1c)) + 14) + 10] * 0x10000) + BitConverter.ToUInt16(this.responseBuffer, ((8 + (i * 0x1c)) + 14) + 11);
                item.Flag = this.responseBuffer[((8 + (i * 0x1c)) + 14) + 13];
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The mode argument is ignored, outBytes is always null, and the call goes straight to the
        /// parameterless overload.
        /// </summary>
        public int ReStartTaxCard(int mode, out byte[] outBytes)
        {
            outBytes = null;
            return this.ReStartTaxCard();
        }

        /// <summary>
        /// Sends command 30 with no parameters directly through taxUtil.Execute. It copies 0x11800
        /// (71680) bytes from the returned pointer into a managed buffer. On success it parses that
        /// buffer and raises changeDateHandler with a null sender.
        /// </summary>
        public int ReStartTaxCard()
        {
            // Clears _sqxxlist before the restart.
            this._sqxxlist = null;
            List<string> list = new List<string>();
            byte[] inBytes = BuildCommandBuffer(30, 0, list);
            byte[] buffer2 = new byte[0x11800];
            IntPtr pOutBytes = IntPtr.Zero;
            int num = this.taxUtil.Execute(inBytes, out pOutBytes);
            for (int i = 0; i < buffer2.Length; i++)
            {
                buffer2[i] = Marshal.ReadByte(pOutBytes, i);
            }
            if (num == 0)
            {
                TaxCardLogger.Info(">>>>>>>>>>>>>>>>>跨日了>>>>>>>>>>>>>>>>>>>>>>>>>");
                this.ParseTaxCardData(buffer2);
                if (this.changeDateHandler != null)
                {
                    TaxCardLogger.Debug("跨日了，刷新状态栏");
                    this.changeDateHandler(null, new EventArgs());
                }
                else
                {
                    TaxCardLogger.Debug("跨日了，没刷新状态栏");
                }
            }
            return num;
        }

        /// <summary>
        /// Returns true only when the device's machine byte, at response offset 2 of command 0x15,
        /// decodes to a non-empty compress code and a machine number other than -1, and both match
        /// this instance's CompressCode and Machine. Any command failure returns false, with
        /// _retCode set.
        /// </summary>
        public bool CheckIsSelf()
        {
            List<string> list = new List<string>();
            list.Clear();
            list.Add("x");
            list.Add("0");
            byte[] inBytes = BuildCommandBuffer(0x15, 0, list);
            byte[] outBuffer = new byte[0x11800];
            this._retCode = this.ReadTaxCardIntoBuffer(inBytes, outBuffer);
            if (this._retCode == 0)
            {
                string str = MachineCodeParser.GetCompressCode(outBuffer[2]);
                int num2 = MachineCodeParser.GetMachine(outBuffer[2]);
                return ((!string.IsNullOrEmpty(str) && (num2 != -1)) && ((str == this.CompressCode) && (num2 == this.Machine)));
            }
            return false;
        }

        /// <summary>
        /// Lazily creates the shared TaxCard using double-checked locking on readLock. The type
        /// argument matters only for the first call; later calls return the existing instance
        /// whatever type they pass.
        /// </summary>
        public static Alritec.FTaxBase.TaxCard CreateInstance(Alritec.FTaxBase.CTaxCardType type)
        {
            if (instance == null)
            {
                object obj2 = null;
                bool lockTaken = false;
                try
                {
                    // The ref lockTaken form lets the finally block release the lock only if Enter
                    // actually acquired it.
                    Monitor.Enter(obj2 = readLock, ref lockTaken);
                    if (instance == null)
                    {
                        instance = new Alritec.FTaxBase.TaxCard(type);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(obj2);
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Opens the device and, when IsUseCert is set and the card is neither in training nor
        /// loaded, logs in with the certificate once, tracked by isCertLoggedIn. It then loads the
        /// compress code and, when the sign server is "CARD", checks that the certificate's
        /// taxpayer id matches TaxCode. It also warns when the certificate is within three months
        /// of its end time. It returns false with _retCode set on each failure.
        /// </summary>
        public bool TaxCardOpen(string certPWD)
        {
            TaxCardLogger.Debug("TaxCardOpen>>>>>>>>>>>>>>>>");
            if (!this.OpenCardDevice())
            {
                return false;
            }
            // Outside the certificate path, the password is only stored for later use.
            if (!(this.IsUseCert && (!this.IsTrain && !this._isLoaded)))
            {
                this._certPassWord = certPWD;
            }
            else
            {
                if (!this.isCertLoggedIn)
                {
                    try
                    {
                        string invControlNum = this.GetInvControlNum();
                        TaxCardLogger.Debug(string.Format("OpenDevice：BH{0}", invControlNum));
                        // The device key string is "*44", then the invoice control number, then
                        // two spaces.
                        this.OpenDevice(certPWD, "*44" + invControlNum + "  ");
                        if (this._retCode != 0)
                        {
                            this.caErrorCode = this._retCode;
                            // Prefixes the device error with 777777 while caErrorCode keeps the
                            // raw code. For example, 5 becomes 7777775. A code with four or more
                            // digits, or a negative one, makes Convert.ToInt32 throw, and the
                            // catch below then sets -1112.
                            this._retCode = Convert.ToInt32("777777" + this._retCode.ToString());
                            this.ResetOpenState();
                            return false;
                        }
                        this._certPassWord = certPWD;
                        TaxCardLogger.Debug(string.Format("证书登录成功，证书密码是：", certPWD));
                        // In CARD sign mode with a blank _dzfpFlag, one fixed password is rejected
                        // with -1111 even though the device login itself succeeded.
                        if (((CommonTool.GetInvSignServer().ToUpper() == "CARD") && string.IsNullOrWhiteSpace(this._dzfpFlag)) && "88888888".Equals(certPWD))
                        {
                            this._retCode = -1111;
                            this.ResetOpenState();
                            return false;
                        }
                        this.isCertLoggedIn = true;
                    }
                    catch (Exception)
                    {
                        this.caErrorCode = this._retCode;
                        this._retCode = -1112;
                        this.ResetOpenState();
                        return false;
                    }
                }
            }
            this.LoadCompressCode();
            TaxCardLogger.Debug("取压缩税号，返回值：" + this._retCode.ToString());
            if (this._retCode != 0)
            {
                return false;
            }
            // Returns true here for every case except a completed certificate login, so the
            // certificate checks below run only on that path.
            if (!((this.IsUseCert && this.isCertLoggedIn) && (!this.IsTrain && !this._isLoaded)))
            {
                if (this.IsTrain)
                {
                    MessageShow.PromptDlg("航信培训用户，我们将屏蔽一些真实的操作，仅供培训使用！", "金税设备登录");
                }
                return true;
            }
            // Certificate details are checked only when the sign server is the card itself.
            if (this._invSignServer.ToUpper() != "CARD")
            {
                return true;
            }
            CertInfo certInfo = new CertInfo();
            int num2 = this.GetCertInfo(certInfo);
            TaxCardLogger.Debug("读取证书信息，返回值：" + num2.ToString());
            if (num2 != 0)
            {
                TaxCardLogger.Debug("11112");
                this._retCode = 0x2b68;
                return false;
            }
            TaxCardLogger.Debug(string.Format("证书税号{0}，金税盘税号{1}", certInfo.TaxpayerId, this.TaxCode));
            if (this.TaxCode != certInfo.TaxpayerId)
            {
                this._retCode = 0x2b67;
                return false;
            }
            try
            {
                TaxCardLogger.Debug("_certStartTime");
                // StartDate and EndDate are read as six two-digit fields in the form yyMMddHHmmss,
                // with 2000 (0x7d0) added to the year. A short or non-numeric string throws, the
                // catch returns false, and _retCode is left unchanged.
                this.certStartTime = new DateTime(Convert.ToInt32(certInfo.StartDate.Substring(0, 2)) + 0x7d0, Convert.ToInt32(certInfo.StartDate.Substring(2, 2)), Convert.ToInt32(certInfo.StartDate.Substring(4, 2)), Convert.ToInt32(certInfo.StartDate.Substring(6, 2)), Convert.ToInt32(certInfo.StartDate.Substring(8, 2)), Convert.ToInt32(certInfo.StartDate.Substring(10, 2)));
                TaxCardLogger.Debug("_certEndTime");
                this.certEndTime = new DateTime(Convert.ToInt32(certInfo.EndDate.Substring(0, 2)) + 0x7d0, Convert.ToInt32(certInfo.EndDate.Substring(2, 2)), Convert.ToInt32(certInfo.EndDate.Substring(4, 2)), Convert.ToInt32(certInfo.EndDate.Substring(6, 2)), Convert.ToInt32(certInfo.EndDate.Substring(8, 2)), Convert.ToInt32(certInfo.EndDate.Substring(10, 2)));
                // A prompt appears only when TaxClock plus three months is later than the end
                // time. The expired message is shown if TaxClock is already later than the end
                // time, and the upcoming-expiry message otherwise.
                if (DateTime.Compare(this.TaxClock.AddMonths(3), this.certEndTime) > 0)
                {
                    if (DateTime.Compare(this.TaxClock, this.certEndTime) > 0)
                    {
                        MessageShow.PromptDlg(string.Format("您的税务数字证书已过期,请及时携带您的金税设备到办税大厅更新您的数字证书！", this.certEndTime.ToString("yyyy-MM-dd")), "金税设备登录");
                    }
                    else
                    {
                        MessageShow.PromptDlg(string.Format("您的税务数字证书将于{0}到期,请及时携带您的金税设备到办税大厅更新您的数字证书！", this.certEndTime.ToString("yyyy-MM-dd")), "金税设备登录");
                    }
                }
                if (this.IsTrain)
                {
                    MessageShow.PromptDlg("航信培训用户，我们将屏蔽一些真实的操作，仅供培训使用！", "金税设备登录");
                }
                TaxCardLogger.Debug("return true");
                return true;
            }
            catch
            {
                TaxCardLogger.Debug("catch");
            }
            return false;
        }

        /// <summary>
        /// Initializes the logger and taxUtil and then opens the card. It returns true immediately
        /// if the card is already open. In maintain mode it only switches taxUtil to that mode and
        /// returns true. Every path, including an exception, waits 100 ms in finally.
        /// </summary>
        private bool OpenCardDevice()
        {
            bool flag2;
            TaxCardLogger.Debug("TaxCardOpen>>>>>>>>>>>>>>>>");
            try
            {
                TaxCardLogger.Initialize();
                if (this._isTaxOpen)
                {
                    return true;
                }
                if (this.taxUtil == null)
                {
                    this.taxUtil = RealTaxUtil.GetInstance(this._taxCode);
                }
                if (!this.taxUtil.Initialize())
                {
                    this._retCode = 0x2b69;
                    return false;
                }
                else
                {
                    // In maintain mode the card is closed after command 10 and is not marked open,
                    // so _isTaxOpen keeps its previous value.
                    if (this.TaxMode == CTaxCardMode.tcmMaintain)
                    {
                        this.CallTaxUtilByCode(10);
                        this.TaxCardClose();
                        this.taxUtil.SetMode(this.TaxMode);
                        return true;
                    }
                    this._isTaxOpen = false;
                    ushort num2 = 0;
                    // The card type is mapped to a device code from 0 to 7. The common-invoice
                    // type in simulate mode adds 0x10, so 5 becomes 21.
                    switch (this.cardType)
                    {
                        case CTaxCardType.tctAddedTax:
                            num2 = 0;
                            break;

                        case CTaxCardType.tctFuelTax:
                            num2 = 1;
                            break;

                        case CTaxCardType.tctWasteOld:
                            num2 = 2;
                            break;

                        case CTaxCardType.tctAgentInv:
                            num2 = 3;
                            break;

                        case CTaxCardType.tctBizCommerce:
                            num2 = 4;
                            break;

                        case CTaxCardType.tctCommonInv:
                            num2 = 5;
                            if (this.TaxMode == CTaxCardMode.tcmSimulate)
                            {
                                num2 += 0x10;
                            }
                            break;

                        case CTaxCardType.tctMultiInv:
                            num2 = 6;
                            break;

                        case CTaxCardType.tctSpecial:
                            num2 = 7;
                            break;
                    }
                    // A loaded card uses code 8 whatever its type.
                    if (this._isLoaded)
                    {
                        num2 = 8;
                    }
                    string taxCode = this._taxCode;
                    // int.Parse throws on a missing or non-numeric machine number. The catch below
                    // turns that into 0x2710.
                    int machine = int.Parse(CommonTool.GetMachine());
                    TaxCardLogger.Debug(string.Format("开卡税号{0}，开票机号{1}，CardType：{2}", this._taxCode, machine.ToString(), num2.ToString()));
                    int num4 = this.CallTaxUtilWithString(num2, taxCode, machine);
                    if (num4 == 0)
                    {
                        if (this.PrepareCardOpen())
                        {
                            this._ecardType = this.DetectECardType();
                            TaxCardLogger.Info("开启成功");
                            // Once the start and password steps succeed, the card type is detected
                            // and the final result comes from CheckCompanyCard.
                            flag2 = this.CheckCompanyCard();
                        }
                        else
                        {
                            this.TaxCardClose();
                            flag2 = false;
                        }
                    }
                    else
                    {
                        this._retCode = num4;
                        TaxCardLogger.Info("金税设备开启失败: retCode=" + num4);
                        switch (num4)
                        {
                            // Device result 0x3e8 is reported to callers as 0x2523. 0x3e9 keeps
                            // the raw code.
                            case 0x3e8:
                                this.RetCode = 0x2523;
                                return false;

                            case 0x3e9:
                                return false;
                        }
                        flag2 = false;
                    }
                }
            }
            catch (Exception exception)
            {
                TaxCardLogger.Error("开卡时异常错误:" + exception.ToString());
                this.RetCode = 0x2710;
                return false;
            }
            finally
            {
                Thread.Sleep(100);
            }
            return flag2;
        }

        /// <summary>
        /// Sends the start command (code 0). Its first parameter is the tax code, encoded for every
        /// type except fuel tax; the fuel-tax type sends compressedTaxCode instead. The second
        /// parameter comes from BuildDeviceKey. The machine number goes into the buffer at offset
        /// 1000 (0x3e8). It returns -1 before any device call when the machine number is empty.
        /// Results 0x1fe and 0x1fd are the ones PrepareCardOpen accepts, and here they trigger
        /// parsing of the card serial and time.
        /// </summary>
        private int StartTaxDevice()
        {
            List<string> list = new List<string>();
            MessageShow.MsgWait("正在启动金税设备 ...");
            if (this.cardType != CTaxCardType.tctFuelTax)
            {
                StringBuilder builder = new StringBuilder();
                // Each character is XORed with 0xc1 and with its index, then split into two
                // nibbles written as 'A' to 'P'. For example, '1' (0x31) at index 0 gives 0xF0,
                // which becomes "PA".
                for (byte i = 0; i < this._taxCode.Length; i = (byte) (i + 1))
                {
                    byte num2 = (byte) this._taxCode[i];
                    num2 = (byte) (num2 ^ 0xc1);
                    num2 = (byte) (num2 ^ i);
                    builder.Append((char) ((num2 >> 4) + 0x41));
                    builder.Append((char) ((num2 & 15) + 0x41));
                }
                list.Add(builder.ToString());
            }
            else
            {
                list.Add(this.compressedTaxCode);
            }
            list.Add(this.BuildDeviceKey());
            byte[] inBytes = BuildCommandBuffer(0, 0, list);
            string machine = CommonTool.GetMachine();
            if (string.IsNullOrEmpty(machine))
            {
                return -1;
            }
            ushort num3 = Convert.ToUInt16(machine);
            BitConverter.GetBytes(num3).CopyTo(inBytes, 0x3e8);
            this._retCode = this.ReadTaxCardIntoBuffer(inBytes, this.responseBuffer);
            // 0x1fa leads to a confirmation dialog. Only after the user agrees is the card clock
            // set to the computer's time.
            if (this.RetCode == 0x1fa)
            {
                string[] textArray1 = new string[] { "系统时钟错误！必须持金税设备到税务部门发行系统取得修改时钟授权，并将本机时钟调整正确，然后重新进入系统，系统就将金税设备时钟设置为计算机时钟。是否做好准备修改金税设备时钟？" };
                string str3 = string.Concat(textArray1);
                if (MessageShow.ConfirmDlg(str3))
                {
                    this.SetCardClock(DateTime.Now);
                }
            }
            if ((this.RetCode == 0x1fe) || (this.RetCode == 0x1fd))
            {
                int num4 = 0;
                // A leading 0xff byte means the response carries the serial block. In that case
                // num4 becomes 1, which moves the time field below forward by one byte.
                if (this.responseBuffer[0] == 0xff)
                {
                    int num5;
                    int num7;
                    int num8;
                    num4 = 1;
                    // The first six characters of _corpCode are replaced by GBK bytes 7–12. Any
                    // longer remainder is kept.
                    if (this._corpCode.Length <= 6)
                    {
                        this._corpCode = Encoding.GetEncoding("GBK").GetString(this.responseBuffer, 7, 6);
                    }
                    else
                    {
                        this._corpCode = Encoding.GetEncoding("GBK").GetString(this.responseBuffer, 7, 6) + this._corpCode.Substring(6, this._corpCode.Length - 6);
                    }
                    num5 = 6;
                    int num6 = 13;
                    string str2 = string.Empty;
                    // When byte 18 is zero, the serial is a 48-bit number read from offset 13.
                    // Otherwise it is built from bytes 18 down to 13. Byte 18 gives two decimal
                    // digits (for example 42 gives "42"), bytes 17 and 16 give one character each,
                    // and bytes 15, 14 and 13 each give two nibble digits (for example 0x57 gives
                    // "57").
                    if (this.responseBuffer[0x12] == 0)
                    {
                        str2 = this.ReadUInt48(this.responseBuffer, num6).ToString();
                    }
                    else
                    {
                        num7 = Convert.ToInt32(this.responseBuffer[(num5 + num6) - 1]);
                        str2 = str2 + Convert.ToString((int) ((num7 / 10) % 10))[0];
                        str2 = str2 + Convert.ToString((int) (num7 % 10))[0];
                        str2 = str2 + Encoding.Default.GetString(new byte[] { this.responseBuffer[(num5 + num6) - 2] });
                        str2 = str2 + Encoding.Default.GetString(new byte[] { this.responseBuffer[(num5 + num6) - 3] });
                        num8 = this.responseBuffer[(num5 + num6) - 4] >> 4;
                        str2 = str2 + Encoding.Default.GetString(new byte[] { (byte) (num8 + 0x30) });
                        num8 = this.responseBuffer[(num5 + num6) - 4] & 15;
                        str2 = str2 + Encoding.Default.GetString(new byte[] { (byte) (num8 + 0x30) });
                        num8 = this.responseBuffer[(num5 + num6) - 5] >> 4;
                        str2 = str2 + Encoding.Default.GetString(new byte[] { (byte) (num8 + 0x30) });
                        num8 = this.responseBuffer[(num5 + num6) - 5] & 15;
                        str2 = str2 + Encoding.Default.GetString(new byte[] { (byte) (num8 + 0x30) });
                        num8 = this.responseBuffer[(num5 + num6) - 6] >> 4;
                        str2 = str2 + Encoding.Default.GetString(new byte[] { (byte) (num8 + 0x30) });
                        num8 = this.responseBuffer[(num5 + num6) - 6] & 15;
                        str2 = str2 + Encoding.Default.GetString(new byte[] { (byte) (num8 + 0x30) });
                    }
                    TaxCardLogger.Debug("金税盘编号：" + str2);
                    this.cardSerial = str2;
                }
                // Six bytes from offset num4 become a nibble string, which is parsed as
                // yyyyMMddHHmm. A malformed value throws out of this method.
                string srcStr = this.ToNibbleString(this.responseBuffer, num4, 6);
                this.cardTime = DateTime.ParseExact(srcStr, "yyyyMMddHHmm", null, DateTimeStyles.AllowWhiteSpaces);
            }
            return this.RetCode;
        }

        /// <summary>
        /// Starts the device and picks the password check by its result: 0x1fd uses
        /// VerifyLevelTwoPassword and 510 (0x1fe) uses VerifyLevelOnePassword. Any other result
        /// returns false. A true result from the check also returns false. Only a false check
        /// result caches the driver version and marks the card open.
        /// </summary>
        private bool PrepareCardOpen()
        {
            bool flag2;
            switch (this.StartTaxDevice())
            {
                case 0x1fd:
                    MessageShow.MsgWait();
                    flag2 = this.VerifyLevelTwoPassword();
                    break;

                case 510:
                    MessageShow.MsgWait();
                    flag2 = this.VerifyLevelOnePassword();
                    break;

                default:
                    MessageShow.MsgWait();
                    return false;
            }
            if (flag2)
            {
                return false;
            }
            this._stateInfo.DriverVersion = this.GetDriverVersion();
            this._isTaxOpen = true;
            return true;
        }

        /// <summary>
        /// Queries the driver version once with command 0x17 and caches it in _taxNumber. A later
        /// call returns the cache without touching the device. A failed query throws.
        /// </summary>
        private string GetDriverVersion()
        {
            if (this._taxNumber.Trim().Length == 0)
            {
                byte[] inBytes = BuildCommandBuffer(0x17, 0, null);
                this._retCode = this.ReadTaxCardIntoBuffer(inBytes, this.responseBuffer);
                if (this.RetCode != 0)
                {
                    throw new Exception("未成功获取金税设备底层版本号");
                }
                // Takes the first 9 response bytes as the version name and the 6 bytes from offset
                // 15 as a nibble string.
                this._taxNumber = Encoding.Default.GetString(this.responseBuffer, 0, 9);
                string srcStr = this.ToNibbleString(this.responseBuffer, 15, 6);
                // _isLargeInvDetail is set only when both the version name and the first 8 nibble
                // characters compare at or above their fixed thresholds.
                if ((string.Compare(this._taxNumber, "SKN6K08L1") >= 0) && (string.Compare(srcStr.Substring(0, 8), "20150820") >= 0))
                {
                    this._isLargeInvDetail = true;
                }
                if (!string.IsNullOrWhiteSpace(srcStr))
                {
                    // The cached value becomes the name, a dash, and nibble characters 2–7. For
                    // example, "SKN6K08L1" with nibbles "201508201200" becomes "SKN6K08L1-150820".
                    if (srcStr.Length >= 8)
                    {
                        this._taxNumber = this._taxNumber + "-" + srcStr.Substring(2, 6);
                    }
                    else
                    {
                        this._taxNumber = this._taxNumber + "-" + srcStr;
                    }
                }
                // The three GBK bytes at offset 12 enable _isLargeStorage when they read "YES" in
                // any case.
                string str2 = Encoding.GetEncoding("GBK").GetString(this.responseBuffer, 12, 3);
                if (!(string.IsNullOrEmpty(str2) || (str2.ToUpper() != "YES")))
                {
                    this._isLargeStorage = true;
                }
            }
            return this._taxNumber;
        }

        /// <summary>
        /// Derives the card type from the driver version prefix. "KPN" above "KPN6K02B" (and not
        /// "KPN6K03B") gives ectKPN. An "SK" prefix gives ectSK. Any other prefix except "KPH",
        /// including the KPN versions that fail the first check, gives ectNewBulky. "KPH" stays
        /// ectDefault.
        /// </summary>
        private Alritec.FTaxBase.ECardType DetectECardType()
        {
            Alritec.FTaxBase.ECardType ectDefault = ECardType.ectDefault;
            string str = this.GetDriverVersion().Trim();
            string str2 = str.Substring(0, 3);
            bool flag = ((str2 == "KPN") && (str.CompareTo("KPN6K02B") > 0)) && (str != "KPN6K03B");
            bool flag2 = str.Substring(0, 2) == "SK";
            if (flag)
            {
                ectDefault = ECardType.ectKPN;
            }
            else if (flag2)
            {
                ectDefault = ECardType.ectSK;
            }
            else if (!(string.IsNullOrEmpty(str2) || (str2 == "KPH")))
            {
                ectDefault = ECardType.ectNewBulky;
            }
            return ectDefault;
        }
 
        /// <summary>
        /// Sends a command whose parameters are the password length followed by the password. A
        /// blank password is replaced by a fixed default. For example, an 8-character password
        /// gives ["8", password]. Only command 1, on success, parses the response into the card
        /// data.
        /// </summary>
        private int RunCardCommand(int commandCode, string password)
        {
            this._sqxxlist = null;
            List<string> list = new List<string>();
            if (password.Trim().Length == 0)
            {
                list.Add("23456789");
            }
            else
            {
                list.Add(password);
            }
            list.Insert(0, list[0].Length.ToString());
            byte[] inBytes = BuildCommandBuffer(commandCode, 0, list);
            this._retCode = this.ReadTaxCardIntoBuffer(inBytes, this.responseBuffer);
            if ((this.RetCode == 0) && (commandCode == 1))
            {
                TaxCardLogger.Info("开卡成功>>>>>>");
                this.ParseTaxCardData(this.responseBuffer);
            }
            return this.RetCode;
        }
    }
}
