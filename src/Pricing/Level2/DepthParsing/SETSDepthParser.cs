/*
 * Keeps an order-by-order depth book. A snapshot fills the bid and ask dictionaries from
 * comma-separated order lists and adds each order's volume to that side's running total. Each
 * later message with an order id in CLIENT_INFO creates, changes or removes one order on the side
 * chosen by BIDOFFER. Messages with no CLIENT_INFO value only refresh level-one fields. A static
 * flag, set from the snapshot's DEPTH_VERSION and shared by all instances, decides whether time
 * and sequence are parsed and compared. Updates read the value left by the most recent snapshot
 * processed by any SETSDepthParser.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.Business.Pricing.Common;
using System.Collections.Generic;
using System;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// Order records here have no quote-type field. A snapshot record is four fields, or six when
    /// the version turns on time and sequence.
    /// </summary>
    public class SETSDepthParser: IDepthParser
    {

        /// <summary>
        /// Set by every snapshot and read by UpdateDepth. It stays false until some snapshot has
        /// been processed.
        /// </summary>
        private static bool _isNewSnapshotVersion;
        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            // Level-one fields are applied before the depth lists are parsed from the same
            // message.
            UpdateLevel1Plus(msg, fields);
            CheckVersionAndGetDepthSnapshot(msg, asks, bids, asksalt, bidsalt, ref askVolTotal, ref bidVolTotal);  
           
        }

        internal static void CheckVersionAndGetDepthSnapshot(FidMessage msg, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            string val;
            string valVersion;
            // A version above 1, such as "2", turns on time and sequence. "1", a missing tag or
            // unparsable text turns it off.
            if (msg.TryGet(FidTags.DEPTH_VERSION, out valVersion) && decimal.TryParse(valVersion, out decimal versionNumber) && versionNumber > 1)
            {
                _isNewSnapshotVersion = true;
            }
            else
                _isNewSnapshotVersion = false;

            if (msg.TryGet(FidTags.BID_MM, out val))
            {
                 GetDepthSnapshot(val, bids, ref bidVolTotal, _isNewSnapshotVersion);
            }
            if (msg.TryGet(FidTags.ASK_MM, out val))
            {
                 GetDepthSnapshot(val, asks, ref askVolTotal, _isNewSnapshotVersion);
            }
        }

        /// <summary>
        /// "O1,MM1,10.5,200,O2,MM2,10.4,300" yields two orders and adds 500 to volTotal. With the
        /// version flag on, the same two orders need twelve fields.
        /// </summary>
        internal static void GetDepthSnapshot(string Data, IDictionary<string, PriceDepthItem> dataset,ref decimal volTotal, bool isNewSnapshotVersion)
        {
            // A null or empty list leaves dataset and volTotal untouched.
            if(!string.IsNullOrEmpty(Data))
            {
                var arr = Data.Split(',');
                var i = 0;
                while (i < arr.Length)
                {
                    var item = new PriceDepthItem(arr[i++]);
                    item.MarketMaker = arr[i++];
                    item.Price = Utils.GetDouble(arr[i++]);
                    // Volume goes through GetLong here, the same parse the update path uses.
                    item.Volume = Utils.GetLong(arr[i++]);

                    if (isNewSnapshotVersion)
                    {
                        item.Time = Utils.GetLong(arr[i++]);
                        item.Seqn = Utils.GetLong(arr[i++]);
                    }

                    volTotal += item.Volume;
                    // Add throws for an order id already present rather than overwriting it.
                    dataset.Add(item.OrderId, item);
                } 
            }

        }

        /// <summary>
        /// Returns true when any field of a message with no CLIENT_INFO value changes fields.
        /// Order-level messages are skipped and give false.
        /// </summary>
        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            bool result = false;
            string val;

            if (!msg.TryGet(FidTags.CLIENT_INFO, out val) || string.IsNullOrEmpty(val))
            {
                foreach(KeyValuePair<FidTag,string> field in msg)
                {
                    result |= fields.Update(field.Key, field.Value);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Applies one order message to one side, using CLIENT_INFO as the order id.
        /// DISCLOSED_VOLUME, PRICE_D, PRICE_S, PRICE_T and CFI_UL supply volume, price, market
        /// maker, time and sequence. The result holds one entry keyed by order id, or is null when
        /// nothing changed.
        /// </summary>
        internal static IDictionary<string,PriceDepthItemUpdate> UpdateDepth(FidMessage msg, IDictionary<string, PriceDepthItem> depth, ref decimal volTotal)
        {
            

            string val = null;
            if (!msg.TryGet(FidTags.CLIENT_INFO, out val) || string.IsNullOrEmpty(val))
                return null;

            string newVol = null;
            string newPric = null;
            string newMM = null;
            string newTime = null;
            string newSeqn = null;

            PriceDepthItem item = null;
            string  orderId = val;
            // Destroy marks no change; the method returns null unless a later step sets Create,
            // Update or Delete.
            PriceDepthItemUpdateAction doUpdate = PriceDepthItemUpdateAction.Destroy;

            msg.TryGet(FidTags.DISCLOSED_VOLUME, out newVol);
            msg.TryGet(FidTags.PRICE_D, out newPric);
            msg.TryGet(FidTags.PRICE_S, out newMM);
            msg.TryGet(FidTags.PRICE_T, out newTime);
            msg.TryGet(FidTags.CFI_UL, out newSeqn);

            if (depth.TryGetValue(orderId, out item))
            {
                if (!string.IsNullOrEmpty(newVol))
                {
                    var vol = Utils.GetLong(newVol);
                    // A zero volume removes a known order. A total of 800 with a stored 300
                    // becomes 500, and the Delete update holds the removed item.
                    if (vol == 0)
                    {
                        volTotal -= item.Volume;
                        depth.Remove(orderId);
                        doUpdate = PriceDepthItemUpdateAction.Delete;
                    }
                    else if (item.Volume != vol)
                    {
                        // A total of 800 with an order going from 300 to 100 becomes 600.
                        volTotal -= item.Volume;
                        volTotal += vol;
                        item.Volume = vol;
                        doUpdate = PriceDepthItemUpdateAction.Update;
                    }
                }

                // After a delete, price and the other fields are not compared.
                if (doUpdate != PriceDepthItemUpdateAction.Delete)
                {
                    if (!string.IsNullOrEmpty(newPric))
                    {
                        var pr = Utils.GetDouble(newPric);
                        if (pr != item.Price)
                        {
                            item.Price = pr;
                            doUpdate = PriceDepthItemUpdateAction.Update;
                        }
                    }
                    if (!string.IsNullOrEmpty(newMM))
                    {
                        if (newMM != item.MarketMaker)
                        {
                            item.MarketMaker = newMM;
                            doUpdate = PriceDepthItemUpdateAction.Update;
                        }
                    }
                    // Time and sequence count as changes only when the latest snapshot enabled
                    // them.
                    if(_isNewSnapshotVersion)
                    {
                        if (!string.IsNullOrEmpty(newTime))
                        {
                            if (Utils.GetLong(newTime) != item.Time)
                            {
                                item.Time = Utils.GetLong(newTime);
                                doUpdate = PriceDepthItemUpdateAction.Update;
                            }
                        }

                        if (!string.IsNullOrEmpty(newSeqn))
                        {
                            if (Utils.GetLong(newSeqn) != item.Seqn)
                            {
                                item.Seqn = Utils.GetLong(newSeqn);
                                doUpdate = PriceDepthItemUpdateAction.Update;
                            }
                        }
                    }
                    if (doUpdate == PriceDepthItemUpdateAction.Update)
                    {
                        // The returned update holds the result of Clone rather than the stored
                        // instance.
                        item = item.Clone() as PriceDepthItem;
                    }

                }
                
            }
            else
            {
                // An unknown order id is created only for a non-zero parsed volume; otherwise
                // nothing changes and null comes back.
                var newVolume = Utils.GetLong(newVol);
                if (newVolume != 0)
                {
                    item = new PriceDepthItem(orderId);
                    item.MarketMaker = newMM;
                    item.Price = Utils.GetDouble(newPric);
                    item.Volume = newVolume;

                    if (_isNewSnapshotVersion)
                    {
                        item.Time = Utils.GetLong(newTime);
                        item.Seqn = Utils.GetLong(newSeqn);
                    }

                    volTotal += newVolume;
                    // The order is stored before cloning, so depth keeps one object and the Create
                    // update carries the clone.
                    depth.Add(item.OrderId, item);
                    item = item.Clone() as PriceDepthItem;
                    doUpdate = PriceDepthItemUpdateAction.Create;
                }
            }

            if (doUpdate != PriceDepthItemUpdateAction.Destroy)
            {
                var result = new Dictionary<string, PriceDepthItemUpdate>();
                var update = new PriceDepthItemUpdate(item, doUpdate);
                result.Add(item.OrderId, update);
                return result;
            }
            else
                return null;
          
        }
		
        /// <summary>
        /// Any non-empty BIDOFFER other than "B" goes to asks. A missing or empty BIDOFFER returns
        /// null.
        /// </summary>
        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg, IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            string bidoffer = null;
            if (!msg.TryGet(FidTags.BIDOFFER, out bidoffer) || string.IsNullOrEmpty(bidoffer))
                return null;
          
            if ("B" == bidoffer)
                return null;
            return UpdateDepth(msg, asks, ref askVolTotal);
        }
        /// <summary>
        /// Only "B" reaches the bid side, so one message updates at most one side.
        /// </summary>
        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg, IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            string bidoffer = null;
            if (!msg.TryGet(FidTags.BIDOFFER, out bidoffer) || string.IsNullOrEmpty(bidoffer))
                return null;

            if ("B" != bidoffer)
                return null;
            return UpdateDepth(msg, bids, ref bidVolTotal);
        }
        /// <summary>
        /// The alternate books get no updates, and both alternate methods return null for any
        /// message.
        /// </summary>
        public IDictionary<string, PriceDepthItemUpdate> UpdateAsksAlt(FidMessage msg, IDictionary<string, PriceDepthItem> asksalt)
        {
            return null;
        }
        public IDictionary<string, PriceDepthItemUpdate> UpdateBidsAlt(FidMessage msg, IDictionary<string, PriceDepthItem> bidsalt )
        {
            return null;
        }
    }
}
