/*
 * Represents one oil stock entry as a type id, its matching code and a decimal value. Each
 * constructor looks up the other key in the OilTools tables and throws for keys missing from them.
 */
using System;
using System.Linq;

namespace Alritec.FTaxBase
{
	public class OilInventoryItem
	{
		private int typeId;

		private string code;

		private decimal value;

		public string Code
		{
			get
			{
				return this.code;
			}
		}

		public decimal Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public string ValueString
		{
			get
			{
				return this.value.ToString();
			}
		}

		internal OilInventoryItem(int typeId, string valueText)
		{
			if (!OilTools.F2CList.Keys.Contains(typeId))
			{
				throw new Exception("数据异常：有不属于成品油的数据，请核实后再重新操作。");
			}
			this.typeId = typeId;
			this.code = OilTools.F2CList[typeId];
			// decimal.Parse uses the current culture and throws on text it cannot read.
			this.value = decimal.Parse(valueText);
		}

		public OilInventoryItem(string code, string valueText)
		{
			if (!OilTools.C2FList.Keys.Contains(code))
			{
				throw new Exception("数据异常：有不属于成品油的数据，请核实后再重新操作。");
			}
			this.code = code;
			this.typeId = OilTools.C2FList[code];
			this.value = decimal.Parse(valueText);
		}

		internal int GetOilTypeId()
		{
			return this.typeId;
		}
	}
}
