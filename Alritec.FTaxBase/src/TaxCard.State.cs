/*
 * Reads status and statistics from a tax card device through one command/response cycle. Each
 * reader builds a function-numbered command with BuildCommandBuffer, sends it with
 * ReadTaxCardIntoBuffer into the shared responseBuffer, then parses fixed-offset records from that
 * buffer. ReadStateInfo (function 16) refreshes the cached _stateInfo and _machine.
 * GetMonthRepCommList (7) and QueryTaxPeriodStatus (8) send a year*100+month parameter, where zero
 * means the tax clock's current value. GetPeriodCount (21) stores two status bytes in fields.
 * Every call overwrites responseBuffer, so each response must be parsed before the next device
 * call, and AcqTaxHistStaticsInfo relies on QueryTaxPeriodStatus leaving its output there.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using StockCrypto;

namespace Alritec.FTaxBase
{
    public partial class TaxCard 
    {
        /// <summary>
        /// Refreshes and returns the shared _stateInfo object, so callers receive the same instance
        /// each time. When the card cannot be read or answers with a nonzero code, the previously
        /// cached values come back unchanged.
        /// </summary>
        private TaxStateInfo ReadStateInfo()
        {
            // Only an open drive is queried; otherwise the method falls straight through to the
            // logging below and returns the cached state.
            if (this.ReadDriveState() == DrvState.dsOpen)
            {
                this.PrepareDevice();
                // Function 16 takes no parameters. Its answer is a byte-per-field status block
                // followed by per-invoice-type records.
                byte[] command = this.BuildCommandBuffer(16, 0, null);
                TaxCardLogger.Debug(">>>>>>>GetStateInfoBase>>>>>>>>1");
                this._retCode = this.ReadTaxCardIntoBuffer(command, this.responseBuffer);
                TaxCardLogger.Debug(">>>>>>>GetStateInfoBase>>>>>>>>2");
                if (this.RetCode == 0)
                {
                    // Bytes 0-15 hold the first status block, one byte per field, widened into the
                    // state object's fields.
                    this._stateInfo.IsInvEmpty = this.responseBuffer[0];
                    this._stateInfo.IsRepReached = this.responseBuffer[1];
                    this._stateInfo.IsLockReached = this.responseBuffer[2];
                    this._stateInfo.IsMainMachine = this.responseBuffer[3];
                    this._stateInfo.MachineNumber = this.responseBuffer[4];
                    this._stateInfo.IsWithChild = this.responseBuffer[5];
                    this._stateInfo.MajorVersion = this.responseBuffer[6];
                    this._stateInfo.MinorVersion = this.responseBuffer[7];
                    TaxCardLogger.Debug(string.Format("专普票：已到报税期{0},已到锁死期{1}，是主开票机{2}", this._stateInfo.IsRepReached, this._stateInfo.IsMainMachine, this._stateInfo.MachineNumber));
                    this._stateInfo.LockedDays = this.responseBuffer[8];
                    this._stateInfo.ICCardNo = this.responseBuffer[9];
                    TaxCardLogger.Debug("卡对应开票机号:" + this._stateInfo.ICCardNo.ToString());
                    TaxCardLogger.Debug("本机开票机号：" + this.Machine.ToString());
                    this._stateInfo.ICBuyInv = this.responseBuffer[10];
                    this._stateInfo.ushort_0 = this.responseBuffer[11];
                    this._stateInfo.ICRetInv = this.responseBuffer[12];
                    this._stateInfo.ushort_1 = this.responseBuffer[13];
                    this._stateInfo.ushort_2 = this.responseBuffer[14];
                    this._stateInfo.ushort_3 = this.responseBuffer[15];
                    // A value of 254 at byte 33 marks a second status block at bytes 17-32. That
                    // block overwrites the values just read from bytes 0-15 and sets ushort_10 to
                    // 1, while the TB fields come only from this block.
                    if (this.responseBuffer[33] == 254)
                    {
                        this._stateInfo.ushort_10 = 1;
                        this._stateInfo.IsInvEmpty = this.responseBuffer[17];
                        this._stateInfo.IsRepReached = this.responseBuffer[18];
                        this._stateInfo.IsLockReached = this.responseBuffer[19];
                        this._stateInfo.IsMainMachine = this.responseBuffer[20];
                        this._stateInfo.MachineNumber = this.responseBuffer[21];
                        this._stateInfo.IsWithChild = this.responseBuffer[22];
                        this._stateInfo.MajorVersion = this.responseBuffer[23];
                        this._stateInfo.MinorVersion = this.responseBuffer[24];
                        this._stateInfo.LockedDays = this.responseBuffer[25];
                        this._stateInfo.TBCardNo = this.responseBuffer[26];
                        this._stateInfo.TBBuyInv = this.responseBuffer[27];
                        this._stateInfo.ushort_7 = this.responseBuffer[28];
                        this._stateInfo.TBRetInv = this.responseBuffer[29];
                        this._stateInfo.ushort_8 = this.responseBuffer[30];
                        this._stateInfo.ushort_9 = this.responseBuffer[31];
                        // For example, byte 32 = 3 gives ushort_5 = 384 and ushort_6 = 1, and byte
                        // 32 = 0 gives 0 and 0. The largest product, 255*128 = 32640, fits in a
                        // ushort.
                        this._stateInfo.ushort_5 = (ushort)(this.responseBuffer[32] * 128);
                        this._stateInfo.ushort_6 = (ushort)((this.responseBuffer[32] > 0) ? 1 : 0);
                    }
                    // 208 bytes = 8 records of 26 bytes, copied from response bytes 39 through
                    // 246.
                    byte[] invTypeData = new byte[208];
                    for (int i = 0; i < 208; i++)
                    {
                        invTypeData[i] = this.responseBuffer[i + 39];
                    }
                    TaxCardLogger.Debug("取金税卡状态:" + BitConverter.ToString(invTypeData));
                    // Cleared only after a successful read, so the list holds just the types found
                    // in this response.
                    this._stateInfo.InvTypeInfo.Clear();
                    for (int j = 0; j < 8; j++)
                    {
                        int recordOffset = j * 26;
                        InvTypeInfo invTypeInfo = default(InvTypeInfo);
                        invTypeInfo.InvType = invTypeData[recordOffset];
                        // Slots whose first byte is not one of these five type codes are ignored,
                        // so the list can hold fewer than 8 entries.
                        if (invTypeInfo.InvType == 11 || invTypeInfo.InvType == 12 || invTypeInfo.InvType == 51 || invTypeInfo.InvType == 41 || invTypeInfo.InvType == 42)
                        {
                            TaxCardLogger.Debug("GetStateInfo:" + invTypeInfo.InvType.ToString());
                            invTypeInfo.IsRepTime = invTypeData[recordOffset + 1];
                            invTypeInfo.IsLockTime = invTypeData[recordOffset + 2];
                            invTypeInfo.ushort_0 = invTypeData[recordOffset + 3];
                            invTypeInfo.ushort_1 = invTypeData[recordOffset + 4];
                            TaxCardLogger.Debug(string.Format("货运机动车：已到报税期{0},已到锁死期{1}，票种{2}", invTypeInfo.IsRepTime, invTypeInfo.IsLockTime, invTypeInfo.InvType));
                            invTypeInfo.ICBuyInv = invTypeData[recordOffset + 5];
                            invTypeInfo.ICRetInv = invTypeData[recordOffset + 6];
                            invTypeInfo.Reserve = invTypeData[recordOffset + 7];
                            // BitConverter.ToString renders each single byte as two uppercase hex
                            // digits, so the six bytes at +8..+13 become "AABB-CC-DD EE:FF". For
                            // example, byte 0x15 contributes "15" and 0x0A contributes "0A".
                            string[] lastRepDate = new string[10];
                            lastRepDate[0] = BitConverter.ToString(invTypeData, recordOffset + 8, 1);
                            lastRepDate[1] = BitConverter.ToString(invTypeData, recordOffset + 8 + 1, 1);
                            lastRepDate[2] = "-";
                            lastRepDate[3] = BitConverter.ToString(invTypeData, recordOffset + 8 + 2, 1);
                            lastRepDate[4] = "-";
                            lastRepDate[5] = BitConverter.ToString(invTypeData, recordOffset + 8 + 3, 1);
                            lastRepDate[6] = " ";
                            lastRepDate[7] = BitConverter.ToString(invTypeData, recordOffset + 8 + 4, 1);
                            lastRepDate[8] = ":";
                            lastRepDate[9] = BitConverter.ToString(invTypeData, recordOffset + 8 + 5, 1);
                            invTypeInfo.LastRepDate = string.Concat(lastRepDate);
                            // Four bytes at +14..+17 form the same pattern without the time part,
                            // "AABB-CC-DD".
                            string[] nextRepDate = new string[6];
                            nextRepDate[0] = BitConverter.ToString(invTypeData, recordOffset + 14, 1);
                            nextRepDate[1] = BitConverter.ToString(invTypeData, recordOffset + 14 + 1, 1);
                            nextRepDate[2] = "-";
                            nextRepDate[3] = BitConverter.ToString(invTypeData, recordOffset + 14 + 2, 1);
                            nextRepDate[4] = "-";
                            nextRepDate[5] = BitConverter.ToString(invTypeData, recordOffset + 14 + 3, 1);
                            invTypeInfo.NextRepDate = string.Concat(nextRepDate);
                            // Same four-byte layout at +18..+21 as the date above.
                            string[] lockedDate = new string[6];
                            lockedDate[0] = BitConverter.ToString(invTypeData, recordOffset + 18, 1);
                            lockedDate[1] = BitConverter.ToString(invTypeData, recordOffset + 18 + 1, 1);
                            lockedDate[2] = "-";
                            lockedDate[3] = BitConverter.ToString(invTypeData, recordOffset + 18 + 2, 1);
                            lockedDate[4] = "-";
                            lockedDate[5] = BitConverter.ToString(invTypeData, recordOffset + 18 + 3, 1);
                            invTypeInfo.LockedDate = string.Concat(lockedDate);
                            // Bytes +22..+25 complete the 26-byte record.
                            invTypeInfo.ushort_2 = invTypeData[recordOffset + 22];
                            invTypeInfo.ushort_3 = invTypeData[recordOffset + 23];
                            invTypeInfo.ushort_4 = invTypeData[recordOffset + 24];
                            invTypeInfo.ushort_5 = invTypeData[recordOffset + 25];
                            this._stateInfo.InvTypeInfo.Add(invTypeInfo);
                        }
                    }
                    // Byte 247 is the first byte after the 208-byte record area.
                    this._stateInfo.ushort_4 = this.responseBuffer[247];
                    // Byte 1000 supplies the high byte of the machine number. For example, low
                    // byte 5 with byte 1000 = 1 gives 256 + 5 = 261.
                    ushort machineHigh = Convert.ToUInt16(this.responseBuffer[1000] * 256);
                    TaxCardLogger.Debug("1000bit value is:" + BitConverter.ToString(this.responseBuffer, 1000, 1));
                    TaxCardLogger.Debug("hVal value is:" + machineHigh.ToString());
                    // The low byte added here is whichever block was read last, so with the 254
                    // marker it is byte 21, not byte 4.
                    this._stateInfo.MachineNumber = Convert.ToUInt16(this._stateInfo.MachineNumber + machineHigh);
                    // A nonzero main-machine flag forces _machine to 0; otherwise _machine takes
                    // the combined machine number.
                    if (this._stateInfo.IsMainMachine != 0)
                    {
                        this._machine = 0;
                    }
                    else
                    {
                        this._machine = this._stateInfo.MachineNumber;
                    }
                    TaxCardLogger.Debug(string.Format("状态查询：是否主机{0}，开票机号{1}，开票机数量{2}", this._stateInfo.IsMainMachine, this._machine, this._stateInfo.MachineNumber));
                }
            }
            // Runs whether or not the card was read, so these log lines can show cached or default
            // values.
            InvTypeInfo transportationInfo = this._stateInfo.GetInvTypeInfo(Alritec.FTaxBase.InvoiceType.transportation);
            TaxCardLogger.Debug(string.Format("货运刷新状态：上个抄税日{0},下个抄税日{1}，锁死日{2}", transportationInfo.LastRepDate, transportationInfo.NextRepDate, transportationInfo.LockedDate));
            InvTypeInfo vehicleSalesInfo = this._stateInfo.GetInvTypeInfo(Alritec.FTaxBase.InvoiceType.vehiclesales);
            TaxCardLogger.Debug(string.Format("机动车刷新状态：上个抄税日{0},下个抄税日{1}，锁死日{2}", vehicleSalesInfo.LastRepDate, vehicleSalesInfo.NextRepDate, vehicleSalesInfo.LockedDate));
            return this._stateInfo;
        }

        /// <summary>
        /// Returns one entry per recognised invoice type from function 7 for the given month and
        /// year. The list is empty when the card reports a nonzero code.
        /// </summary>
        private List<TaxRepCommInfo> GetMonthRepCommList(int month, int year)
        {
            List<TaxRepCommInfo> list = new List<TaxRepCommInfo>();
            int num = this._taxClock.Month;
            int num2 = this._taxClock.Year;
            // Zero for either argument picks the tax clock's current month or year.
            month = ((month == 0) ? num : month);
            year = ((year == 0) ? num2 : year);
            List<string> list2 = new List<string>();
            // Multiplying the year by 100 keeps the month as the last two digits, so month 7 ends
            // in "07" and month 11 in "11".
            string item = (year * 100 + month).ToString();
            list2.Add(item);
            byte[] array = this.BuildCommandBuffer(7, 0, list2);
            this._retCode = this.ReadTaxCardIntoBuffer(array, this.responseBuffer);
            if (this.RetCode == 0)
            {
                // The response holds 8 records of 177 bytes: one type byte plus 176 bytes of
                // counts and amounts.
                for (int i = 0; i < 8; i++)
                {
                    TaxRepCommInfo item2 = default(TaxRepCommInfo);
                    ushort num3 = Convert.ToUInt16((int)this.responseBuffer[i * 177]);
                    // Listed types fall through to parsing; any other type byte, including an
                    // unused slot with an unlisted code, skips the record.
                    switch (num3)
                    {
                        case 0:
                        case 2:
                        case 11:
                        case 12:
                        case 51:
                        case 41:
                        case 42:
                            break;
                        default:
                            continue;
                    }
                    item2.InvType = (int)num3;
                    // Record layout after the type byte: each group is a 4-byte count and two
                    // 20-byte amount strings. The groups cover waste, normal, negative-waste and
                    // negative invoices at +1, +45, +89 and +133, ending at byte 176.
                    item2.InvWasteCount = (ulong)BitConverter.ToUInt32(this.responseBuffer, i * 177 + 1);
                    item2.InvWasteAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 4, 20));
                    item2.InvWasteTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 24, 20));
                    item2.InvCount = (ulong)BitConverter.ToUInt32(this.responseBuffer, i * 177 + 1 + 44);
                    item2.InvAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 48, 20));
                    item2.InvTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 68, 20));
                    item2.NavInvWasteCount = BitConverter.ToUInt32(this.responseBuffer, i * 177 + 1 + 88);
                    item2.NavInvWasteAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 92, 20));
                    item2.NavInvWasteTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 112, 20));
                    item2.NavInvCount = (ulong)BitConverter.ToUInt32(this.responseBuffer, i * 177 + 1 + 132);
                    item2.NavInvAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 136, 20));
                    item2.NavInvTaxAmount = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 177 + 1 + 156, 20));
                    list.Add(item2);
                }
            }
            return list;
        }

        /// <summary>
        /// Probes months 1-12 of the year with function 8 and returns those whose query succeeded,
        /// in ascending order.
        /// </summary>
        public List<int> GetMonthStatPeriod(int year)
        {
            List<int> list = new List<int>();
            list.Clear();
            for (int i = 1; i < 13; i++)
            {
                // Each probe overwrites responseBuffer, so after the loop it holds the answer for
                // the last month tried.
                int num = this.QueryTaxPeriodStatus(i, year);
                // Code 0 adds the month. Code 83 ends the scan, so no later month is tried. Any
                // other code just skips that month.
                if (num == 0)
                {
                    list.Add(i);
                }
                else if (num == 83)
                {
                    break;
                }
            }
            TaxCardLogger.Debug("GetMonth:" + list.Count.ToString());
            return list;
        }

        /// <summary>
        /// Wraps the list overload and returns a tag built from the resulting return code and the
        /// card sequence, such as "TCD_0_" followed by the sequence.
        /// </summary>
        public string GetPeriodCount(int extraByte, out List<int> periods, int reserved = 0)
        {
            periods = this.GetPeriodCount(extraByte);
            return "TCD_" + this._retCode + "_" + this.CardSequence;
        }

        /// <summary>
        /// Sends function 21 with parameters "9" and "10". It returns two values, [first, second],
        /// that are also kept in invoiceVolumeIndex and pendingDeviceState.
        /// </summary>
        public List<int> GetPeriodCount(int extraByte)
        {
            List<int> list = new List<int>();
            byte p = 21;
            int p_ = 0;
            List<string> list2 = new List<string>();
            list2.Add("9");
            list2.Add("10");
            byte[] array = this.BuildCommandBuffer((int)p, p_, list2);
            // Only when DHYBZ is "Z" or "Y" is extraByte written into command byte 1000.
            // Convert.ToByte throws OverflowException for values outside 0-255.
            if (this.SQInfo.DHYBZ != "" && (this.SQInfo.DHYBZ == "Z" || this.SQInfo.DHYBZ == "Y"))
            {
                array[1000] = Convert.ToByte(extraByte);
            }
            this._retCode = this.ReadTaxCardIntoBuffer(array, this.responseBuffer);
            int num = 0;
            int num2 = 0;
            if (this.RetCode == 0)
            {
                // The first two response bytes are an offset to the two result bytes. For example,
                // bytes 0x10, 0x00 on a little-endian machine give offset 16, so the results are
                // bytes 16 and 17.
                ushort num3 = BitConverter.ToUInt16(this.responseBuffer, 0);
                num = Convert.ToInt32((int)this.responseBuffer[(int)num3]);
                num2 = Convert.ToInt32((int)this.responseBuffer[(int)num3 + 1]);
            }
            // On a nonzero code both values stay 0, and the fields are still overwritten with
            // those zeros.
            list.Add(num);
            list.Add(num2);
            this.invoiceVolumeIndex = num;
            this.pendingDeviceState = num2;
            return list;
        }

        /// <summary>
        /// Returns "amount,tax" for invoice type 0 of the given month. Each figure is the normal
        /// total minus the negative total, as read by GetMonthRepCommList.
        /// </summary>
        public string AcqMonthTax(int year, int month)
        {
            string result = "";
            double num = 0.0;
            double num2 = 0.0;
            try
            {
                // GetMonthRepCommList takes the month first.
                List<TaxRepCommInfo> list = this.GetMonthRepCommList(month, year);
                // An empty list, from a failed read or no recognised records, leaves the result as
                // the empty string.
                if (list.Count > 0)
                {
                    foreach (TaxRepCommInfo current in list)
                    {
                        // Only the first type-0 record counts. If none exists the loop leaves both
                        // figures at 0 and the result is "0,0".
                        if (current.InvType == 0)
                        {
                            // For example, InvAmount 1000 and NavInvAmount 200 give 800.
                            num = current.InvAmount - current.NavInvAmount;
                            num2 = current.InvTaxAmount - current.NavInvTaxAmount;
                            break;
                        }
                    }
                    // Formatting uses the current culture for the decimal separator.
                    result = string.Format("{0},{1}", num, num2);
                }
            }
            catch (Exception ex)
            {
                // Parse or device errors are logged with the arguments, and the method then
                // returns the empty string.
                TaxCardLogger.Error(string.Format("Month ={0}, Year ={1};{2}", month, year, ex));
            }
            return result;
        }

        /// <summary>
        /// Sends function 8 for a month and year, with zero meaning the tax clock's value. It
        /// returns the device code without storing it in _retCode.
        /// </summary>
        private int QueryTaxPeriodStatus(int month, int year)
        {
            int num = this._taxClock.Month;
            int num2 = this._taxClock.Year;
            TaxCardLogger.Debug("_ftaxClock.Month：" + num.ToString());
            TaxCardLogger.Debug("_ftaxClock.Year：" + num2.ToString());
            TaxCardLogger.Debug("input Month：" + month.ToString());
            TaxCardLogger.Debug("input Year：" + year.ToString());
            month = ((month == 0) ? num : month);
            year = ((year == 0) ? num2 : year);
            TaxCardLogger.Debug("result Month：" + month.ToString());
            TaxCardLogger.Debug("result Year：" + year.ToString());
            List<string> list = new List<string>();
            string item = (year * 100 + month).ToString();
            list.Add(item);
            // Command 8 takes the same year*100+month string as function 7.
            byte[] array = this.BuildCommandBuffer(8, 0, list);
            TaxCardLogger.Debug("功能号8调用，参数：" + item);
            TaxCardLogger.Debug("功能号8调用，参数BUF：" + BitConverter.ToString(array, 0, 50));
            // The response stays in responseBuffer for AcqTaxHistStaticsInfo to parse. The logging
            // below reads its first 1000 bytes and the first 50 command bytes.
            int result = this.ReadTaxCardIntoBuffer(array, this.responseBuffer);
            TaxCardLogger.Debug("功能号8调用，输出OUTBUF：" + BitConverter.ToString(this.responseBuffer, 0, 1000));
            return result;
        }

        /// <summary>
        /// Builds per-type invoice statistics for one period from function 8. An empty
        /// TaxStatisData comes back when the query fails or the card type is below 5.
        /// </summary>
        public TaxStatisData AcqTaxHistStaticsInfo(int month, int year)
        {
            TaxStatisData taxStatisData = new TaxStatisData();
            // Unlike QueryTaxPeriodStatus itself, this stores the returned code in RetCode.
            this.RetCode = this.QueryTaxPeriodStatus(month, year);
            // Both a zero code and a card type of at least 5 are needed before the buffer is
            // parsed.
            if (this.RetCode == 0 && (int)this.cardType >= 5)
            {
                // The response holds 8 records of 121 bytes: a type byte, ten 4-byte counts at
                // +1..+40 and four 20-byte amount strings at +41..+120.
                for (int i = 0; i < 8; i++)
                {
                    ushort num = Convert.ToUInt16((int)this.responseBuffer[i * 121]);
                    // Same type filter as GetMonthRepCommList: listed codes are parsed and the
                    // rest are skipped.
                    switch (num)
                    {
                        case 0:
                        case 2:
                        case 11:
                        case 12:
                        case 51:
                        case 41:
                        case 42:
                            break;
                        default:
                            continue;
                    }
                    // A null entry for a type skips that record without error.
                    InvAmountTaxStati invAmountTaxStati = taxStatisData.InvTypeStatData((int)num);
                    if (invAmountTaxStati != null)
                    {
                        // Counts are read as 32-bit unsigned values in machine byte order and
                        // widened to ulong.
                        invAmountTaxStati.PeriodEarlyStockNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1));
                        invAmountTaxStati.BuyNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 4));
                        invAmountTaxStati.PeriodEndStockNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 8));
                        invAmountTaxStati.ReturnInvNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 12));
                        invAmountTaxStati.AllotInvNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 16));
                        invAmountTaxStati.ReclaimStockNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 20));
                        invAmountTaxStati.PlusInvoiceNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 24));
                        invAmountTaxStati.PlusInvWasteNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 28));
                        invAmountTaxStati.NegativeInvoiceNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 32));
                        invAmountTaxStati.NegativeInvWasteNum = ((ulong)BitConverter.ToUInt32(this.responseBuffer, i * 121 + 1 + 36));
                        TaxCardLogger.Debug(string.Format("发票种类{0},期初库存{1},购进发票份数{2}，期末库存份数{3}，退回发票份数{4}，分配发票份数{5},收回发票份数{6}", new object[]
						{
							num,
							invAmountTaxStati.PeriodEarlyStockNum,
							invAmountTaxStati.BuyNum,
							invAmountTaxStati.PeriodEndStockNum,
							invAmountTaxStati.ReturnInvNum,
							invAmountTaxStati.AllotInvNum,
							invAmountTaxStati.ReclaimStockNum
						}));
                        invAmountTaxStati.Total.XXZSJE = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 121 + 1 + 40, 20));
                        invAmountTaxStati.Total.XXZSSE = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 121 + 1 + 60, 20));
                        invAmountTaxStati.Total.XXFSJE = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 121 + 1 + 80, 20));
                        invAmountTaxStati.Total.XXFSSE = Convert.ToDouble(CommonTool.GetStringFromBuffer(this.responseBuffer, i * 121 + 1 + 100, 20));
                        // Actual sales are positive minus negative. For example, positive 1000 and
                        // negative 200 give 800, and the tax is derived the same way.
                        invAmountTaxStati.Total.SJXSJE = invAmountTaxStati.Total.XXZSJE - invAmountTaxStati.Total.XXFSJE;
                        invAmountTaxStati.Total.SJXXSE = invAmountTaxStati.Total.XXZSSE - invAmountTaxStati.Total.XXFSSE;
                        TaxCardLogger.Debug(string.Format("发票种类{0},正数发票金额{1},正数发票税额{2}，负数发票金额{3}，负数发票税额{4}，实际销售金额{5},实际销售税额{6}", new object[]
						{
							num,
							invAmountTaxStati.Total.XXZSJE,
							invAmountTaxStati.Total.XXZSSE,
							invAmountTaxStati.Total.XXFSJE,
							invAmountTaxStati.Total.XXFSSE,
							invAmountTaxStati.Total.SJXSJE,
							invAmountTaxStati.Total.SJXXSE
						}));
                    }
                }
            }
            return taxStatisData;
        }
	}
}
