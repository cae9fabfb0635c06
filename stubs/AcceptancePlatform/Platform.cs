// Stand-in for the tax bureau's acceptance platform, which these machines can't reach. It listens
// on 127.0.0.1 at the port it is given, keeps the invoices uploaded to it and answers the messages
// of part 001 from them: 0001 company data, 0003/0031 invoice upload (a serial per batch), 0004
// result of a batch, 0007 amount of an original invoice still open to red invoices.
// Start: AcceptancePlatform.exe <port> [seconds a batch stays pending] [taxpayer file]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AcceptancePlatform
{
	public class Platform
	{
		private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

		private readonly HttpListener listener = new HttpListener();

		private readonly TimeSpan pending;

		private readonly XElement taxpayers;

		private readonly Dictionary<string, XElement> invoices = new Dictionary<string, XElement>();

		private readonly Dictionary<int, Batch> batches = new Dictionary<int, Batch>();

		private readonly Dictionary<string, string> companyData = new Dictionary<string, string>();

		private class Batch
		{
			public DateTime Received;
			public List<XElement> Results = new List<XElement>();
		}

		public Platform(int port, TimeSpan pending, string taxpayerFile)
		{
			this.pending = pending;
			taxpayers = XElement.Load(taxpayerFile);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public static void Main(string[] args)
		{
			string file = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.xml");
			Platform platform = new Platform(int.Parse(args[0]), TimeSpan.FromSeconds(args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 0), file);
			platform.Start();
			Console.WriteLine("acceptance platform listening on 127.0.0.1:" + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string reply;
				try
				{
					string request = new StreamReader(context.Request.InputStream, Gbk).ReadToEnd();
					XElement input = XElement.Parse(request).Element("INPUT");
					lock (invoices)
					{
						reply = Answer(context.Request.Url.AbsolutePath.Trim('/'), input);
					}
				}
				catch (Exception e)
				{
					reply = Output("9999", "报文错误：" + e.Message).ToString();
				}
				byte[] body = Gbk.GetBytes("<?xml version=\"1.0\" encoding=\"GBK\"?>" + reply);
				context.Response.ContentType = "text/xml; charset=GBK";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private static XElement Output(string code, string message, params object[] content)
		{
			return new XElement("FPXT", new XElement("OUTPUT", new XElement("CODE", code), new XElement("MESS", message), content));
		}

		private static string Key(string code, string number)
		{
			return code + "/" + (number ?? "").TrimStart('0');
		}

		private XElement Taxpayer(string taxCode)
		{
			return taxpayers.Elements("taxpayer").FirstOrDefault(t => (string)t.Attribute("taxCode") == taxCode);
		}

		private string Answer(string message, XElement input)
		{
			string taxCode = (string)input.Element("NSRSBH");
			switch (message)
			{
				case "0001":
					return CompanyData(taxCode, (string)input.Element("SQXX"));
				case "0003":
				case "0031":
					return Upload(taxCode, input);
				case "0004":
					return Result((string)input.Element("SLXLH"));
				case "0007":
					return OpenToRed((string)input.Element("LZFPDM"), (string)input.Element("LZFPHM"));
			}
			return Output("9998", "未知的报文类型" + message).ToString();
		}

		/// <summary>0001: keeps the card's company data and answers the data held for the taxpayer.</summary>
		private string CompanyData(string taxCode, string uploaded)
		{
			XElement taxpayer = Taxpayer(taxCode);
			if (taxpayer == null)
			{
				return Output("0101", "纳税人" + taxCode + "未在受理平台登记").ToString();
			}
			companyData[taxCode] = uploaded;
			string held = Convert.ToBase64String(Gbk.GetBytes((string)taxpayer.Attribute("companyData")));
			return Output("0000", "成功", new XElement("DATA", new XElement("SQXX", held), new XElement("SCCS", "1"), new XElement("SPBMXX", ""))).ToString();
		}

		private static decimal Number(XElement element, string name)
		{
			decimal value;
			return decimal.TryParse((string)element.Element(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0m;
		}

		/// <summary>The amount of an original invoice not yet reversed by red invoices (negative).</summary>
		private decimal Open(XElement blue)
		{
			string code = (string)blue.Element("FPDM"), number = (string)blue.Element("FPHM");
			decimal reversed = invoices.Values.Where(i => Key((string)i.Element("YFPDM"), (string)i.Element("YFPHM")) == Key(code, number) && (string)i.Element("ZFBZ") != "1").Sum(i => Number(i, "JE"));
			return -(Number(blue, "JE") + reversed);
		}

		/// <summary>Why the platform refuses an invoice, or null when it accepts it.</summary>
		private string Refusal(string taxCode, XElement fp)
		{
			if (Taxpayer(taxCode) == null || (string)fp.Element("XFSH") != taxCode)
			{
				return "销方纳税人" + (string)fp.Element("XFSH") + "未在受理平台登记";
			}
			if (string.IsNullOrEmpty((string)fp.Element("MW")) || string.IsNullOrEmpty((string)fp.Element("JYM")))
			{
				return "发票密文或校验码为空";
			}
			decimal lines = fp.Element("MXXX").Elements("MX").Sum(mx => Number(mx, "Amount"));
			if (fp.Element("MXXX").Elements("MX").Any() && lines != Number(fp, "JE"))
			{
				return "发票明细金额合计与发票金额不符";
			}
			if ((string)fp.Element("HZBZ") == "1" && (string)fp.Element("ZFBZ") != "1")
			{
				XElement blue;
				invoices.TryGetValue(Key((string)fp.Element("YFPDM"), (string)fp.Element("YFPHM")), out blue);
				if (blue == null)
				{
					return "红字发票对应的原发票不存在";
				}
				if (-Number(fp, "JE") > -Open(blue))
				{
					return "红字发票金额超过原发票可冲红金额";
				}
			}
			return null;
		}

		/// <summary>0003/0031: keeps the batch's invoices and answers its serial number.</summary>
		private string Upload(string taxCode, XElement input)
		{
			Batch batch = new Batch { Received = DateTime.Now };
			foreach (XElement fp in input.Element("FPXX").Elements("FP"))
			{
				string refusal = Refusal(taxCode, fp);
				if (refusal == null)
				{
					invoices[Key((string)fp.Element("FPDM"), (string)fp.Element("FPHM"))] = fp;
				}
				batch.Results.Add(new XElement("FP", fp.Element("FPDM"), fp.Element("FPHM"), new XElement("JG", refusal == null ? "0" : "1"), new XElement("MS", refusal ?? "成功")));
			}
			int serial = batches.Count + 1;
			batches[serial] = batch;
			XElement inner = Output("0000", "成功", new XElement("BODY", new XElement("SLXLH", serial)));
			XElement reply = new XElement("ZZSFPXT", new XElement("OUTPUT", new XElement("CODE", "0000"), new XElement("MESS", "受理成功"), new XElement("DATA", Convert.ToBase64String(Gbk.GetBytes(inner.ToString())))));
			return reply.ToString();
		}

		/// <summary>0004: the result of each invoice of a batch, once the batch is no longer pending.</summary>
		private string Result(string serial)
		{
			Batch batch;
			int number;
			if (!int.TryParse(serial, out number) || !batches.TryGetValue(number, out batch))
			{
				return Output("0201", "受理序列号" + serial + "不存在").ToString();
			}
			if (DateTime.Now - batch.Received < pending)
			{
				return Output("0202", "局端未处理完成").ToString();
			}
			return Output("0000", "处理完成", new XElement("DATA", batch.Results)).ToString();
		}

		/// <summary>0007: how much of an uploaded original invoice red invoices may still reverse.</summary>
		private string OpenToRed(string code, string number)
		{
			XElement blue;
			if (!invoices.TryGetValue(Key(code, number), out blue) || (string)blue.Element("ZFBZ") == "1")
			{
				return Output("0301", "原发票" + code + "/" + number + "不存在或已作废", new XElement("HZJE", "0")).ToString();
			}
			return Output("0000", "成功", new XElement("HZJE", Open(blue).ToString("0.00", CultureInfo.InvariantCulture))).ToString();
		}
	}
}
