using System.Collections.Generic;
using System.Linq;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// The refined-oil classification codes with the card's type number of each, the litres in a
	/// ton of each, and the range a stock quantity must lie in.
	/// </summary>
	public static class OilTools
	{
		public static readonly Dictionary<string, int> C2FList = new Dictionary<string, int>
		{
			{ "1070101010100000000", 1 },
			{ "1070101010200000000", 2 },
			{ "1070101020100000000", 3 },
			{ "1070101030100000000", 4 },
			{ "1070101040100000000", 5 },
			{ "1070101050100000000", 6 },
			{ "1070101060100000000", 7 }
		};

		public static readonly Dictionary<int, string> F2CList = C2FList.ToDictionary(p => p.Value, p => p.Key);

		public static readonly Dictionary<string, double> T2RList = new Dictionary<string, double>
		{
			{ "1070101010100000000", 1388 },
			{ "1070101010200000000", 1176 },
			{ "1070101020100000000", 1246 },
			{ "1070101030100000000", 1385 },
			{ "1070101040100000000", 1282 },
			{ "1070101050100000000", 1126 },
			{ "1070101060100000000", 1015 }
		};

		public static readonly List<string> CodeList = C2FList.Keys.ToList();

		public static bool CheckStockCount(decimal count)
		{
			return count >= 0m && count <= 9999999999.99999m;
		}
	}
}
