/*
 * Holds per-symbol level-2 state. FieldsL2 keeps scalar values (sell, buy and total volume, VWAP,
 * and two date strings) that change from incoming tag/value pairs. PriceDataL2 adds four
 * string-keyed depth maps of PriceDepthItem plus ask and bid volume totals. PriceUpdateL2 packages
 * a symbol's fields, depth-change lists and totals for delivery. The update methods return true
 * only when a stored value actually changed, so callers can skip notifications for repeats.
 * PriceDataL2 takes one lock in both Clear and Clone, so a copy cannot interleave with a reset,
 * and Clone deep-copies the fields and every depth item.
 */
namespace CALRIRIX.Business.Pricing.Level2
{
    using System;
    using System.Collections.Generic;

    using CALRIRIX.Business.Pricing.Common;
    using CALRIRIX.Business.Pricing.Common.Interfaces;
    using CALRIRIX.GeneralFunctionLibrary;
    using CALRIRIX.GeneralFunctionLibrary.Fid;
    using CALRIRIX.GeneralFunctionLibrary.Logger;

    /// <summary>
    /// Instance fields are only decimals, a double and strings, so the MemberwiseClone in Clone
    /// gives a copy that shares no mutable state with its source. The two statics below are shared
    /// by every instance and are not part of any copy.
    /// </summary>
    public sealed class FieldsL2 : ICloneable
    {
        #region members
        private decimal _sellVolume;
        private decimal _buyVolume;
        private decimal _volume;
        /// <summary>
        /// Starts as NaN rather than 0 until a VWAP value is applied.
        /// </summary>
        private double _vwap = double.NaN;
        private string _dateClosingPrice;
        private string _dateOpeningPrice;

        /// <summary>
        /// Per-PriceFidL2 tally of fields that reached UpdateField's default branch. It is static,
        /// so counts from all instances add up together, alongside the running total in
        /// _UnsolicitedFieldsCounter.
        /// </summary>
        private static Dictionary<PriceFidL2, long> _Unsolicitedfields = new Dictionary<PriceFidL2, long>();
        public static long _UnsolicitedFieldsCounter = 0;

        #endregion


        #region internal interface

        public decimal SellVolume
        {
            get { return _sellVolume; }
        }
        /*-----------------------------------------------------------------------------------------*/
        public decimal BuyVolume
        {
            get { return _buyVolume; }
        }
        /*-----------------------------------------------------------------------------------------*/
        public decimal Volume
        {
            get { return _volume; }
        }
        /*-----------------------------------------------------------------------------------------*/
        public double VWAP
        {
            get { return _vwap; }
        }
        /*-----------------------------------------------------------------------------------------*/
        public string DateClosingPrice
        {
            get { return _dateClosingPrice; }
        }
        /*-----------------------------------------------------------------------------------------*/
        public string DateOpeningPrice
        {
            get { return _dateOpeningPrice; }
        }


        /// <summary>
        /// Resets state by feeding an empty string through UpdateField for every PriceFidL2 value.
        /// The numeric fields become whatever Utils.GetDecimal and Utils.GetDouble return for empty
        /// input, and the two date strings become empty rather than null. Any enum value without a
        /// case adds to the static unsolicited counts on every call.
        /// </summary>
        internal void Clear()
        {
            PriceFidL2[] priceFields = (PriceFidL2[])Enum.GetValues(typeof(PriceFidL2));

            foreach (PriceFidL2 priceFid in priceFields)
            {
                UpdateField(priceFid, "");
            }
        }

        /// <summary>
        /// Applies one incoming tag/value pair and returns true only if the stored value changed.
        /// For example, with _volume at 100, a Volume value parsing to 100 returns false, while one
        /// parsing to 150 stores 150 and returns true. Tags without a case return false and, unlike
        /// in UpdateField, are not counted.
        /// </summary>
        public bool Update(FidTag Data, string value)
        {
            decimal dec;
            double doub;

            switch (Data)
            {
                case FidTag.SellVolume://1819244129
                    dec = Utils.GetDecimal(value);
                    if (_sellVolume != dec)
                    {
                        _sellVolume = dec;
                        return true;
                    }
                    return false;
                case FidTag.BuyVolume://1819244130:
                    dec = Utils.GetDecimal(value);
                    if (_buyVolume != dec)
                    {
                        _buyVolume = dec;
                        return true;
                    }
                    return false;
                case FidTag.Volume:
                    dec = Utils.GetDecimal(value);
                    if (_volume != dec)
                    {
                        _volume = dec;
                        return true;
                    }
                    return false;
                case FidTag.VWAP:
                    doub = Utils.GetDouble(value);
                    // Uses != on doubles. While _vwap is NaN, any parsed value, including NaN,
                    // counts as a change, because NaN is unequal to everything.
                    if (_vwap != doub)
                    {
                        _vwap = doub;
                        return true;
                    }
                    return false;
                case FidTag.ClsDt:
                    // Date strings are stored exactly as received, with no parsing. The comparison
                    // is ordinal string equality, so null and "" count as different values.
                    if (_dateClosingPrice != value)
                    {
                        _dateClosingPrice = value;
                        return true;
                    }
                    return false;
                case FidTag.OpnDt:
                    if (_dateOpeningPrice != value)
                    {
                        _dateOpeningPrice = value;
                        return true;
                    }
                    return false;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Same change detection as Update, but keyed by PriceFidL2 and reached through Clear. The
        /// cases in the two switches need to stay in step when a field is added.
        /// </summary>
        private bool UpdateField(PriceFidL2 field, string value)
        {
            decimal dec;
            double doub;

            switch (field)
            {
                case PriceFidL2.SellVolume:
                    dec = Utils.GetDecimal(value);
                    if (_sellVolume != dec)
                    {
                        _sellVolume = dec;
                        return true;
                    }
                    return false;
                case PriceFidL2.BuyVolume:
                    dec = Utils.GetDecimal(value);
                    if (_buyVolume != dec)
                    {
                        _buyVolume = dec;
                        return true;
                    }
                    return false;
                case PriceFidL2.Volume:
                    dec = Utils.GetDecimal(value);
                    if (_volume != dec)
                    {
                        _volume = dec;
                        return true;
                    }
                    return false;
                case PriceFidL2.VWAP:
                    doub = Utils.GetDouble(value);
                    if (_vwap != doub)
                    {
                        _vwap = doub;
                        return true;
                    }
                    return false;
                case PriceFidL2.DateClosingPrice:
                    if (_dateClosingPrice != value)
                    {
                        _dateClosingPrice = value;
                        return true;
                    }
                    return false;
                case PriceFidL2.DateOpeningPrice:
                    if (_dateOpeningPrice != value)
                    {
                        _dateOpeningPrice = value;
                        return true;
                    }
                    return false;
                default:
                    break;
            }

            // Reached only for PriceFidL2 values with no case above. It records them in the shared
            // static tallies and reports no change.
            _UnsolicitedFieldsCounter++;

            if (_Unsolicitedfields.ContainsKey(field))
            {
                _Unsolicitedfields[field]++;
            }
            else
            {
                _Unsolicitedfields.Add(field, 1);
            }

            return false;
        }
        #endregion

        #region events

        #endregion

        #region Construction
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
    /*#########################################*/
    public sealed class PriceUpdateL2
    {
        #region members
        //list to contain any FieldsL2 that have been updated---------------------------
        private readonly string _symbol;
        /// <summary>
        /// The only member that can be replaced after construction, through the internal Fields
        /// setter.
        /// </summary>
        private FieldsL2 _fields;
        /// <summary>
        /// The four depth-change lists keep the references passed to the constructor and are not
        /// copied, so later changes made through those references show up here.
        /// </summary>
        private readonly List<PriceDepthItemUpdate> _priceChangeBids;
        private readonly List<PriceDepthItemUpdate> _priceChangeAsks;
        private readonly List<PriceDepthItemUpdate> _priceChangeBidsAlt;
        private readonly List<PriceDepthItemUpdate> _priceChangeAsksAlt;
        private readonly decimal totalVolumeAsk;
        private readonly decimal totalVolumeBid;
        private readonly ISubscriptionDetails _subscriptionDetails;
        #endregion

        #region internal interface
        /// <summary>
        /// The ask total comes before the bid total in this argument list, which is the reverse of
        /// the property order below.
        /// </summary>
        internal PriceUpdateL2(string symbol, FieldsL2 fields, List<PriceDepthItemUpdate> priceChangeBids, List<PriceDepthItemUpdate> priceChangeAsks, List<PriceDepthItemUpdate> priceChangeBidsAlt, List<PriceDepthItemUpdate> priceChangeAsksAlt, ISubscriptionDetails subscriptionDetails, decimal totalVolumeAskIn, decimal totalVolumeBidIn)
        {
            _symbol = symbol;
            _fields = fields;
            _priceChangeBids = priceChangeBids;
            _priceChangeAsks = priceChangeAsks;
            _priceChangeBidsAlt = priceChangeBidsAlt;
            _priceChangeAsksAlt = priceChangeAsksAlt;
            _subscriptionDetails = subscriptionDetails;
            totalVolumeAsk = totalVolumeAskIn;
            totalVolumeBid = totalVolumeBidIn;
        }

        public string Symbol
        {
            get { return _symbol; }
        }

        public FieldsL2 Fields
        {
            get { return _fields; }
            internal set { _fields = value; }
        }

        public List<PriceDepthItemUpdate> Bids
        {
            get { return _priceChangeBids; }
        }

        public List<PriceDepthItemUpdate> Asks
        {
            get { return _priceChangeAsks; }
        }

        public List<PriceDepthItemUpdate> BidsAlt
        {
            get { return _priceChangeBidsAlt; }
        }

        public List<PriceDepthItemUpdate> AsksAlt
        {
            get { return _priceChangeAsksAlt; }
        }

        public ISubscriptionDetails SubscriptionDetails
        {
            get { return _subscriptionDetails; }
        }

        public decimal TotalVolumeBid
        {
            get { return totalVolumeBid; }
        }

        public decimal TotalVolumeAsk
        {
            get { return totalVolumeAsk; }
        }


        #endregion

        #region private implementation
        #endregion

    }
    /*#########################################*/
    public class PriceDataL2 : IPriceDataL2, IPriceData, ICloneable
    {
        #region members

        /// <summary>
        /// Clear replaces this object rather than resetting it, so a FieldsL2 reference taken
        /// earlier keeps its old values.
        /// </summary>
        private FieldsL2 _fields = new FieldsL2();

        /// <summary>
        /// Depth books keyed by string. Clone copies the keys as they are and clones each
        /// PriceDepthItem.
        /// </summary>
        private readonly HybridDictionary<string, PriceDepthItem> _pricesAsk = new HybridDictionary<string, PriceDepthItem>();
        private readonly HybridDictionary<string, PriceDepthItem> _pricesBid = new HybridDictionary<string, PriceDepthItem>();

        private readonly HybridDictionary<string, PriceDepthItem> _pricesAskAlt = new HybridDictionary<string, PriceDepthItem>();
        private readonly HybridDictionary<string, PriceDepthItem> _pricesBidAlt = new HybridDictionary<string, PriceDepthItem>();
        /// <summary>
        /// Running volume totals, reset to 0 by Clear and copied by Clone.
        /// </summary>
        protected decimal askVolTotal = 0;
        protected decimal bidVolTotal = 0;

        public decimal AskVolTotal
        {
            get { return askVolTotal; }
            set { askVolTotal = value; }
        }
        public decimal BidVolTotal
        {
            get { return bidVolTotal; }
            set { bidVolTotal = value; }
        }

        #endregion

        #region internal interface
        internal PriceDataL2()
        {
        }

        public FieldsL2 Fields
        {
            get { return _fields; }
            internal set { _fields = value; }
        }

        public IDictionary<string, PriceDepthItem> Asks
        {
            get { return _pricesAsk; }
        }

        public IDictionary<string, PriceDepthItem> Bids
        {
            get { return _pricesBid; }
        }

        public IDictionary<string, PriceDepthItem> AsksAlt
        {
            get { return _pricesAskAlt; }
        }

        public IDictionary<string, PriceDepthItem> BidsAlt
        {
            get { return _pricesBidAlt; }
        }

        #endregion

        #region private implementation
        /// <summary>
        /// Runs under SyncRoot so Clone never copies a half-cleared book. It is virtual so a
        /// subclass can extend the reset.
        /// </summary>
        public virtual void Clear()
        {
            lock (SyncRoot)
            {
                _fields = new FieldsL2();
                _pricesAsk.Clear();
                _pricesBid.Clear();
                _pricesAskAlt.Clear();
                _pricesBidAlt.Clear();
                AskVolTotal = 0;
                BidVolTotal = 0;
            }
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Per-instance lock used by Clear and Clone. A clone gets a fresh lock object from this
        /// initializer.
        /// </summary>
        private object _syncroot = new object();
        protected object SyncRoot
        {
            get { return _syncroot; }
        }

        /// <summary>
        /// Deep copy: the FieldsL2 and every PriceDepthItem are cloned, so later edits to this book
        /// never reach the copy. Writes into the new instance need no lock because no other code
        /// holds it yet. This method always builds a plain PriceDataL2.
        /// </summary>
        public object Clone()
        {
            PriceDataL2 priceData = new PriceDataL2();
            lock (SyncRoot)
            {
                priceData._fields = (FieldsL2)_fields.Clone();
                foreach (var item in _pricesAsk) priceData.Asks.Add(item.Key, (PriceDepthItem)item.Value.Clone());
                foreach (var item in _pricesBid) priceData.Bids.Add(item.Key, (PriceDepthItem)item.Value.Clone());
                foreach (var item in _pricesAskAlt) priceData.AsksAlt.Add(item.Key, (PriceDepthItem)item.Value.Clone());
                foreach (var item in _pricesBidAlt) priceData.BidsAlt.Add(item.Key, (PriceDepthItem)item.Value.Clone());
                priceData.askVolTotal = askVolTotal;
                priceData.bidVolTotal = bidVolTotal;
            }
            return priceData;
        }
        #endregion

    }
}
