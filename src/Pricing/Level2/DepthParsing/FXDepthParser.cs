/*
 * Applies FX price-level depth messages to the caller's bid and ask dictionaries. Every message
 * field goes to the level-1-plus fields, and each side present in the message is rebuilt from its
 * price,volume list. ReplaceSide compares the new list with the stored levels, keeps the running
 * volume total in step, and returns Create, Update and Delete records per level. It returns null
 * when a side is absent or unchanged; the alternative sides always give null.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// Depth parser for FX price-level books (messages without a market model): each side is sent
    /// whole, LEVEL_B_PRICE for bids and LEVEL_A_PRICE for asks, as comma separated price,volume
    /// pairs, best level first. Levels are keyed by their number ("1" is the best), and an update
    /// of a side is reported as the levels that were created, changed or removed.
    /// </summary>
    public class FXDepthParser : IDepthParser
    {
        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            // A snapshot runs the same steps as an update, so over existing levels it yields only
            // the differences; the change records are discarded here.
            UpdateLevel1Plus(msg, fields);
            UpdateBids(msg, bids, ref bidVolTotal);
            UpdateAsks(msg, asks, ref askVolTotal);
        }

        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            var result = false;
            foreach (KeyValuePair<FidTag, string> field in msg)
                result |= fields.Update(field.Key, field.Value);
            return result;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg, IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            string levels;
            return msg.TryGet(FidTag.LEVEL_A_PRICE, out levels) ? ReplaceSide(levels, asks, ref askVolTotal) : null;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg, IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            string levels;
            return msg.TryGet(FidTag.LEVEL_B_PRICE, out levels) ? ReplaceSide(levels, bids, ref bidVolTotal) : null;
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
        /// Makes the side hold exactly the given levels; null when nothing changed.
        /// </summary>
        private static IDictionary<string, PriceDepthItemUpdate> ReplaceSide(string levels, IDictionary<string, PriceDepthItem> depth, ref decimal volTotal)
        {
            var updates = new Dictionary<string, PriceDepthItemUpdate>();
            var fields = string.IsNullOrEmpty(levels) ? new string[0] : levels.Split(',');
            var seen = new HashSet<string>();

            // Fields are read in pairs, and a trailing price with no volume is ignored. Level
            // numbers follow position in the list, so "1.1,5,1.2,0,1.3,7" gives levels 1 and 3,
            // and any stored level 2 is removed as unseen.
            for (int i = 0, level = 1; i + 1 < fields.Length; i += 2, level++)
            {
                var key = level.ToString();
                var price = Utils.GetDouble(fields[i]);
                var volume = Utils.GetLong(fields[i + 1]);
                // Zero volume, including unreadable text, means the level is absent; it is not
                // added to seen, so an existing level with that key is deleted below.
                if (volume == 0)
                    continue;

                seen.Add(key);
                if (depth.TryGetValue(key, out var item))
                {
                    if (item.Price == price && item.Volume == volume)
                        continue;

                    // The total moves by the difference; e.g. volume 5 becoming 8 adds 3.
                    volTotal += volume - item.Volume;
                    item.Price = price;
                    item.Volume = volume;
                    // Updates and creates report item.Clone(), while deletes report the removed
                    // item itself.
                    updates[key] = new PriceDepthItemUpdate(item.Clone() as PriceDepthItem, PriceDepthItemUpdateAction.Update);
                }
                else
                {
                    item = new PriceDepthItem(key) { Price = price, Volume = volume };
                    depth.Add(key, item);
                    volTotal += volume;
                    updates[key] = new PriceDepthItemUpdate(item.Clone() as PriceDepthItem, PriceDepthItemUpdateAction.Create);
                }
            }

            // The keys are copied to a list first because entries are removed during the loop.
            foreach (var key in new List<string>(depth.Keys))
            {
                if (seen.Contains(key))
                    continue;

                var item = depth[key];
                depth.Remove(key);
                volTotal -= item.Volume;
                updates[key] = new PriceDepthItemUpdate(item, PriceDepthItemUpdateAction.Delete);
            }

            // Returning null rather than an empty dictionary tells the caller nothing changed.
            return updates.Count > 0 ? updates : null;
        }
    }
}
