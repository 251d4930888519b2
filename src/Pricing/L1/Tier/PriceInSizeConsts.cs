/*
 * Shared read-only settings for price-in-size handling: a separator, a default currency key, a
 * feature name, warning texts and a column size modifier.
 */
using System;

namespace CALRIRIX.Business.Pricing.L1.Tier
{
	public static class PriceInSizeConsts
	{
		/// <summary>
		/// U+001E, the ASCII record separator control character, which does not appear in ordinary
		/// text.
		/// </summary>
		public static readonly char TIER_SEPARATOR = '\u001e';

		public static readonly string DEFAULT_CURRENCY = "default";
		
		public static readonly string PRICE_IN_SIZE_SITE_FEATURE_NAME = "PiSEnabled";

		public static readonly string PRICE_IN_SIZE_WARNING_DEFAULT =
			$"Order size is greater than available size at quoted price.{Environment.NewLine} Order will be part-filled in max available size.{Environment.NewLine} Use market order or increase limit price to increase probability order is filled in full.";

		/// <summary>
		/// Doubled braces survive interpolation as literal {0}, {1} and {2} placeholders for a
		/// later string.Format; {1} appears twice, so three arguments fill the text.
		/// </summary>
		public static readonly string PRICE_IN_SIZE_WARNING_EXTERNALS =
			$"Order size ({{0}}) is greater than available size ({{1}}) at quoted price for {{2}}.{Environment.NewLine}Order will be part-filled in max available size ({{1}}).{Environment.NewLine}Use market order or increase limit price to increase probability order is filled in full.";
		
		public static readonly string PRICE_IN_SIZE_WARNING_INTERNALS = $"Size above tier 1";

		public static readonly double COLUMN_SIZE_MODIFIER = 0.06;
	}
}
