namespace Alritec.FTaxBase
{
	/// <summary>
	/// The corporation-agent prefixes (first 10 characters of the card's agent field) of the special
	/// enterprise kinds: SNYQY marks the naphtha and fuel oil enterprises (ISSNY), the XTQY codes the
	/// enterprises of ISXT.
	/// </summary>
	public static class SpecialTaxCodes
	{
		public static readonly string SNYQY = "SNYQY00001";
		public static readonly string XTQY1 = "XTQY000001";
		public static readonly string XTQY2 = "XTQY000002";
		public static readonly string XTQY3 = "XTQY000003";
	}
}
