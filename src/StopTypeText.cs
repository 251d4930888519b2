/*
 * One-letter string codes named after the StopType members, held as constants that callers compile
 * in.
 */
namespace CALRIRIX.Business
{
	public static class StopTypeText
{
	public const string None = "";
	public const string NonGuaranteed = "N";
	public const string Guaranteed = "G";
	public const string Trailing = "T";
}
}
