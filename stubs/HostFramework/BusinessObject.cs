// Stand-in for the host's business objects (Alritec.Fwkp.BusinessObject) and its common library
// (Alritec.Fwkp.CommonLibrary): the invoice record, its kinds and line keys, and the host's
// issuing and voiding objects, which work through the tax card driver of part 002.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.BusinessObject
{
	/// <summary>Invoice kinds; each value is the card code of the kind.</summary>
	public enum FPLX
	{
		ZYFP = 0,
		PTFP = 2,
		FPLX_PTFP = 11,
		FPLX_ZYFPDZSDP = 12,
		FPLX_DZSFP = 41,
		FPLX_JSFP = 42,
		DZFP = 51,
		FPLX_CZSSPFP = ZYFP,
		FPLX_ZYFP = PTFP,
		FPLX_QDHZFP = DZFP,
		ELE_PTFP = DZFP
	}

	/// <summary>The keys of an invoice line.</summary>
	public enum SPXX
	{
		ProName,
		ProModel,
		ProArea,
		DW,
		Num,
		Price,
		Quantity,
		Amount,
		TaxRate,
		Tax,
		PerferentialAct,
		AmountWithTax,
		TaxRelief,
		TaxSort,
		ManageSpecialFlag,
		SpecificMan,
		ZeroTaxRateFlag,
		TrainFlight,
		CoachConductor
	}

	/// <summary>An invoice as the host keeps it.</summary>
	public class Fpxx
	{
		public string fpdm;
		public string fphm;
		public FPLX fplx;
		public string kprq;
		public int kpjh;
		public string kpr;
		public string skr;
		public string fhr;
		public string gfmc;
		public string gfsh;
		public string gfdzdh;
		public string gfyhzh;
		public string xfmc;
		public string xfsh;
		public string xfdzdh;
		public string xfyhzh;
		public string je;
		public string se;
		public string sLv;
		public string bz;
		public string mw;
		public string jym;
		public string sign;
		public bool zfbz;
		public string zfsj;
		public bool isRed;
		public string blueFpdm;
		public string blueFphm;
		public List<Dictionary<SPXX, string>> Mxxx;
		public List<Dictionary<SPXX, string>> Qdxx;
		public string bmbbbh;
		public bool bsbz;
		public int bsq;
		public int bszt;
		public bool dybz;
		public bool hzfw;
		public bool isBlankWaste;
		public bool isNewJdcfp;
		public int keyFlagNo;
		public int ssyf;
		public bool xfbz;
		public string yshwxx;
		public int zyfpLx;
		public string zyspmc;
		public string yddk;
		public string dkbdbs;
		public string jqbh;
		public string jmbbh;

		/// <summary>
		/// The detail text the card keeps: buyer name, buyer tax code, then the rates line
		/// ("V" then rate,amount,tax; for each rate) and one line per invoice line.
		/// </summary>
		internal string CardDetail()
		{
			StringBuilder detail = new StringBuilder();
			detail.Append(gfsh).Append('\n').Append(fpdm).Append(',').Append(fphm).Append("\nV");
			foreach (var rate in (Mxxx ?? new List<Dictionary<SPXX, string>>()).GroupBy(l => Value(l, SPXX.TaxRate)))
			{
				detail.AppendFormat(CultureInfo.InvariantCulture, "{0},{1:0.00},{2:0.00};", rate.Key, rate.Sum(l => Number(l, SPXX.Amount)), rate.Sum(l => Number(l, SPXX.Tax)));
			}
			detail.Append('\n');
			foreach (Dictionary<SPXX, string> line in Mxxx ?? new List<Dictionary<SPXX, string>>())
			{
				detail.Append(string.Join(",", new[] { SPXX.ProName, SPXX.ProModel, SPXX.DW, SPXX.Quantity, SPXX.Price, SPXX.Amount, SPXX.TaxRate, SPXX.Tax }.Select(k => Value(line, k)))).Append('\n');
			}
			return detail.ToString();
		}

		private static string Value(Dictionary<SPXX, string> line, SPXX key)
		{
			string value;
			return line.TryGetValue(key, out value) ? value : "";
		}

		private static double Number(Dictionary<SPXX, string> line, SPXX key)
		{
			double value;
			return double.TryParse(Value(line, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
		}

		internal double Rate
		{
			get
			{
				double rate;
				return double.TryParse(sLv, NumberStyles.Float, CultureInfo.InvariantCulture, out rate) ? rate : 0.0;
			}
		}
	}

	/// <summary>The host's issuing object: it writes an invoice to the card.</summary>
	public class Invoice
	{
		/// <summary>Key (32 bytes) and IV (16 bytes) of the host's issuing tag.</summary>
		public static byte[] TypeByte = Encoding.ASCII.GetBytes("Alritec.Fwkp.Invoice.TypeByte.Key+IV.0123456789ab");

		public static bool IsGfSqdFp_Static;

		private readonly bool isRed;

		private readonly InvoiceType invoiceType;

		private string code = "";

		public string Fpdm, Fphm, Kpr, Bmbbbh, Xfsh, Xfmc, Skr, Fhr, Xfdzdh, Xfyhzh, Gfsh, Gfmc, Gfdzdh, Gfyhzh;

		public string errormsg = "";

		public string errorcode = "";

		private int zyfpLx;

		private bool qdbz;

		public Invoice(bool isRed, bool isBlankWaste, bool taxIncluded, InvoiceType invoiceType, byte[] tag, string printTemplate)
		{
			this.isRed = isRed;
			this.invoiceType = invoiceType;
		}

		public void SetZyfpLx(int value)
		{
			zyfpLx = value;
		}

		public void SetQdbz(bool value)
		{
			qdbz = value;
		}

		public string GetCode()
		{
			return code;
		}

		/// <summary>
		/// Issues the invoice on the card: its cipher, the signature of its data and a check code,
		/// then writes the card's code, number, date, cipher, check code and signature into fpxx.
		/// </summary>
		public bool MakeCardInvoice(Fpxx fpxx, bool reserved)
		{
			TaxCard card = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
			InvCodeNum current = card.GetCurrentInvCode(invoiceType);
			if (current.InvNum == null || current.InvNum == "00000000")
			{
				return Fail(card.RetCode, "发票库存不足");
			}
			double amount = double.Parse(fpxx.je, CultureInfo.InvariantCulture);
			double tax = double.Parse(fpxx.se, CultureInfo.InvariantCulture);
			string notice = isRed ? fpxx.blueFpdm + fpxx.blueFphm : "";
			string detail = fpxx.CardDetail();
			string mw = card.CreateInvCipher(fpxx.gfsh, amount, fpxx.Rate, tax, detail, notice, null, invoiceType, null, null);
			if (card.RetCode != 0)
			{
				return Fail(card.RetCode, "生成发票密文失败");
			}
			string signature;
			card.SignData(current.InvTypeCode + current.InvNum + mw, out signature);
			if (card.RetCode != 0)
			{
				return Fail(card.RetCode, "发票签名失败");
			}
			string jym = CheckCode(mw, current);
			InvoiceResult result = card.Invoice(fpxx.gfsh, amount, fpxx.Rate, tax, detail, notice, null, invoiceType, Encoding.GetEncoding("GBK").GetBytes(signature), mw, jym, null, null);
			if (result.InvResultEnum != InvResult.irSuccess)
			{
				return Fail(card.RetCode, "金税设备开票失败");
			}
			fpxx.fpdm = current.InvTypeCode;
			fpxx.fphm = current.InvNum;
			fpxx.kprq = result.InvDate.ToString("yyyy-MM-dd HH:mm:ss");
			fpxx.mw = result.InvCipher;
			fpxx.jym = result.InvVerify;
			fpxx.sign = signature;
			code = "0000";
			return true;
		}

		/// <summary>The 20-digit check code of an invoice, from the hash of its cipher and number.</summary>
		private static string CheckCode(string mw, InvCodeNum current)
		{
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.ASCII.GetBytes(current.InvTypeCode + current.InvNum + mw));
				return string.Concat(hash.Take(20).Select(b => (b % 10).ToString()));
			}
		}

		private bool Fail(int retCode, string message)
		{
			errorcode = retCode.ToString();
			errormsg = message + "(" + retCode + ")";
			code = errorcode;
			return false;
		}
	}
}

namespace Alritec.Fwkp.CommonLibrary
{
	using Alritec.Fwkp.BusinessObject;

	public static class NotesUtil
	{
		/// <summary>The remark a red invoice opens with: the code and number of its original.</summary>
		public static string GetRedInvNotes(string code, string number)
		{
			return "对应正数发票代码:" + code + "号码:" + number;
		}
	}

	/// <summary>The host's voiding object.</summary>
	public class InvoiceHandler
	{
		/// <summary>
		/// Voids the invoice on the card with a signature of its data; writes the void time and
		/// the signature into fp. "0000" on success, else the card's status text.
		/// </summary>
		public string WasteInvoicePrivate(Fpxx fp, bool reserved)
		{
			TaxCard card = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
			string signature;
			card.SignData(fp.fpdm + fp.fphm + "作废", out signature);
			if (card.RetCode != 0)
			{
				return "CA_" + card.RetCode;
			}
			InvWasteResult result;
			double amount = double.Parse(fp.je, CultureInfo.InvariantCulture);
			double tax = double.Parse(fp.se, CultureInfo.InvariantCulture);
			string status = card.InvWaste(fp.fpdm, fp.fphm, (InvoiceType)(int)fp.fplx, DateTime.Parse(fp.kprq), fp.gfsh, amount, fp.Rate, tax, Encoding.GetEncoding("GBK").GetBytes(signature), null, null, 0, out result);
			if (card.RetCode != 0)
			{
				return status;
			}
			fp.zfsj = result.WasteTime.ToString("yyyy-MM-dd HH:mm:ss");
			fp.sign = signature;
			return "0000";
		}
	}
}
