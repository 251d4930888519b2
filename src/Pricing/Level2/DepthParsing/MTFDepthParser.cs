/*
 * Keeps an order-by-order depth book. A snapshot message fills the bid and ask dictionaries from
 * comma-separated order lists and adds each order's volume to that side's running total. Each
 * later message with an order id in CLIENT_INFO creates, changes or removes one order and returns
 * a one-entry change set keyed by that id. Messages with no CLIENT_INFO value only refresh
 * level-one fields. The snapshot's DEPTH_VERSION sets a static flag, and each instance also keeps
 * its own copy, so ProcessSnapshot must run before that instance's update methods.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.Business.Pricing.Common;
using System.Collections.Generic;
using System;

namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// Depth parser for the "RENVOLIO" feed type. Orders are keyed by order id, and each side keeps a
    /// running volume total that every snapshot and update adjusts.
    /// </summary>
    public class MTFDepthParser : IDepthParser
    {

        /// <summary>
        /// This is static, so it is shared by every instance. Each snapshot sets it, and each instance
        /// restores the value from its own snapshot before an update. UpdateDepth reads it to decide
        /// whether time and sequence fields apply.
        /// </summary>
        private static bool _isNewSnapshotVersion;
        /// <summary>
        /// Holds this instance's copy of the version flag from its last ProcessSnapshot. It stays
        /// false until a snapshot has been processed.
        /// </summary>
        private bool _isNewVersionForInstrument;
        public void ProcessSnapshot(FidMessage msg, FieldsL2 fields, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            // Level-one fields are applied first. The depth lists are then parsed from the same
            // message.
            UpdateLevel1Plus(msg, fields);
            CheckVersionAndGetDepthSnapshot(msg, asks, bids, asksalt, bidsalt, ref askVolTotal, ref bidVolTotal);       
            // This must follow the snapshot parse, because that parse is what sets the static flag
            // being copied here.
            _isNewVersionForInstrument = _isNewSnapshotVersion;
        }

        internal static void CheckVersionAndGetDepthSnapshot(FidMessage msg, IDictionary<string, PriceDepthItem> asks, IDictionary<string, PriceDepthItem> bids, IDictionary<string, PriceDepthItem> asksalt, IDictionary<string, PriceDepthItem> bidsalt, ref decimal askVolTotal, ref decimal bidVolTotal)
        {
            string val;
            string valVersion;
            // Only a version that parses as a number above 1 turns on time and sequence. "2" gives
            // true, while "1", a missing tag or non-numeric text gives false.
            if (msg.TryGet(FidTags.DEPTH_VERSION, out valVersion) && decimal.TryParse(valVersion, out decimal versionNumber) && versionNumber > 1)
            {
                _isNewSnapshotVersion = true;
            }
            else
                _isNewSnapshotVersion = false;

            // Each side is read only when its tag is present. The totals are passed by ref, so
            // parsed volumes add onto the caller's running values.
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
        /// Each order takes consecutive fields: order id, market maker, price and volume, then time
        /// and sequence when isNewSnapshotVersion is set, then quote type. "O1,MM1,10.5,200,Q" is
        /// one five-field order of volume 200; with the flag on, each order needs seven fields.
        /// </summary>
        internal static void GetDepthSnapshot(string Data, IDictionary<string, PriceDepthItem> dataset, ref decimal volTotal, bool isNewSnapshotVersion)
        {
            // A null or empty list leaves dataset and volTotal unchanged.
            if (!string.IsNullOrEmpty(Data))
            {
                var arr = Data.Split(',');
                var i = 0;
                // The index advances once per field read, so each pass of the loop consumes
                // exactly one order record.
                while (i < arr.Length)
                {
                    var item = new PriceDepthItem(arr[i++]);
                    item.MarketMaker = arr[i++];
                    item.Price = Utils.GetDouble(arr[i++]);
                    item.Volume = Utils.GetDecimal(arr[i++]); 

                    if (isNewSnapshotVersion)
                    {
                        item.Time = Utils.GetLong(arr[i++]);
                        item.Seqn = Utils.GetLong(arr[i++]);
                    }

                    // A book with orders of 200 and 300 raises volTotal by 500.
                    volTotal += item.Volume;
                    QuoteType quoteType = QuoteType.UNKOWN;
                    // Text that names no QuoteType member falls back to UNKOWN instead of failing
                    // the snapshot.
                    if (Enum.TryParse(arr[i++], out quoteType))
                    {
                        item.QuoteType = quoteType;
                    }
                    else
                    {
                        item.QuoteType = QuoteType.UNKOWN;
                    }
                    // Add throws for an order id already in dataset rather than overwriting it.
                    dataset.Add(item.OrderId, item);
                }
            }

        }

        /// <summary>
        /// Returns true if any Update call reports a change. Order-level messages, which carry a
        /// CLIENT_INFO value, are skipped and give false.
        /// </summary>
        public bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields)
        {
            bool result = false;
            string val;

            if (!msg.TryGet(FidTags.CLIENT_INFO, out val) || string.IsNullOrEmpty(val))
            {
                foreach (KeyValuePair<FidTag, string> field in msg)
                {
                    result |= fields.Update(field.Key, field.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies one order message to one side, using CLIENT_INFO as the order id.
        /// DISCLOSED_VOLUME, PRICE_D, PRICE_S, PRICE_T, CFI_UL and ELECTRONIC_SERVICES_STATUS
        /// supply volume, price, market maker, time, sequence and quote type. Returns null when
        /// nothing changed.
        /// </summary>
        internal static IDictionary<string, PriceDepthItemUpdate> UpdateDepth(FidMessage msg, IDictionary<string, PriceDepthItem> depth, ref decimal volTotal)
        {


            string val = null;
            if (!msg.TryGet(FidTags.CLIENT_INFO, out val) || string.IsNullOrEmpty(val))
                return null;

            string newVol = null;
            string newPric = null;
            string newMM = null;
            string newTime = null;
            string newSeqn = null;
            string newQuoteType = null;


            PriceDepthItem item = null;
            string orderId = val;
            // Destroy serves as the no-change marker: if no later step sets Create, Update or
            // Delete, the method returns null.
            PriceDepthItemUpdateAction doUpdate = PriceDepthItemUpdateAction.Destroy;

            // A missing tag leaves its value null, and a null or empty value below means that
            // attribute is left as it is.
            msg.TryGet(FidTags.DISCLOSED_VOLUME, out newVol);
            msg.TryGet(FidTags.PRICE_D, out newPric);
            msg.TryGet(FidTags.PRICE_S, out newMM);
            msg.TryGet(FidTags.PRICE_T, out newTime);
            msg.TryGet(FidTags.CFI_UL, out newSeqn);
            msg.TryGet(FidTags.ELECTRONIC_SERVICES_STATUS, out newQuoteType);
            if (depth.TryGetValue(orderId, out item))
            {
                if (!string.IsNullOrEmpty(newVol))
                {
                    var vol = Utils.GetLong(newVol);
                    // A zero volume removes a known order. With a total of 1000 and a stored 200,
                    // volTotal drops to 800, and the Delete update carries the removed item.
                    if (vol == 0)
                    {
                        volTotal -= item.Volume;
                        depth.Remove(orderId);
                        doUpdate = PriceDepthItemUpdateAction.Delete;
                    }
                    else if (item.Volume != vol)
                    {
                        // A total of 1000 with an order moving from 200 to 350 becomes 1150.
                        volTotal -= item.Volume;
                        volTotal += vol;
                        item.Volume = vol;
                        doUpdate = PriceDepthItemUpdateAction.Update;
                    }
                }

                // Once the order is deleted, the remaining fields are not compared.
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
                    // Time and sequence are compared only when this instance's last snapshot
                    // enabled them.
                    if (_isNewSnapshotVersion)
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
                    // Quote type is written to the stored order but does not set Update on its
                    // own, so a message changing only the quote type returns null.
                    if (!string.IsNullOrEmpty(newQuoteType))
                    {
                        QuoteType quoteType = QuoteType.UNKOWN;
                        if (Enum.TryParse(newQuoteType, out quoteType))
                        {
                            item.QuoteType = quoteType;
                        }
                        else
                        {
                            item.QuoteType = QuoteType.UNKOWN;
                        }
                    }
                    // The update carries the object returned by Clone, not the instance kept in
                    // depth.
                    if (doUpdate == PriceDepthItemUpdateAction.Update)
                    {
                        item = item.Clone() as PriceDepthItem;
                    }

                }

            }
            else
            {
                // An unknown order id creates an order only when the parsed volume is non-zero;
                // otherwise null is returned.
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
                    QuoteType quoteType = QuoteType.UNKOWN;
                    if (Enum.TryParse(newQuoteType, out quoteType))
                    {
                        item.QuoteType = quoteType;
                    }
                    else
                    {
                        item.QuoteType = QuoteType.UNKOWN;
                    }
                    depth.Add(item.OrderId, item);
                    // The order is stored before cloning, so depth keeps its instance while the
                    // Create update carries the clone.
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
        /// Any non-empty BIDOFFER other than "B" routes the message to the ask side. A missing or
        /// empty BIDOFFER returns null.
        /// </summary>
        public IDictionary<string, PriceDepthItemUpdate> UpdateAsks(FidMessage msg, IDictionary<string, PriceDepthItem> asks, ref decimal askVolTotal)
        {
            string bidoffer = null;
            if (!msg.TryGet(FidTags.BIDOFFER, out bidoffer) || string.IsNullOrEmpty(bidoffer))
                return null;
          
            if ("B" == bidoffer)
                return null;
            // This assignment must come before UpdateDepth, which reads only the static flag.
            _isNewSnapshotVersion = _isNewVersionForInstrument;
            return UpdateDepth(msg, asks, ref askVolTotal);
        }
        /// <summary>
        /// Only "B" reaches the bid side, so a message updates at most one side.
        /// </summary>
        public IDictionary<string, PriceDepthItemUpdate> UpdateBids(FidMessage msg, IDictionary<string, PriceDepthItem> bids, ref decimal bidVolTotal)
        {
            string bidoffer = null;
            if (!msg.TryGet(FidTags.BIDOFFER, out bidoffer) || string.IsNullOrEmpty(bidoffer))
                return null;

            if ("B" != bidoffer)
                return null;
            _isNewSnapshotVersion = _isNewVersionForInstrument;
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
        public IDictionary<string, PriceDepthItemUpdate> UpdateBidsAlt(FidMessage msg, IDictionary<string, PriceDepthItem> bidsalt)
        {
            return null;
        }

        public static string Type
        {
            get
            {
                return "RENVOLIO";
            }
        }

        /// <summary>
        /// Returns a parser only when the message's IND52W_DATE value equals Type; otherwise it
        /// returns null.
        /// </summary>
        public static IDepthParser CreateInstance(FidMessage msg)
        {
            if (msg.Get(FidTags.IND52W_DATE) == Type)
            {
                return new MTFDepthParser();
            }
            return null;
        }
    }
}
