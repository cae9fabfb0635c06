namespace Alritec.FTaxBase
{
	/// <summary>
	/// The corporation-agent prefixes (first 10 characters of the card's agent field) of the special
	/// enterprise kinds: string_0 marks the agricultural producers (ISSNY), the others the enterprises
	/// of ISXT.
	/// </summary>
	public static class SpecialTaxCodes
	{
		public static readonly string string_0 = "SNYQY00001";
		public static readonly string string_1 = "XTQY000001";
		public static readonly string string_2 = "XTQY000002";
		public static readonly string string_3 = "XTQY000003";
	}
}
