/*
 * Represents one entry of a level-2 depth book. Each entry is identified by an order id fixed at
 * construction and carries mutable price, volume, side, quote type, market maker, suspension flag,
 * time and sequence values set through properties. PriceDataL2 stores these in string-keyed maps
 * and copies them with Clone.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Pricing.Level2
{
    public class PriceDepthItem
    {
        #region Members

        private readonly string _orderId;
        private double _price = 0.0;
        private decimal _volume = 0;
        /// <summary>
        /// Defaults to 0.1M while Volume defaults to 0, so an item whose VolumeAlt was never set
        /// reads as 0.1.
        /// </summary>
        private decimal volumeAlt = 0.1M;
        private string _marketMaker;
        private string _lastUpdateDate;
        private DirectionChange _directionChange = DirectionChange.Same;
        private bool _isSuspended = false;
        private string _orderBookId;
        private long _time;
        private long _seqn;
        private TradeDirection _side = TradeDirection.NA;
        private QuoteType _quoteType = QuoteType.UNKOWN;
        #endregion Members

        #region Construction
        /// <summary>
        /// The order id is the only required value and cannot be changed afterwards. Every other
        /// member keeps its field default until it is set.
        /// </summary>
        public PriceDepthItem(string orderId)
        {
            _orderId = orderId;
        }
        #endregion

        #region Public Properties

        public string OrderId
        {
            get { return _orderId; }
        }

        public TradeDirection Side
        {
            get { return _side; }
            set { _side = value; }
        }

        public double Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public decimal Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }
        public decimal VolumeAlt
        {
            get { return volumeAlt; }
            set { volumeAlt = value; }
        }

        public string MarketMaker
        {
            get { return _marketMaker; }
            set { _marketMaker = value; }
        }

        public string LastUpdateDate
        {
            get { return _lastUpdateDate; }
            set { _lastUpdateDate = value; }
        }

        public DirectionChange DirectionChange
        {
            get { return _directionChange; }
            set { _directionChange = value; }
        }

        public bool IsSuspended
        {
            get { return _isSuspended; }
            set { _isSuspended = value; }
        }

        public string OrderBookId
        {
            get { return _orderBookId; }
            set { _orderBookId = value; }
        }

        public long Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public long Seqn
        {
            get { return _seqn; }
            set { _seqn = value; }
        }

        public QuoteType QuoteType
        {
            get { return _quoteType; }
            set { _quoteType = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Diagnostic text only. It leaves out Side, VolumeAlt, Time and Seqn, and a null string
        /// shows as nothing after its label, because concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return
                "OrderId=" + _orderId +
                ", Price=" + _price.ToString() +
                ", Volume=" + _volume.ToString() +
                ", MarketMaker=" + _marketMaker +
                ", LastUpdateDate=" + _lastUpdateDate +
                ", DirectionChange=" + _directionChange.ToString() +
                ", IsSuspended=" + _isSuspended.ToString()
                + ", orderBookId=" + _orderBookId
                + ", QuoteType=" + _quoteType.ToString();
                
        }

        #endregion Public Methods

        #region ICloneable Members

        /// <summary>
        /// A memberwise copy is complete here because every field is a value type, an enum or an
        /// immutable string. PriceDataL2.Clone depends on this to keep copied books independent.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion ICloneable Members
    }
}
