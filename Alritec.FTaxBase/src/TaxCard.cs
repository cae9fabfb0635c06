/*
 * Holds the taxpayer card's identity, limits, state and reporting dates, and keeps a refined-oil
 * stock ledger stored on the device. Each device exchange builds a request with BuildCommandBuffer
 * and sends it through ReadTaxCardIntoBuffer, and the outcome goes into _retCode, where 0 is
 * success and ErrCode formats other values for display. The oil ledger is read from the device
 * into the static currentOilInventory, changed in memory, serialized and written back whole. Stock
 * downloads and returns take two calls: WriteOilInventory records a pending request number and
 * type, and WriteOilSLLSH must later be called with the same pair to clear it and apply any
 * additions. Invoice-driven stock changes go through ApplyOilStockChange, which can also run as a
 * check only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using Alritec.FTaxBase;
using StockCrypto;

namespace Alritec.FTaxBase
{
    public partial class TaxCard
    {
        public static string testmw;
        public static string TestVerifyCode;
        /// <summary>
        /// Static, so the last ledger read is shared by every TaxCard instance. SearchOilInventory
        /// clears it before each read, so after a failed read it is null.
        /// </summary>
        private static OilInventory currentOilInventory;
        /// <summary>
        /// Backing delegate for ChangeDateEvent, whose add and remove accessors combine into and
        /// remove from it.
        /// </summary>
        private EventHandler changeDateHandler;
        private long TotalElapsedMs;
        private int InvoiceCount;
        private string _invSignServer;
        /// <summary>
        /// Created in the constructor with two entries, FLBMFlag and UPLOADTYPE. It stays null if
        /// the constructor's try block fails before that point.
        /// </summary>
        private Dictionary<string, string> extandParams;
        private string _subSoftVersion;
        private string _dzfpFlag;
        /// <summary>
        /// Set to true in the constructor only for a 12-character tax code that starts with "99" or
        /// "98".
        /// </summary>
        private bool _isLoaded;
        private bool _isLargeStorage;
        private bool _isLargeInvDetail;
        private DateTime certStartTime;
        private DateTime certEndTime;
        private string _cardEffectDate;
        private DateTime _cardBeginDate;
        private string _certPassWord;
        private string certName;
        private DateTime cardTime;
        /// <summary>
        /// Static lock objects, shared by every instance of the class.
        /// </summary>
        private static readonly object readLock = new object();
        private static readonly object syncRootSecondary = new object();
        private static readonly object cardLock = new object();
        private string _taxCode;
        private string _corporation;
        private string _bankAccount;
        private string _address;
        private string _telephone;
        private string _corpCode;
        private string _compressCode;
        private string _regType;
        private bool easyLevyFlag;
        private string corpAgentName;
        private TaxRateAuthorize primaryRateAuthorize;
        private TaxRateAuthorize secondaryRateAuthorize;
        private TaxStateInfo _stateInfo;
        /// <summary>
        /// Starts as ectNewBulky in the constructor.
        /// </summary>
        private ECardType _ecardType;
        private string _cipherVersion;
        /// <summary>
        /// Starts at -1 in the constructor.
        /// </summary>
        private int invoiceVolumeIndex;
        private DateTime _lastRepDate;
        private DateTime _taxClock;
        private int _machine;
        private DateTime _repDate;
        private bool isCertLoggedIn;
        private DateTime _lastAllotTime;
        /// <summary>
        /// A 0x400000-byte response area allocated once in the constructor and reused by
        /// CheckConfirmBSP. It stays null if the constructor's try block throws before the
        /// allocation.
        /// </summary>
        private byte[] responseBuffer;
        /// <summary>
        /// Holds the same compressed tax code as _corpCode. Both are assigned together in the
        /// constructor.
        /// </summary>
        private string compressedTaxCode;
        private static TaxCard instance;
        private InvSQInfo _sqInfo;
        private bool _isTaxOpen;
        private string _taxNumber;
        private CTaxCardType cardType;
        private CTaxCardMode _taxMode;
        private bool IsSpecialTaxpayer;
        private string _regionCode;
        private RealTaxUtil taxUtil;
        private InvCodeNum currentInvCode;
        private InvoiceType currentInvoiceType;
        private ulong[] stateBits;
        /// <summary>
        /// Starts at -1 in the constructor.
        /// </summary>
        private int pendingDeviceState;
        /// <summary>
        /// Result code of the last device call or oil operation. 0 means success, and ErrCode turns
        /// any value into a display string.
        /// </summary>
        internal int _retCode;
        /// <summary>
        /// -1 means no sequence, and ErrCode then prints a blank in its place. setRetCode resets it
        /// to -1.
        /// </summary>
        internal int CardSequence;
        private List<InvVolumeApp> _invVolumeAppList;
        private bool IsRepairSupported;
        private long IndexOffset;
        private long _cachedOffLineInvCount;
        /// <summary>
        /// Filled by _initSQXXList when QYLX is read. ApplyOilStockChange reads this field's
        /// ISCPYBMD flag directly.
        /// </summary>
        private SQXXLIST _sqxxlist;
        private int caErrorCode;
        private string _softVersion;
        private string _reserve;
        private string _fxsjjdc;
        private string _fxsjesc;
        private string _fxsjdz;
        private string _fxsjjt;
        private string _oldTaxCode;
        private string _fixedLimitPrimary;
        private string _fixedLimitSecondary;
        private string _volticketLimit;
        private string _electronicLimit;
        private string _transportationLimit;
        private string _vehicleSalesLimit;
        private string _currentLimitText;
        private string cardSerial;
        private string extraField9;
        private bool UseNewRepairRules;
        private WriteInvVolumn invVolumnWriter;
        internal bool isBulkyCard;
        private TaxCardHelper _cardHelper;
        private CustomMsgBox customMessageBoxHandler;
        private GetInvQryNo invQryNoProvider;
        /// <summary>
        /// Starts as a zero pointer in the constructor.
        /// </summary>
        private IntPtr deviceHandle;
        private string pendingFileName;

        /// <summary>
        /// Native entry point that takes a certificate path and a password and returns an int
        /// status.
        /// </summary>
        [DllImport("CertSecurity.dll", EntryPoint = "ChangeCertPwd")]
        public static extern int ChangeCertPwd(string Certpath, string PWD);

        public event EventHandler ChangeDateEvent
        {
            add { changeDateHandler += value; }
            remove { changeDateHandler -= value; }
        }

        /// <summary>
        /// A fixed value of 51, whatever the card state.
        /// </summary>
        public int InvEleKindCode
        {
            get
            {
                return 51;
            }
        }

        public string OldTaxCode
        {
            get { return _oldTaxCode; }
        }
        public string SubSoftVersion
        {
            get { return _subSoftVersion; }
            set { _subSoftVersion = value; }
        }
        public string DZFPFlag
        {
            get { return _dzfpFlag; }
            set { _dzfpFlag = value; }
        }
        public string ExtraInfo { get; set; }
        public bool IsLargeStorage
        {
            get { return _isLargeStorage; }
        }
        public bool IsLargeInvDetail
        {
            get { return _isLargeInvDetail; }
        }
        public string CompressCode
        {
            get { return _compressCode; }
            set { _compressCode = value; }
        }
        public string CardEffectDate
        {
            get { return _cardEffectDate; }
        }
        public DateTime CardBeginDate
        {
            get { return _cardBeginDate; }
        }
        public string CertPassWord
        {
            get { return _certPassWord; }
        }

        /// <summary>
        /// Always true, whatever the card state.
        /// </summary>
        public bool IsUseCert
        {
            get { return true; }
        }

        /// <summary>
        /// True only when the tax code has at least 12 characters, characters 6 to 11 are "999999",
        /// and the corporation equals one fixed name. The length test runs first, so Substring
        /// never sees a shorter code.
        /// </summary>
        public bool IsTrain
        {
            get { return this._taxCode.Length >= 12 && this._taxCode.Substring(6, 6) == "999999" && this._corporation == "航信培训企业"; }
        }

        public TaxStateInfo StateInfo
        {
            get { return _stateInfo; }
        }

        public InvSQInfo SQInfo
        {
            get { return _sqInfo; }
        }

        /// <summary>
        /// Calls _initSQXXList on every read before returning the list.
        /// </summary>
        public SQXXLIST QYLX
        {
            get
            {
                _initSQXXList();
                return _sqxxlist;
            }
        }

        public bool IsTaxOpen
        {
            get { return _isTaxOpen; }
        }

        /// <summary>
        /// The setter is ignored once _isTaxOpen is true, so the mode can change only before the
        /// tax side is open.
        /// </summary>
        public CTaxCardMode TaxMode
        {
            get
            {
                return _taxMode;
            }
            set
            {
                if (!_isTaxOpen)
                {
                    _taxMode = value;
                }
            }
        }

        public string RegionCode
        {
            get { return this._regionCode; }
        }

        public int RetCode
        {
            get
            {
                return this._retCode;
            }
            set
            {
                this._retCode = value;
            }
        }

        /// <summary>
        /// -1111 gives "CA_1111". -1112 gives "CA_" plus caErrorCode. Any code whose decimal text
        /// starts with "777777" also gives "CA_" plus caErrorCode; a negative code starts with "-"
        /// and cannot match. Anything else gives "TCD_" plus the code and the card sequence, for
        /// example 5 with sequence 2 gives "TCD_5_2". With sequence -1 it gives "TCD_5_ ", ending
        /// in a space.
        /// </summary>
        public string ErrCode
        {
            get
            {
                if (this._retCode == -1111)
                {
                    return "CA_" + Math.Abs(this._retCode);
                }
                else if (this._retCode == -1112)
                {
                    return "CA_" + this.caErrorCode;
                }
                else if (this._retCode.ToString().StartsWith("777777"))
                {
                    return "CA_" + this.caErrorCode;
                }
                else
                {
                    if (this.CardSequence != -1)
                    {
                        return string.Concat(new object[] { "TCD_", this._retCode, "_", this.CardSequence });
                    }
                    return "TCD_" + this._retCode + "_" + " ";
                }
            }
        }

        public string TaxCode
        {
            get { return this._taxCode; }
        }

        public int Machine
        {
            get { return this._machine; }
        }

        public string CorpCode
        {
            get
            {
                return this._corpCode;
            }
        }

        public string RegType
        {
            get { return this._regType; }
        }

        public bool EasyLevy
        {
            get { return this.easyLevyFlag; }
        }

        public string CorpAgent
        {
            get { return this.corpAgentName; }
        }

        public TaxRateAuthorize TaxRateAuthorize
        {
            get { return this.primaryRateAuthorize; }
        }

        /// <summary>
        /// The setter only takes effect while the mode is tcmHave. In any other mode the assignment
        /// is dropped silently.
        /// </summary>
        public string Corporation
        {
            get
            {
                return this._corporation;
            }
            set
            {
                if (this._taxMode == CTaxCardMode.tcmHave)
                {
                    this._corporation = value;
                }
            }
        }

        public string BankAccount
        {
            get { return this._bankAccount; }
            set { this._bankAccount = value; }
        }

        public string Address
        {
            get { return this._address; }
            set { this._address = value; }
        }

        public string Telephone
        {
            get { return this._telephone; }
            set { this._telephone = value; }
        }

        public ECardType ECardType
        {
            get { return this._ecardType; }
        }

        public int SysMonth
        {
            get { return this._taxClock.Month; }
        }

        public int SysYear
        {
            get { return this._taxClock.Year; }
        }

        public DateTime TaxClock
        {
            get { return this._taxClock; }
        }

        public bool IsExtendedMode
        {
            get { return this.IsRepairSupported; }
        }

        private int getRetCode()
        {
            return this._retCode;
        }

        /// <summary>
        /// Resets CardSequence to -1 so ErrCode does not show the sequence of an earlier failure
        /// alongside the new code.
        /// </summary>
        private void setRetCode(int retCode)
        {
            this._retCode = retCode;
            this.CardSequence = -1;
        }

        public DateTime RepDate
        {
            get { return this._repDate; }
        }

        public int TaxDay
        {
            get { return this._repDate.Day; }
        }

        /// <summary>
        /// Gives the year that getRepLastMonth's month belongs to. If the report day is 15 or less,
        /// the candidate month is Month - 1; otherwise it is 0. Any candidate below 1 moves to the
        /// year before. For example, 10 March 2024 gives 2024, 10 January 2024 gives 2023, and 20
        /// June 2024 gives 2023.
        /// </summary>
        private int getRepLastYear()
        {
            int result = this._repDate.Year;
            int num2 = 0;
            if (this._repDate.Day <= 15)
            {
                num2 = this._repDate.Month - 1;
            }
            if (num2 < 1)
            {
                result = this._repDate.Year - 1;
            }
            return result;
        }

        /// <summary>
        /// For a report day of 15 or less the result is the month before; otherwise it starts at 0.
        /// Any result below 1 becomes 12. For example, 10 March gives 2, 10 January gives 12, and
        /// 20 June gives 12.
        /// </summary>
        private int getRepLastMonth()
        {
            int result = 0;
            if (this._repDate.Day <= 15)
            {
                result = this._repDate.Month - 1;
            }
            if (result < 1)
            {
                result = 12;
            }
            return result;
        }

        public DateTime LastRepDate
        {
            get { return this._lastRepDate; }
        }

        public int LastRepDateYear
        {
            get { return this._lastRepDate.Year; }
        }

        public int LastRepDateMonth
        {
            get { return this._lastRepDate.Month; }
        }

        public string CipherVersion
        {
            get
            {
                return this._cipherVersion;
            }
        }

        public string SoftVersion
        {
            get { return this._softVersion; }
            set { this._softVersion = value; }
        }

        public string Reserve
        {
            get { return this._reserve; }
            set { this._reserve = value; }
        }

        /// <summary>
        /// Sends command 20 with no parameters into a fresh local buffer and maps return codes 1 to
        /// 5 to drive states. Every other value, device error codes included, reads as dsClose.
        /// </summary>
        private DrvState ReadDriveState()
        {
            byte[] buffer = new byte[0x11800];
            byte[] buf = this.BuildCommandBuffer(20, 0, null);
            switch (this.ReadTaxCardIntoBuffer(buf, buffer))
            {
                case 1:
                    return DrvState.dsFirstPasswd;

                case 2:
                    return DrvState.dsSecondPasswd;

                case 3:
                    return DrvState.dsInvReturn;

                case 4:
                    return DrvState.dsInvAllot;

                case 5:
                    return DrvState.dsOpen;
            }
            return DrvState.dsClose;
        }

        public string FXSJJDC
        {
            get { return this._fxsjjdc; }
        }

        public string FXSJESC
        {
            get { return this._fxsjesc; }
        }

        public string FXSJDZ
        {
            get { return this._fxsjdz; }
        }

        public string FXSJJT
        {
            get { return this._fxsjjt; }
        }
        /// <summary>
        /// Private, so instances are only created from inside the class. Every field gets its
        /// default before the try block, so anything the try block fails to reach keeps that
        /// default.
        /// </summary>
        private TaxCard(CTaxCardType taxCardType)
        {
            this._invSignServer = "CARD";
            this._subSoftVersion = "Single";
            this._dzfpFlag = string.Empty;
            this._certPassWord = string.Empty;
            this.certName = string.Empty;
            this._taxCode = "";
            this._corporation = "";
            this._bankAccount = "";
            this._address = "";
            this._telephone = "";
            this._corpCode = "";
            this._compressCode = string.Empty;
            this._regType = "";
            this.corpAgentName = "";
            this.primaryRateAuthorize = new TaxRateAuthorize();
            this.secondaryRateAuthorize = new TaxRateAuthorize();
            this._stateInfo = new TaxStateInfo();
            this._ecardType = ECardType.ectNewBulky;
            this._cipherVersion = "11";
            this.invoiceVolumeIndex = -1;
            this._lastRepDate = DateTime.Parse("1978-01-01");
            this._repDate = DateTime.Parse("1978-01-01");
            this._lastAllotTime = DateTime.Parse("1900-1-1");
            this._taxNumber = "";
            this.cardType = CTaxCardType.tctSpecial;
            this._taxMode = CTaxCardMode.tcmHave;
            this.IsSpecialTaxpayer = true;
            this.stateBits = new ulong[2];
            this.pendingDeviceState = -1;
            this._retCode = -1;
            this._invVolumeAppList = new List<InvVolumeApp>();
            this._softVersion = "FWKP_V2.0";
            this._reserve = string.Empty;
            this._fxsjjdc = string.Empty;
            this._fxsjesc = string.Empty;
            this._fxsjdz = string.Empty;
            this._fxsjjt = string.Empty;
            this._oldTaxCode = string.Empty;
            this._fixedLimitPrimary = string.Empty;
            this._fixedLimitSecondary = string.Empty;
            this._volticketLimit = string.Empty;
            this._electronicLimit = string.Empty;
            this._transportationLimit = string.Empty;
            this._vehicleSalesLimit = string.Empty;
            this._currentLimitText = string.Empty;
            this.cardSerial = string.Empty;
            this.extraField9 = string.Empty;
            this.deviceHandle = (IntPtr)0;
            try
            {
                this._invSignServer = CommonTool.GetInvSignServer();
                this._taxCode = CommonTool.GetTaxCode();
                // Only 12-character codes starting with "99" or "98" mark the card as loaded.
                // Other codes leave _isLoaded false.
                if (this._taxCode.Length == 12)
                {
                    if (this._taxCode.StartsWith("99") || this._taxCode.StartsWith("98"))
                    {
                        this._isLoaded = true;
                    }
                }
                TaxCodeUtil taxCodeUtil = TaxCodeUtil.CreateInstance();
                string taxOrg = CommonTool.GetOrgCode();
                // With no organisation code configured, the first six characters of the tax code
                // stand in for it. A tax code shorter than six characters throws here, and the
                // catch leaves the remaining fields at their defaults.
                if (string.IsNullOrEmpty(taxOrg))
                {
                    taxOrg = _taxCode.Substring(0, 6);
                }
                string code = taxCodeUtil.CompressTaxCode(this._taxCode.ToUpper(), taxOrg);
                this._corpCode = (this.compressedTaxCode = code);
                TaxCardLogger.Debug("开卡，压缩税号：" + this.compressedTaxCode);
                this.responseBuffer = new byte[0x400000];
                this._sqInfo = new InvSQInfo();
                this._dzfpFlag = CommonTool.GetDzfpFlag();
                this.extandParams = new Dictionary<string, string>();
                // A 15-character code with "DK" at positions 8 and 9 gets the FLBMV flag value;
                // every other code gets FLBM.
                if (TaxCode.Length == 15 && TaxCode.Substring(8, 2) == "DK")
                {
                    this.extandParams.Add("FLBMFlag", "FLBMV");
                }
                else
                {
                    this.extandParams.Add("FLBMFlag", "FLBM");
                }
                this.extandParams.Add("UPLOADTYPE", "CARD");
                if (CommonTool.GetLogCfg() == "WRITELOG")
                {
                    TaxCardLogger.WriteLog = true;
                }
            }
            catch (Exception exception)
            {
                TaxCardLogger.Info(exception.ToString());
            }
        }

        /// <summary>
        /// Calls PrepareDevice, then sends command 0x15 with parameters "c" and "0" into the shared
        /// responseBuffer. Returns true only when the device returns 0; the code is kept in
        /// _retCode either way.
        /// </summary>
        public bool CheckConfirmBSP()
        {
            bool result = false;
            this.PrepareDevice();
            List<string> list = new List<string>();
            list.Clear();
            list.Add("c");
            list.Add("0");
            byte[] buf = this.BuildCommandBuffer(0x15, 0, list);
            this._retCode = ReadTaxCardIntoBuffer(buf, responseBuffer);
            if (this._retCode == 0)
            {
                result = true;
            }
            return result;
        }

        public bool CheckIsOilCode(string CPYFLBM)
        {
            return OilTools.C2FList.ContainsKey(CPYFLBM);
        }

        public List<string> OilCodeList()
        {
            return OilTools.CodeList;
        }

        /// <summary>
        /// Converts a quantity with the per-code factor from OilTools.T2RList, rounding to 5
        /// decimals away from zero. A blank Num or an unknown code returns 0. Otherwise Num must
        /// parse as a decimal: with a factor of 1.5 and Num "2", the result is 3.
        /// </summary>
        public double TonToRise(string CPYFLBM, string Num)
        {
            if (string.IsNullOrWhiteSpace(Num))
            {
                return 0;
            }
            if (!OilTools.T2RList.Keys.Contains(CPYFLBM))
            {
                return 0;
            }
            return (double)Math.Round(decimal.Parse(OilTools.T2RList[CPYFLBM].ToString()) * decimal.Parse(Num), 5, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Checks whether adding Num to the held amount passes CheckStockCount. A code not held is
        /// checked as Num alone, and Num must parse as a decimal. A failed disk read gives false.
        /// </summary>
        public bool CheckStock(string CPYFLBM, string Num)
        {
            // A failed read leaves a non-zero _retCode, and the method returns false before the
            // inventory is used.
            OilInventory oilInventory = SearchOilInventory();
            if (this._retCode != 0) { return false; }
            decimal stockCount = 0;
            // The indexer gives null for a code that has no stock line.
            if (oilInventory[CPYFLBM] == null)
            {
                stockCount = decimal.Parse(Num);
            }
            else
            {
                stockCount = oilInventory[CPYFLBM].Value + decimal.Parse(Num);
            }
            return OilTools.CheckStockCount(stockCount);
        }
        /// <summary>
        /// Step one of a stock download (OPType 0) or return (OPType 1). It validates against the
        /// stored ledger, records SLLSH and OPType as the pending request, and writes the ledger
        /// back with WriteOilStock. A blank SLLSH sets 12002 before the device is read.
        /// </summary>
        public void WriteOilInventory(string SLLSH, int OPType, List<OilInventoryItem> CPYBMSL)
        {
            this._retCode = 0;
            TaxCardLogger.Debug("库存下载或退回第一步开始>>>受理流水号：" + SLLSH + ",类别：" + OPType.ToString());
            if (String.IsNullOrWhiteSpace(SLLSH))
            {
                this._retCode = 12002;
                return;
            }
            OilInventory oilInventory = SearchOilInventory();
            if (this._retCode != 0) { return; }
            TaxCardLogger.Debug("库存下载或退回申请1>>>");
            // Any other request still pending blocks a new one with 12001. Only the all-X marker
            // lets a new request through.
            if (!String.IsNullOrWhiteSpace(oilInventory.SLLSH) && !"XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX".Equals(oilInventory.SLLSH))
            {
                this._retCode = 12001;
                return;
            }
            // While the all-X marker is pending, only a return (OPType 1) may follow; anything
            // else gets 12003.
            if ("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX".Equals(oilInventory.SLLSH) && OPType != 1)
            {
                this._retCode = 12003;
                return;
            }
            TaxCardLogger.Debug("库存下载或退回申请2>>>");

            // A return clears the cached stock line unless the all-X marker is pending. A download
            // with a list only checks that each held-plus-new total passes CheckStockCount and
            // changes no quantities; the first failing item sets 12009.
            if (OPType == 1)
            {
                if (!"XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX".Equals(oilInventory.SLLSH))
                    oilInventory.OilStockCache = null;
            }
            else if (OPType == 0 && CPYBMSL != null)
            {
                for (int i = 0; i < CPYBMSL.Count; i++)
                {
                    OilInventoryItem cpsl = CPYBMSL[i];
                    if (oilInventory[cpsl.GetOilTypeId()] != null)
                    {
                        decimal oldnum = oilInventory[cpsl.GetOilTypeId()].Value;
                        decimal newnum = Math.Abs(cpsl.Value);
                        if (!OilTools.CheckStockCount(oldnum + newnum))
                        {
                            this._retCode = 12009;
                            return;
                        }
                    }
                    else
                    {
                        if (!OilTools.CheckStockCount(Math.Abs(cpsl.Value)))
                        {
                            this._retCode = 12009;
                            return;
                        }
                    }
                }
            }

            // The pending pair is set here, after validation, so any early return above leaves the
            // device ledger unchanged.
            oilInventory.SLLSH = SLLSH;
            oilInventory.OPType = OPType;

            //退回
            if ("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX".Equals(SLLSH) && OPType == 1)
            {
                bool success = false;
                for (int i = 0; i < oilInventory.OilStock.Count; i++)
                {
                    OilInventoryItem cpsl = oilInventory.OilStock[i];
                    if (CPYBMSL[0].GetOilTypeId() == cpsl.GetOilTypeId())
                    {
                        // Returning more than is held sets 12014. Otherwise the amount is deducted
                        // with 5-decimal rounding, and the returned quantity is kept in
                        // OilStockCache. For example, 100 held and 30 returned leaves 70 and a
                        // cache of 30.
                        if (cpsl.Value < CPYBMSL[0].Value)
                        {
                            TaxCardLogger.Debug("库存退回申请失败，库存不足，返回12014>>>");
                            this._retCode = 12014;
                            return;
                        }
                        else
                        {
                            success = true;
                            decimal oldnum = cpsl.Value;
                            decimal retnum = Math.Abs(CPYBMSL[0].Value);
                            cpsl.Value = Math.Round(oldnum - retnum, 5, MidpointRounding.AwayFromZero);
                            TaxCardLogger.Record(string.Format("成品油库存退回：分类编码{0}—原始库存{1},退回库存{2}，最终库存{3}", cpsl.Code, oldnum.ToString(), retnum.ToString(), cpsl.Value.ToString()));
                            oilInventory.OilStockCache = new OilInventoryItem(CPYBMSL[0].GetOilTypeId(), Math.Round(Math.Abs(CPYBMSL[0].Value), 5, MidpointRounding.AwayFromZero).ToString());
                            break;
                        }
                    }
                }
                // No held line with the requested code sets 12002, and nothing is written.
                if (!success)
                {
                    this._retCode = 12002;
                    return;
                }
            }

            TaxCardLogger.Debug("库存下载或退回申请3>>>");
            TaxCardLogger.Debug("库存下载第一步Buf:" + BitConverter.ToString(oilInventory.Serialize(), 0, oilInventory.Serialize().Length));
            // The ledger is serialized again for each use, and the write result replaces _retCode.
            this.WriteOilStock(oilInventory.Serialize(), oilInventory.Serialize().Length);
        }
        /// <summary>
        /// Step two confirms the request left by WriteOilInventory. SLLSH and OPType must equal the
        /// pending pair; otherwise 12003 is set, or 12002 if nothing is pending. The pending fields
        /// are cleared first, and then for a download each quantity is added. A return needs no
        /// change here because step one already deducted it. A failed disk read leaves its code.
        /// </summary>
        public void WriteOilSLLSH(string SLLSH, int OPType, List<OilInventoryItem> CPYBMSL)
        {
            TaxCardLogger.Debug("库存下载或退回第二步开始>>>受理流水号：" + SLLSH + ",类别：" + OPType.ToString());
            this._retCode = 0;
            OilInventory oilInventory = SearchOilInventory();
            if (this._retCode != 0) { return; }
            if (String.IsNullOrWhiteSpace(oilInventory.SLLSH))
            {
                this._retCode = 12002;
                return;
            }
            else if (oilInventory.SLLSH == SLLSH && oilInventory.OPType == OPType)
            {
                // The pending request is cleared in memory before additions. A 12009 return then
                // leaves before WriteOilStock, so the device keeps the pending request and any
                // additions already made in memory are lost.
                oilInventory.SLLSH = string.Empty;
                oilInventory.OPType = -1;
                oilInventory.OilStockCache = null;
                if (OPType == 0)
                {
                    for (int i = 0; i < CPYBMSL.Count; i++)
                    {
                        OilInventoryItem cpsl = CPYBMSL[i];
                        // An existing line gets its held amount plus the absolute new amount. A
                        // code with no line gets a new line holding the absolute amount, rounded
                        // to 5 decimals. For example, 70 held plus 30 downloaded gives 100.
                        if (oilInventory[cpsl.GetOilTypeId()] != null)
                        {
                            decimal oldnum = oilInventory[cpsl.GetOilTypeId()].Value;
                            decimal newnum = Math.Abs(cpsl.Value);
                            if (!OilTools.CheckStockCount(oldnum + newnum))
                            {
                                this._retCode = 12009;
                                return;
                            }
                            else
                            {
                                oilInventory[cpsl.GetOilTypeId()].Value = Math.Round(oldnum + newnum, 5, MidpointRounding.AwayFromZero);
                                TaxCardLogger.Record(String.Format("成品油库存下载：分类编码{0}—原始库存{1},下载库存{2}，最终库存{3}", cpsl.Code, oldnum.ToString(), newnum.ToString(), oilInventory[cpsl.GetOilTypeId()].Value.ToString()));
                            }
                        }
                        else
                        {
                            if (!OilTools.CheckStockCount(Math.Abs(cpsl.Value)))
                            {
                                this._retCode = 12009;
                                return;
                            }
                            else
                            {
                                oilInventory.OilStock.Add(new OilInventoryItem(cpsl.GetOilTypeId(), Math.Round(Math.Abs(cpsl.Value), 5, MidpointRounding.AwayFromZero).ToString()));
                                TaxCardLogger.Record(String.Format("成品油库存下载：分类编码{0}—原始库存{1},下载库存{2}，最终库存{3}", cpsl.Code, 0.ToString(), Math.Round(Math.Abs(cpsl.Value), 5, MidpointRounding.AwayFromZero).ToString(), Math.Round(Math.Abs(cpsl.Value), 5, MidpointRounding.AwayFromZero).ToString()));
                            }
                        }
                    }
                }
                TaxCardLogger.Debug("库存下载第二步Buf:" + BitConverter.ToString(oilInventory.Serialize(), 0, oilInventory.Serialize().Length));
                this.WriteOilStock(oilInventory.Serialize(), oilInventory.Serialize().Length);
            }
            else
            {
                this._retCode = 12003;
            }
        }
        /// <summary>
        /// Resets _retCode and the shared ledger, then reads the device with
        /// ReadOilDataFromTaxDisk. The ledger is built only when the read returns 0; otherwise the
        /// result is null.
        /// </summary>
        public OilInventory SearchOilInventory()
        {
            this._retCode = 0;
            currentOilInventory = null;
            TaxCardLogger.Debug("获取成品油库存列表开始>>>");
            byte[] oilBuf = ReadOilDataFromTaxDisk();
            if (this._retCode == 0)
            {
                currentOilInventory = new OilInventory(oilBuf);
            }
            return currentOilInventory;
        }
        /// <summary>
        /// For code 244 the ledger is read again, and _retCode is then put back to 244 (0xf4) so
        /// the re-read's own code does not replace it. Other codes do nothing.
        /// </summary>
        private void HandleOilStockError(int errorCode)
        {
            if (errorCode == 244)
            {
                this.GetOilInventory();
                this._retCode = 0xf4;
            }
        }
        /// <summary>
        /// Like SearchOilInventory, but the shared ledger is not cleared first, so a failed read
        /// returns whatever was last loaded.
        /// </summary>
        private OilInventory GetOilInventory()
        {
            this._retCode = 0;
            TaxCardLogger.Debug("获取成品油库存列表开始>>>");
            byte[] oilBuf = ReadOilDataFromTaxDisk();
            if (this._retCode == 0)
            {
                currentOilInventory = new OilInventory(oilBuf);
            }
            return currentOilInventory;
        }
        /// <summary>
        /// Each item is "code,quantity,unit". Tons ("吨") are converted with the T2RList factor, and
        /// litres ("升") are taken as they are; any other unit returns 12006 at once. Blank
        /// quantities are skipped, and repeated codes are summed, so "X,1,升" and "X,2,升" become X =
        /// 3. opType 1 and 4 decrease stock, 2 and 3 increase it, and any other value changes
        /// nothing. With checkOnly, no values change and nothing is written.
        /// </summary>
        private int ApplyOilStockChange(int opType, List<string> items, bool checkOnly = false)
        {
            SortedList<string, decimal> sortedList = new SortedList<string, decimal>();
            for (int i = 0; i < items.Count; i++)
            {
                string[] arr = items[i].Split(',');
                string bm = arr[0];
                string sl = arr[1];
                string dw = arr[2];
                if (!String.IsNullOrWhiteSpace(sl))
                {
                    decimal xs;
                    if (dw == "吨")
                    {
                        xs = (decimal)(double)OilTools.T2RList[bm] * decimal.Parse(arr[1]);
                    }
                    else if (dw == "升")
                    {
                        xs = decimal.Parse(arr[1]);
                    }
                    else
                    {
                        return 12006;
                    }
                    if (sortedList.ContainsKey(bm))
                    {
                        xs = xs + sortedList[bm];
                        sortedList.Remove(bm);
                    }
                    sortedList.Add(bm, xs);
                }
            }
            // A non-zero _retCode from before this call aborts here, ahead of the device read.
            if (this._retCode != 0)
            {
                return this._retCode;
            }
            OilInventory oilInventory = this.SearchOilInventory();
            if (this._retCode != 0)
            {
                return this._retCode;
            }
            foreach (KeyValuePair<string, decimal> kv in sortedList)
            {
                // A code with no stock line returns 12007 unless ISCPYBMD is set; with ISCPYBMD
                // set, a zero line is added so the update can proceed.
                if (oilInventory[kv.Key] == null)
                {
                    if (!_sqxxlist.ISCPYBMD)
                        return 12007;
                    else
                        oilInventory.OilStock.Add(new OilInventoryItem(kv.Key, "0"));
                }
                if (opType != 2 && opType != 3)
                {
                    if (opType == 1 || opType == 4)
                    {
                        // Without ISCPYBMD, taking more than is held returns 12004, and a
                        // remaining amount that fails CheckStockCount returns 12012 for opType 1
                        // or 12013 for opType 4. With ISCPYBMD set, both checks are skipped, but a
                        // remaining amount that fails CheckStockCount is left unchanged without an
                        // error.
                        if (!_sqxxlist.ISCPYBMD && oilInventory[kv.Key].Value < Math.Abs(kv.Value))
                        {
                            return 12004;
                        }
                        decimal num2 = oilInventory[kv.Key].Value;
                        num2 -= Math.Abs(kv.Value);
                        if (!OilTools.CheckStockCount(num2) && !_sqxxlist.ISCPYBMD)
                        {
                            if (opType == 1)
                            {
                                this._retCode = 12012;
                            }
                            else if (opType == 4)
                            {
                                this._retCode = 12013;
                            }
                            return this._retCode;
                        }
                        if (!checkOnly && (OilTools.CheckStockCount(num2) || !_sqxxlist.ISCPYBMD))
                        {
                            TaxCardLogger.Record(string.Format("{0}：分类编码{1}—原始库存{2},减少库存{3}，最终库存{4}", (opType == 1) ? "开具蓝票" : "作废红票", oilInventory[kv.Key].Code, oilInventory[kv.Key].Value, oilInventory[kv.Key].Value - Math.Round(num2, 5, MidpointRounding.AwayFromZero), Math.Round(num2, 5, MidpointRounding.AwayFromZero)));
                            TaxCardLogger.Debug("成品油库存减少，初始值：" + oilInventory[kv.Key].Value.ToString() + "，减少值：" + kv.Value.ToString());
                            oilInventory[kv.Key].Value = Math.Round(num2, 5, MidpointRounding.AwayFromZero);
                            TaxCardLogger.Debug("成品油库存减少，减少后：" + oilInventory[kv.Key].Value.ToString());
                        }
                    }
                    continue;
                }
                // Increases follow the same pattern. A total failing CheckStockCount returns 12010
                // for opType 2 or 12011 for opType 3 without ISCPYBMD, and with ISCPYBMD it is
                // silently left unapplied.
                decimal num3 = oilInventory[kv.Key].Value;
                num3 += Math.Abs(kv.Value);
                if (!OilTools.CheckStockCount(num3) && !_sqxxlist.ISCPYBMD)
                {
                    if (opType == 2)
                    {
                        this._retCode = 12010;
                    }
                    else if (opType == 3)
                    {
                        this._retCode = 12011;
                    }
                    return this._retCode;
                }
                if (!checkOnly)
                {
                    if (OilTools.CheckStockCount(num3) || !_sqxxlist.ISCPYBMD)
                    {
                        TaxCardLogger.Record(string.Format("{0}：分类编码{1}—原始库存{2},增加库存{3}，最终库存{4}", (opType == 2) ? "开具红票" : "作废蓝票", oilInventory[kv.Key].Code, oilInventory[kv.Key].Value, Math.Round(num3, 5, MidpointRounding.AwayFromZero) - oilInventory[kv.Key].Value, Math.Round(num3, 5, MidpointRounding.AwayFromZero)));
                        TaxCardLogger.Debug("成品油库存增加，初始值：" + oilInventory[kv.Key].Value.ToString() + "，增加值：" + kv.Value.ToString());
                        oilInventory[kv.Key].Value = Math.Round(num3, 5, MidpointRounding.AwayFromZero);
                        TaxCardLogger.Debug("成品油库存增加，增加后：" + oilInventory[kv.Key].Value.ToString());
                    }
                }
            }
            // Only the full pass writes, through WriteOilInventoryStock. An error return inside
            // the loop leaves the device untouched even if earlier codes were changed in memory.
            if (!checkOnly)
            {
                this.WriteOilInventoryStock(oilInventory.Serialize(), oilInventory.Serialize().Length);
            }
            return this._retCode;
        }

        /// <summary>
        /// Sends command 0x23 with selector "A" and the data length, then copies the serialized
        /// ledger into the request at offset 1000. The reply goes into a local buffer that is
        /// discarded, and only the return code is kept.
        /// </summary>
        private void WriteOilInventoryStock(byte[] data, int length)
        {
            TaxCardLogger.Debug("写成品油库存：WirteInvOilStock");
            List<string> list = new List<string>();
            byte[] buffer = new byte[0x11800];
            list.Add("A");
            list.Add(length.ToString());
            byte[] packrow = this.BuildCommandBuffer(0x23, 0, list);
            data.CopyTo(packrow, 1000);
            TaxCardLogger.Debug("WirteInvOilStock Buf:" + BitConverter.ToString(data, 0, length));
            this._retCode = ReadTaxCardIntoBuffer(packrow, buffer);
        }

        /// <summary>
        /// Same framing as WriteOilInventoryStock but with selector "B". Used by both steps of a
        /// download or return.
        /// </summary>
        private void WriteOilStock(byte[] data, int length)
        {
            TaxCardLogger.Debug("写成品油库存：WirteOilStock");
            List<string> list = new List<string>();
            byte[] buffer = new byte[0x11800];
            list.Add("B");
            list.Add(length.ToString());
            byte[] buf = this.BuildCommandBuffer(0x23, 0, list);
            data.CopyTo(buf, 1000);
            TaxCardLogger.Debug("WirteOilStock Buf:" + BitConverter.ToString(data, 0, length));
            this._retCode = ReadTaxCardIntoBuffer(buf, buffer);
        }
        /// <summary>
        /// Sends command 0x23 with selector "C". On success the payload length is read with
        /// BitConverter.ToUInt16 from the first two bytes, and that many bytes from offset 2 are
        /// copied out. A zero length returns null, and so does any non-zero return code.
        /// </summary>
        private byte[] ReadOilDataFromTaxDisk()
        {
            TaxCardLogger.Debug("从金税盘读取成品油数据开始>>>");
            byte[] bufInfo = null;
            List<string> list = new List<string>();
            byte[] buffer = new byte[0x11800];
            list.Add("C");
            list.Add("0");
            byte[] buf = this.BuildCommandBuffer(0x23, 0, list);
            this._retCode = this.ReadTaxCardIntoBuffer(buf, buffer);
            if (this._retCode == 0)
            {
                // Logs the first 300 bytes of the reply whatever the payload length.
                TaxCardLogger.Debug("成品油数据包Buf:" + BitConverter.ToString(buffer, 0, 300));
                int len = (int)BitConverter.ToUInt16(buffer, 0);
                if (len != 0)
                {
                    bufInfo = new byte[len];
                    Array.Copy(buffer, 2, bufInfo, 0, len);
                }
            }
            else
            {
                TaxCardLogger.Debug("从金税盘读取成品油数据错误，错误码：" + this._retCode.ToString());
            }

            return bufInfo;
        }

        /// <summary>
        /// Same framing as WriteOilStock but with selector "E". Only the return code is kept in
        /// _retCode.
        /// </summary>
        private void WriteOilFromBSP(byte[] data, int length)
        {
            TaxCardLogger.Debug("写成品油库存：WirteOilStock");
            List<string> list = new List<string>();
            byte[] buffer = new byte[0x11800];
            list.Add("E");
            list.Add(length.ToString());
            byte[] buf = this.BuildCommandBuffer(0x23, 0, list);
            data.CopyTo(buf, 1000);
            TaxCardLogger.Debug("WirteOilFromBSP Buf:" + BitConverter.ToString(data, 0, length));
            this._retCode = ReadTaxCardIntoBuffer(buf, buffer);
        }

        /// <summary>
        /// Same as ReadOilDataFromTaxDisk but with selector "F". A zero length or a failed read
        /// returns null, and the code stays in _retCode.
        /// </summary>
        private byte[] ReadOilDataFromReportDisk()
        {
            TaxCardLogger.Debug("从报税盘读取成品油数据开始>>>");
            byte[] bufInfo = null;
            List<string> list = new List<string>();
            byte[] buffer = new byte[0x11800];
            list.Add("F");
            list.Add("0");
            byte[] buf = this.BuildCommandBuffer(0x23, 0, list);
            this._retCode = this.ReadTaxCardIntoBuffer(buf, buffer);
            if (this._retCode == 0)
            {
                TaxCardLogger.Debug("成品油数据包Buf:" + BitConverter.ToString(buffer, 0, 300));
                int len = (int)BitConverter.ToUInt16(buffer, 0);
                if (len != 0)
                {
                    bufInfo = new byte[len];
                    Array.Copy(buffer, 2, bufInfo, 0, len);
                }
            }
            else
            {
                TaxCardLogger.Debug("从报税盘读取成品油数据错误，错误码：" + this._retCode.ToString());
            }

            return bufInfo;
        }


    }
}
