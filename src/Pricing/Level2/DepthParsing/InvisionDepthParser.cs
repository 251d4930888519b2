/*
 * ProcessSnapshot copies the message's fields into the level 1 store, then runs the same per-side
 * Apply that UpdateBids and UpdateAsks use. A snapshot therefore merges into whatever the
 * dictionaries already hold rather than replacing them. Apply walks the three lists in step and
 * keeps only the entries of its side. It moves the caller's running volume total by each change it
 * makes. The alternative books are never touched: their update methods return null and the
 * snapshot ignores them.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// Depth parser for price-level books in FIX market data form (INV): parallel comma separated
    /// lists ENTRY_TYPE ("0" bid, "1" offer), PRICE and SIZE, one entry per level, keyed by the
    /// price text. A size of 0 removes the level. Snapshots and updates have the same form.
    /// </summary>
    public class InvisionDepthParser : IDepthParser
    {
        /// <summary>
        /// Marks a bid; any other type text, an empty one included, counts as an offer in Apply.
        /// </summary>
        private const string Bid = "0";

        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            UpdateLevel1Plus(msg, fields);
            // Bids are applied before asks, and the change sets Apply returns are dropped here, so
            // a snapshot reports no per-level changes to the caller.
            CheckVersionAndGetDepthSnapshot(msg, asks, bids, asksalt, bidsalt, ref askVolTotal, ref bidVolTotal);
        }

        /// <summary>
        /// Loads both sides of a snapshot.
        /// </summary>
        internal static void CheckVersionAndGetDepthSnapshot(FidMessage msg, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            Apply(msg, true, bids, ref bidVolTotal);
            Apply(msg, false, asks, ref askVolTotal);
        }

        /// <summary>
        /// Nothing is applied when the message carries a non-empty UNUSED_MESSAGE tag.
        /// </summary>
        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            var result = false;
            string unused;
            // A missing tag and an empty value both let the fields through; only a non-empty value
            // stops the copy. Each Update's answer is ORed in, so the result is true if any field
            // changed.
            if (!msg.TryGet(InvisionMessageTag.UNUSED_MESSAGE, out unused) || string.IsNullOrEmpty(unused))
                foreach (KeyValuePair<FidTag, string> field in msg)
                    result |= fields.Update(field.Key, field.Value);
            return result;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg, IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            return Apply(msg, false, asks, ref askVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg, IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            return Apply(msg, true, bids, ref bidVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsksAlt(FidMessage msg, IDictionary<string, PriceDepthItem> asksalt)
        {
            return null;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBidsAlt(FidMessage msg, IDictionary<string, PriceDepthItem> bidsalt)
        {
            return null;
        }

        /// <summary>
        /// Applies the entries of one side; null when the message has none or nothing changed.
        /// </summary>
        private static IDictionary<string, PriceDepthItemUpdate> Apply(FidMessage msg, bool bids, IDictionary<string, PriceDepthItem> depth, ref decimal volTotal)
        {
            string types, prices, sizes;
            // All three lists are needed; if any one is missing, nothing changes on this side and
            // null is returned.
            if (!msg.TryGet(InvisionMessageTag.ENTRY_TYPE, out types) || !msg.TryGet(InvisionMessageTag.PRICE, out prices) || !msg.TryGet(InvisionMessageTag.SIZE, out sizes))
                return null;

            var entryTypes = types.Split(',');
            var entryPrices = prices.Split(',');
            var entrySizes = sizes.Split(',');
            var updates = new Dictionary<string, PriceDepthItemUpdate>();

            // Lists of unequal length are cut to the shortest: with types "0,1,0" and prices
            // "10,11", only two entries are read.
            for (var i = 0; i < entryTypes.Length && i < entryPrices.Length && i < entrySizes.Length; i++)
            {
                // Entries of the other side, and entries with an empty price, are skipped. The
                // price text itself is the key, so "10.0" and "10" are separate levels.
                if ((entryTypes[i] == Bid) != bids || string.IsNullOrEmpty(entryPrices[i]))
                    continue;

                var key = entryPrices[i];
                var volume = Utils.GetLong(entrySizes[i]);

                if (depth.TryGetValue(key, out var item))
                {
                    // A zero size on a known level removes it and takes its whole volume out of
                    // the total. The Delete update carries the removed item itself.
                    if (volume == 0)
                    {
                        depth.Remove(key);
                        volTotal -= item.Volume;
                        updates[key] = new PriceDepthItemUpdate(item, PriceDepthItemUpdateAction.Delete);
                    }
                    else if (item.Volume != volume)
                    {
                        // Only a changed size is reported, and the total moves by the difference:
                        // a level going from 500 to 300 lowers it by 200. The stored item is
                        // changed in place, and the update holds a clone of it.
                        volTotal += volume - item.Volume;
                        item.Volume = volume;
                        updates[key] = new PriceDepthItemUpdate(item.Clone() as PriceDepthItem, PriceDepthItemUpdateAction.Update);
                    }
                }
                else if (volume != 0)
                {
                    // A zero size for an unknown level is ignored. A new level gets its numeric
                    // Price parsed from the key text.
                    item = new PriceDepthItem(key) { Price = Utils.GetDouble(key), Volume = volume };
                    depth.Add(key, item);
                    volTotal += volume;
                    updates[key] = new PriceDepthItemUpdate(item.Clone() as PriceDepthItem, PriceDepthItemUpdateAction.Create);
                }
            }

            // Updates are keyed by price, so a price listed twice in one message leaves one entry
            // holding the later change.
            return updates.Count > 0 ? updates : null;
        }
    }
}
