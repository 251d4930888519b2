using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// Depth parser for quote books (RSP): the SETS record layout without time and sequence
    /// (id, market maker, price, volume), sides in BID_MM / ASK_MM, updates per quote with BIDOFFER
    /// naming the side.
    /// </summary>
    public class RSPDepthParser : IDepthParser
    {
        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            UpdateLevel1Plus(msg, fields);

            string val;
            if (msg.TryGet(FidTags.BID_MM, out val))
                GetDepthSnapshot(val, bids, ref bidVolTotal);
            if (msg.TryGet(FidTags.ASK_MM, out val))
                GetDepthSnapshot(val, asks, ref askVolTotal);
        }

        /// <summary>
        /// Adds the records of one side (id, market maker, price, volume; comma separated).
        /// </summary>
        internal static void GetDepthSnapshot(string data, IDictionary<string, PriceDepthItem> dataset, ref decimal volTotal)
        {
            SETSDepthParser.GetDepthSnapshot(data, dataset, ref volTotal, false);
        }

        /// <summary>
        /// Applies one quote update (same tags as a SETS order update).
        /// </summary>
        internal static IDictionary<string, PriceDepthItemUpdate> UpdateDepth(FidMessage msg, IDictionary<string, PriceDepthItem> depth, ref decimal volTotal)
        {
            return SETSDepthParser.UpdateDepth(msg, depth, ref volTotal);
        }

        /// <summary>
        /// Quote updates carry no level 1 fields; the other messages' fields are copied.
        /// </summary>
        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            var result = false;
            string val;
            if (!msg.TryGet(FidTags.CLIENT_INFO, out val) || string.IsNullOrEmpty(val))
                foreach (KeyValuePair<FidTag, string> field in msg)
                    result |= fields.Update(field.Key, field.Value);
            return result;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg, IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            string bidoffer;
            if (!msg.TryGet(FidTags.BIDOFFER, out bidoffer) || string.IsNullOrEmpty(bidoffer) || bidoffer == "B")
                return null;
            return UpdateDepth(msg, asks, ref askVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg, IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            string bidoffer;
            if (!msg.TryGet(FidTags.BIDOFFER, out bidoffer) || bidoffer != "B")
                return null;
            return UpdateDepth(msg, bids, ref bidVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsksAlt(FidMessage msg, IDictionary<string, PriceDepthItem> asksalt)
        {
            return null;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBidsAlt(FidMessage msg, IDictionary<string, PriceDepthItem> bidsalt)
        {
            return null;
        }
    }
}
