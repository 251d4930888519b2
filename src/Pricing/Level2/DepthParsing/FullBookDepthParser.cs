using System;
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// This is just like the FullBook class found in this same namespace but its objects track tick/time info
    /// 
    /// The "total MB info" taken from file fbkfmt.zip (see http://marketdata.cmegroup.com/products , 
    /// depth file for a given product and http://www.cmegroup.com/confluence/display/EPICSANDBOX/Documentation see "Incremental Refreshes")
    /// as I understand it, and taken from the code and its comments found here, originally:
    /// MDP_ROOT/bin/mdp_sim_bcast/src
    /// MDP_ROOT/bin/mdp_book/source
    /// This is what my own implementation (FullBook class) was derived from. And those files are not intended to be "code", but are more like 
    /// example/developer notes files for devs following their specs/formats/feed. If you plan to work upon all this, then 
    /// read:  fix_4_2_cme_mdp_fbk_english_2011-08-29.pdf   found in folder "MDP Documentation"
    /// </summary>
    internal class FullBookDepthParser : IDepthParser
    {
        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            // Level1 fields are refreshed before the depth snapshot is loaded.
            UpdateLevel1Plus(msg, fields);
            InvisionDepthParser.CheckVersionAndGetDepthSnapshot(msg, asks, bids, asksalt, bidsalt, ref askVolTotal, ref bidVolTotal);
        }

        /// <summary>
        /// Returns true if any field changed. Nothing is applied when the message carries a
        /// non-empty UNUSED_MESSAGE tag.
        /// </summary>
        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            bool res = false;
            string unusedMessage;
            // we actually do not understand the full book level1 info and what is going on in there...
            if (!msg.TryGet(InvisionMessageTag.UNUSED_MESSAGE, out unusedMessage) || string.IsNullOrEmpty(unusedMessage))
            {
                foreach (KeyValuePair<FidTag, string> kvp in msg)
                {
                    res |= fields.Update(kvp.Key, kvp.Value);
                }
            }
            return res;
        }

        /// <summary>
        /// Applies one full-book message to a single side of the book and keeps volTotal equal to
        /// the sum of the item volumes. It returns null when a required tag is missing or nothing
        /// changed, otherwise one update per affected price key.
        /// </summary>
        protected IDictionary<string, PriceDepthItemUpdate> UpdateDepth(FidMessage msg, IDictionary<string, PriceDepthItem> depth, ref decimal volTotal)
        {
            string strPrice, strSize, strItemId;
            if (!msg.TryGet(InvisionMessageTag.PRICE, out strPrice)
                ||
                !msg.TryGet(InvisionMessageTag.SIZE, out strSize)
                || 
                !msg.TryGet(InvisionMessageTag.ITEM_ID, out strItemId))
            {
                return null;
            }
            
            // The price and size are concatenated Strings, separated by commas, one for each book level.
            // http://www.cmegroup.com/confluence/display/EPICSANDBOX/Incremental+Refreshes
            // In two cases size could be empty: MBP Deletethru Entry (279 = 4)The orderId in Tag 1181 should be removed from the book. Size (Tag 271) and Price(Tag 270) should not be populated.   and:  MBO Delete (279 = 2)
            string[] prices = strPrice.Split(new char[] { ',' });
            string[] sizes = strSize.Split(new char[] { ',' });
            // Sizes are read by the same index as prices, so they must have at least as many
            // entries; ITEM_ID is required but its values are not read.
            string[] it_ids = strItemId.Split(new char[] { ',' });

            Dictionary<string, PriceDepthItemUpdate> updates = null;
            // augmented history = committed history + outstanding commits 
            Dictionary<string, PriceDepthItem> history = new Dictionary<string, PriceDepthItem>(depth);
            for (int idx = 0; idx < prices.Length; ++idx)
            {
                PriceDepthItem item = null;
                // Destroy means "no change" here: an entry left as Destroy is not reported.
                PriceDepthItemUpdateAction actionType = PriceDepthItemUpdateAction.Destroy;

                if (depth.TryGetValue(prices[idx], out item))
                {
                    history.Remove(prices[idx]);
                    // An empty volume entry leaves the volume unchanged, and only the price may
                    // then be updated.
                    if (!String.IsNullOrEmpty(sizes[idx]))
                    {
                        long vol = Utils.GetLong(sizes[idx]);
                        // A zero volume removes the level, and volTotal drops by the old volume.
                        if (vol == 0)
                        {
                            volTotal -= item.Volume;
                            depth.Remove(prices[idx]);
                            actionType = PriceDepthItemUpdateAction.Delete;
                        }
                        else if (item.Volume != vol)
                        {
                            // Swap the old volume for the new one so volTotal stays consistent;
                            // for example, 5 becomes 8 and the total rises by 3.
                            volTotal -= item.Volume;
                            volTotal += vol;
                            item.Volume = vol;
                            actionType = PriceDepthItemUpdateAction.Update;
                        }
                    }
                    if (actionType != PriceDepthItemUpdateAction.Delete)
                    {
                        if (!String.IsNullOrEmpty(prices[idx]))
                        {
                            double price = Utils.GetDouble(prices[idx]);
                            if (price != item.Price)
                            {
                                item.Price = price;
                                actionType = PriceDepthItemUpdateAction.Update;
                            }
                        }
                        if (actionType == PriceDepthItemUpdateAction.Update)
                        {
                            // The reported item is a copy, so later edits to the stored item do
                            // not change updates already returned.
                            item = item.Clone() as PriceDepthItem;
                        }
                    }
                }
                else
                {
                    // An unknown key with zero volume is ignored rather than created.
                    long vol = Utils.GetLong(sizes[idx]);
                    if (vol != 0)
                    {
                        item = new PriceDepthItem(prices[idx])
                        {
                            Price = Utils.GetDouble(prices[idx]),
                            Volume = vol
                        };
                        volTotal += vol;
                        // The book is keyed by OrderId, which comes from the same price string
                        // used for lookup.
                        depth.Add(item.OrderId, item);
                        item = item.Clone() as PriceDepthItem;
                        actionType = PriceDepthItemUpdateAction.Create;
                    }
                }
                // Each key appears once per message; a repeated key would make Add throw.
                if (actionType != PriceDepthItemUpdateAction.Destroy)
                {
                    if (updates == null)
                    {
                        updates = new Dictionary<string, PriceDepthItemUpdate>();
                    }
                    updates.Add(item.OrderId, new PriceDepthItemUpdate(item, actionType));
                }
            }

            foreach (PriceDepthItem removeItem in history.Values)
            {
                // Levels left over from the snapshot are reported with the stored instance itself,
                // not a clone.
                depth.Remove(removeItem.OrderId);
                if (updates == null)
                {
                    updates = new Dictionary<string, PriceDepthItemUpdate>();
                }
                volTotal -= removeItem.Volume;
                updates.Add(removeItem.OrderId, new PriceDepthItemUpdate(removeItem, PriceDepthItemUpdateAction.Delete));
            }
            return updates;
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg, IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            string strEntryType = null;
            if (!msg.TryGet(InvisionMessageTag.ENTRY_TYPE, out strEntryType) || string.IsNullOrEmpty(strEntryType))
            {
                return null;
            }
            // Any entry type other than "B" is treated as the ask side.
            if ("B" == strEntryType)
            {
                return null;
            }
            return UpdateDepth(msg, asks, ref askVolTotal);
        }

        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg, IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            string strEntryType = null;
            if (!msg.TryGet(InvisionMessageTag.ENTRY_TYPE, out strEntryType) || string.IsNullOrEmpty(strEntryType))
            {
                return null;
            }
            // Only entry type "B" updates the bids, the exact complement of UpdateAsks.
            if ("B" != strEntryType)
            {
                return null;
            }
            return UpdateDepth(msg, bids, ref bidVolTotal);
        }

        /// <summary>
        /// This parser keeps no alternate books; it always returns null.
        /// </summary>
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
