/*
 * Fills and updates four price books for one feed: the main asks and bids and the alternate asks
 * and bids. A snapshot first copies level-one-plus fields, then rebuilds the main books through
 * SETSDepthParser and the alternate books through RSPDepthParser. Incremental updates are routed
 * by DEPTH_SIDE: "B" goes to the bid side and any other non-empty value goes to the ask side.
 * Alternate-book updates are skipped whenever IRI_PRICING_ETF holds a value. Only the main books
 * feed the caller's volume totals, which are passed by ref.
 */
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    internal class SETSQXDepthParser : IDepthParser
    {
        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields,
            IDictionary<string, PriceDepthItem> asks,
            IDictionary<string, PriceDepthItem> bids,
            IDictionary<string, PriceDepthItem> asksalt,
            IDictionary<string, PriceDepthItem> bidsalt,
            ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            UpdateLevel1Plus(msg, fields);

            //Handle MBL/MBP in ETFs.
            string str;
            decimal decimalVal;

            // True only when L2_ASK_1_VOLUME is present, parses as a decimal and exceeds 1. For
            // example "5" gives true, while "1" or "abc" gives false. The same flag is used for
            // both main-side snapshot calls.
            bool useNormalTimestampForDepthParse =
                msg.TryGet(FidTag.L2_ASK_1_VOLUME, out str)
                && decimal.TryParse(str, out decimalVal)
                && decimalVal > 1;

            if (msg.TryGet(FidTag.LEVEL_B_PRICE, out str))
                SETSDepthParser.GetDepthSnapshot(str, bids, ref bidVolTotal, useNormalTimestampForDepthParse);
            if (msg.TryGet(FidTag.LEVEL_A_PRICE, out str))
                SETSDepthParser.GetDepthSnapshot(str, asks, ref askVolTotal, useNormalTimestampForDepthParse);

            // Both alternate snapshots add into this one local, which is then dropped, so
            // askVolTotal and bidVolTotal count only the main books.
            decimal altPriceTotals = 0m;
            if (msg.TryGet(FidTag.LEVEL_B_PRICE_ALT, out str))
                RSPDepthParser.GetDepthSnapshot(str, bidsalt, ref altPriceTotals);
            if (msg.TryGet(FidTag.LEVEL_A_PRICE_ALT, out str))
                RSPDepthParser.GetDepthSnapshot(str, asksalt, ref altPriceTotals);
        }

        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            var anyUpdated = false;

            //Extra caution - there were no good Level+ levels. Don't even bother adding them because code paths get weird.
            string tmp1;
            string tmp2;

            // Fields are copied only when both IRI_PRICING_ETF and PhysicalLevelSellingPricesAlt
            // are missing or empty. If either holds a value, nothing is updated and false is
            // returned.
            if ((!msg.TryGet(FidTag.IRI_PRICING_ETF, out tmp1) || string.IsNullOrEmpty(tmp1))
                && (!msg.TryGet(FidTag.PhysicalLevelSellingPricesAlt, out tmp2) || string.IsNullOrEmpty(tmp2)))
            {
                foreach (var field in msg)
                    anyUpdated |= fields.Update(field.Key, field.Value);
            }

            return anyUpdated;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg,
            IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            string str = null;
            if (!msg.TryGet(FidTag.DEPTH_SIDE, out str) || string.IsNullOrEmpty(str))
                return null; // invalid message
            // A side of "A", or any other non-empty value that is not "B", is treated as ask.
            if (str == "B")
                return null; //not for asks
            return SETSDepthParser.UpdateDepth(msg, asks, ref askVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg,
            IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            string str = null;
            if (!msg.TryGet(FidTag.DEPTH_SIDE, out str) || string.IsNullOrEmpty(str))
                return null;
            // Mirrors UpdateAsks: only an exact "B" reaches the bid book.
            if (str != "B")
                return null;
            return SETSDepthParser.UpdateDepth(msg, bids, ref bidVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsksAlt(FidMessage msg,
            IDictionary<string, PriceDepthItem> asksalt)
        {
            string str = null;
            if (!msg.TryGet(FidTag.DEPTH_SIDE, out str) || string.IsNullOrEmpty(str))
                return null; // invalid message
            if (str == "B")
                return null; //not for asks

            // Verify we are not an ETF. Do not build MBL and MBP books for ETFs
            string tmp1;
            // Proceeds when the ETF tag is absent or empty; a non-empty value falls through to
            // return null.
            if (!(msg.TryGet(FidTag.IRI_PRICING_ETF, out tmp1) && !string.IsNullOrEmpty(tmp1)))
            {
                // Needed only to satisfy the ref parameter; the total it collects is discarded.
                decimal dummy = 0m;
                return RSPDepthParser.UpdateDepth(msg, asksalt, ref dummy);
            }
            return null;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBidsAlt(FidMessage msg,
            IDictionary<string, PriceDepthItem> bidsalt)
        {
            string str = null;
            if (!msg.TryGet(FidTag.DEPTH_SIDE, out str) || string.IsNullOrEmpty(str))
                return null; // invalid message
            if (str != "B")
                return null; //not for bids

            // Verify we are not an ETF. Do not build MBL and MBP books for ETFs
            string tmp1;
            // Same ETF check as UpdateAsksAlt, so alternate bid updates are skipped whenever that
            // tag holds a value.
            if (!(msg.TryGet(FidTag.IRI_PRICING_ETF, out tmp1) && !string.IsNullOrEmpty(tmp1)))
            {
                decimal dummy = 0m;
                return RSPDepthParser.UpdateDepth(msg, bidsalt, ref dummy);
            }
            return null;
        }
    }
}
