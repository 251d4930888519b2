/*
 * Base for exchange-traded order types that carry the current best bid and offer alongside the
 * order. The two market prices start as NaN and can only be changed through the UpdatePrices
 * overloads, because their setters are private; each real change raises FireValidationChanged.
 * ProcessFixMessage stamps the exchange as TargetCompID, adds whichever market prices are known,
 * and then hands the message to OrderType. Subclasses set their own tags first and call this last.
 */
using System.Globalization;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class OrderType_Order : OrderType
    {
        /// <summary>
        /// NaN means no market price has been received yet; such prices are left out of the FIX
        /// message.
        /// </summary>
        private double _CurrentBidPx = double.NaN;
        private double _CurrentOfferPx = double.NaN;

        public OrderType_Order(InstrumentDefinitionClass def) : base(def)
        {
        }

        /// <summary>
        /// The setter is private, so the value changes only through UpdatePrices.
        /// </summary>
        public virtual double MarketBidPrice
        {
            get
            {
                return _CurrentBidPx;
            }
            private set
            {
                if (_CurrentBidPx != value)
                {
                    _CurrentBidPx = value;
                    FireValidationChanged();
                }
            }
        }
        public virtual double MarketOfferPrice
        {
            get
            {
                return _CurrentOfferPx;
            }
            private set
            {
                if (_CurrentOfferPx != value)
                {
                    _CurrentOfferPx = value;
                    FireValidationChanged();
                }
            }
        }

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // tag 56 TargetCompID
            Msg.Set(FixTag.TargetCompID, Def.Exchange.ExchangeID);

            // Each market price is written only when known, so a message may carry the bid, the
            // offer, both or neither.
            if (!double.IsNaN(MarketOfferPrice))
            {
                // tag 133=MarketOfferPrice
                Msg.Set(FixTag.MarketOfferPrice, MarketOfferPrice.ToString(CultureInfo.InvariantCulture));
            }
            if (!double.IsNaN(MarketBidPrice))
            {
                // tag 132=MarketBidPrice
                Msg.Set(FixTag.MarketBidPrice, MarketBidPrice.ToString(CultureInfo.InvariantCulture));
            }

            base.ProcessFixMessage(ref Msg, Def);
        }

        /// <summary>
        /// Update the prices based onn an L1 update
        /// </summary>
        /// <remarks>This method will fall back to the mid price, then the opening/closing price if no market best bid/offer is available.</remarks>
        /// <param name="ud"></param>
        public void UpdatePrices(PriceUpdateL1 ud)
        {
            // The bid and the offer each walk BestBid/BestAsk, then MidPrice, then OpeningPrice,
            // then ClosingPrice, stopping at the first value that is neither NaN nor 0. Example:
            // BestBid 0, MidPrice 100.25 gives a bid of 100.25. ClosingPrice is taken as-is, even
            // if it is 0 or NaN. Every intermediate assignment that differs raises a validation
            // change.
            try
            {
                MarketBidPrice = ud.L1.BestBid;
                if (double.IsNaN(MarketBidPrice) || MarketBidPrice == 0)
                {
                    MarketBidPrice = ud.L1.MidPrice;
                    if (double.IsNaN(MarketBidPrice) || MarketBidPrice == 0)
                    {
                        MarketBidPrice = ud.L1.OpeningPrice;
                        if (double.IsNaN(MarketBidPrice) || MarketBidPrice == 0)
                        {
                            MarketBidPrice = ud.L1.ClosingPrice;
                        }
                    }
                }

                MarketOfferPrice = ud.L1.BestAsk;
                if (double.IsNaN(MarketOfferPrice) || MarketOfferPrice == 0)
                {
                    MarketOfferPrice = ud.L1.MidPrice;
                    if (double.IsNaN(MarketOfferPrice) || MarketOfferPrice == 0)
                    {
                        MarketOfferPrice = ud.L1.OpeningPrice;
                        if (double.IsNaN(MarketOfferPrice) || MarketOfferPrice == 0)
                        {
                            MarketOfferPrice = ud.L1.ClosingPrice;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        
        /// <summary>
        /// update the prices
        /// </summary>
        /// <remarks>This method will only update the prices if a valid value is given.</remarks>
        /// <param name="marketBidPrice"></param>
        /// <param name="marketAskPrice"></param>
        public void UpdatePrices(double marketBidPrice, double marketAskPrice)
        {
            // Zero and NaN inputs are ignored rather than stored, so the previous value survives.
            // Example: (0, 101.5) changes only the offer, to 101.5.
            if (!double.IsNaN(marketBidPrice) && marketBidPrice != 0)
            {
                MarketBidPrice = marketBidPrice;
            }
            if (!double.IsNaN(marketAskPrice) && marketAskPrice != 0)
            {
                MarketOfferPrice = marketAskPrice;
            }
        }

    }
}
