/*
 * Extends a position entry with live pricing. Initialise registers the entry with
 * PositionPricingInjector, and Close unregisters it and drops any currency converter
 * subscriptions. All values are stored as named attributes through GetAttribute and SetAttribute.
 * OnPropertyChanged drives the updates: currency name changes resolve currency objects and
 * invalidate the cached converter, an EPIC change re-subscribes pricing, a Bid, Ask or
 * ClosingPrice change runs the overridable Update hooks in a fixed order, and an NCRFlag change
 * recomputes MarketStatus.
 */
using System;
using CALRIRIX.Business.Positions.Injectors;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Positions.Decorators
{
    public class PricedPosKeeperEntry : PosKeeperEntry
    {
        private static readonly int CURRENCY_STYLE;

        /// <summary>
        /// Holds the converter most recently read or created by OrderToBaseCurrencyConverter, and
        /// Close uses it to unsubscribe. It stays null, and so does the CurrencyConverter property,
        /// until that property is read with both currencies set.
        /// </summary>
        private CurrencyConverter _cc;

        public ICurrencyConverter CurrencyConverter { get => _cc; }

        public PricedPosKeeperEntry(PosKeeperEntry baseData, IScaleFactorService scaleFactorService) : base(baseData, scaleFactorService)
        {
            // Every priced value starts at decimal.MaxValue, which this class uses as the "not yet
            // priced" marker; CODBidDelta and CODAskDelta test for it, so keep the same sentinel
            // when adding fields.
            Bid = decimal.MaxValue;
            Ask = decimal.MaxValue;
            ClosingPrice = decimal.MaxValue;
            CurrentPrice = decimal.MaxValue;
            ProfitLoss = decimal.MaxValue;
            ProfitLossPerc = decimal.MaxValue;
            DailyProfitLoss = decimal.MaxValue;
            BaseCurrencyProfitLoss = decimal.MaxValue;
            BaseCurrencyDailyProfitLoss = decimal.MaxValue;
            Consideration = decimal.MaxValue;
            BaseCurrencyConsideration = decimal.MaxValue;
        }

        /// <summary>
        /// The base initialisation runs before the entry subscribes to pricing.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            StartPricing();
        }

        /// <summary>
        /// Pricing is stopped after the base close, and converter subscriptions are released only
        /// if a converter was ever created.
        /// </summary>
        public override void Close()
        {
            base.Close();
            StopPricing();

            if (_cc != null)
            {
                _cc.UnsubscribeAll();
            }
        }

        private void StartPricing()
        {
            PositionPricingInjector.Instance.AddSubscriber(this);
        }

        private void StopPricing()
        {
            PositionPricingInjector.Instance.RemoveSubscriber(this);
        }

        #region properties
        /// <summary>
        /// Price fields live in the base class attribute store under their own names.
        /// OnPropertyChanged reacts to the names Bid, Ask and ClosingPrice.
        /// </summary>
        public decimal Bid
        {
            get
            {
                return GetAttribute<decimal>("Bid");
            }
            set
            {
                SetAttribute<decimal>("Bid", value);
            }
        }

        public decimal Ask
        {
            get
            {
                return GetAttribute<decimal>("Ask");
            }
            set
            {
                SetAttribute<decimal>("Ask", value);
            }
        }

        public decimal ClosingPrice
        {
            get
            {
                return GetAttribute<decimal>("ClosingPrice");
            }
            set
            {
                SetAttribute<decimal>("ClosingPrice", value);
            }
        }

        public decimal CurrentPrice
        {
            get
            {
                return GetAttribute<decimal>("CurrentPrice");
            }
            set
            {
                SetAttribute<decimal>("CurrentPrice", value);
            }
        }

        public decimal Consideration
        {
            get
            {
                return GetAttribute<decimal>("Consideration");
            }
            set
            {
                SetAttribute<decimal>("Consideration", value);
            }
        }

        public decimal BaseCurrencyConsideration
        {
            get
            {
                return GetAttribute<decimal>("BaseCurrencyConsideration");
            }
            set
            {
                SetAttribute<decimal>("BaseCurrencyConsideration", value);
            }
        }

        public decimal DailyProfitLoss
        {
            get
            {
                return GetAttribute<decimal>("DailyProfitLoss");
            }
            set
            {
                SetAttribute<decimal>("DailyProfitLoss", value);
            }
        }

        public decimal BaseCurrencyDailyProfitLoss
        {
            get
            {
                return GetAttribute<decimal>("BaseCurrencyDailyProfitLoss");
            }
            set
            {
                SetAttribute<decimal>("BaseCurrencyDailyProfitLoss", value);
            }
        }

        public decimal ProfitLoss
        {
            get
            {
                return GetAttribute<decimal>("ProfitLoss");
            }
            set
            {
                SetAttribute<decimal>("ProfitLoss", value);
            }
        }

        public decimal ProfitLossPerc
        {
            get
            {
                return GetAttribute<decimal>("ProfitLossPerc");
            }
            set
            {
                SetAttribute<decimal>("ProfitLossPerc", value);
            }
        }

        public decimal BaseCurrencyProfitLoss
        {
            get
            {
                return GetAttribute<decimal>("BaseCurrencyProfitLoss");
            }
            set
            {
                SetAttribute<decimal>("BaseCurrencyProfitLoss", value);
            }
        }

        /// <summary>
        /// A raw integer that UpdateMarketStatus maps onto MarketStatus.
        /// </summary>
        public int NCRFlag
        {
            get
            {
                return GetAttribute<int>("NCRFlag");
            }
            set
            {
                SetAttribute<int>("NCRFlag", value);
            }
        }

        public MarketStatus MarketStatus
        {
            get
            {
                return GetAttribute<MarketStatus>("MarketStatus");
            }
            set
            {
                SetAttribute<MarketStatus>("MarketStatus", value);
            }
        }

        /// <summary>
        /// True only when Direction equals the description string of TradeDirectionSymbol.Buy.
        /// </summary>
        public bool bDirection
        {
            get
            {
                return Direction == EnumHelper.GetEnumDescription(TradeDirectionSymbol.Buy);
            }
        }

        /// <summary>
        /// For example, a bid of 101.5 against a closing price of 100 gives 1.5. If either value
        /// still holds the decimal.MaxValue marker, the marker is returned instead of a difference,
        /// so an unpriced state carries through.
        /// </summary>
        public decimal CODBidDelta
        {
            get
            {
                decimal bid = GetAttribute<decimal>("Bid");
                decimal closingPrice = GetAttribute<decimal>("ClosingPrice");

                if (decimal.MaxValue != bid && decimal.MaxValue != closingPrice)
                {
                    return bid - closingPrice;
                }

                return decimal.MaxValue;
            }
        }

        /// <summary>
        /// Works the same way as CODBidDelta but uses Ask. For example, an ask of 102 against a
        /// closing price of 100 gives 2.
        /// </summary>
        public decimal CODAskDelta
        {
            get
            {
                decimal ask = GetAttribute<decimal>("Ask");
                decimal closingPrice = GetAttribute<decimal>("ClosingPrice");

                if (decimal.MaxValue != ask && decimal.MaxValue != closingPrice)
                {
                    return ask - closingPrice;
                }

                return decimal.MaxValue;
            }
        }
        #endregion

        #region Update data

        /// <summary>
        /// Empty hooks for subclasses to override. OnPropertyChanged calls them in the order
        /// current price, consideration, daily P/L, P/L and P/L percentage.
        /// </summary>
        protected virtual void UpdateCurrentPrice()
        {
        }

        protected virtual void UpdateConsideration()
        {
        }

        protected virtual void UpdateDailyPL()
        {
        }

        protected virtual void UpdatePL()
        {
        }

        protected virtual void UpdatePLPerc()
        {
        }

        /// <summary>
        /// Enum.ToObject does not reject an integer that has no named member and returns that raw
        /// value. Closed is used only when reading or converting the flag throws.
        /// </summary>
        protected virtual void UpdateMarketStatus()
        {
            MarketStatus status;
            try
            {
                var ncrFlagValue = NCRFlag;
                status = (MarketStatus)Enum.ToObject(typeof(MarketStatus), ncrFlagValue);
            }
            catch
            {
                status = MarketStatus.Closed;
            }

            MarketStatus = status;
        }

        /// <summary>
        /// Lazily returns the cached converter from the attribute store. If none is cached and both
        /// currencies are set, it builds one from the order currency to the base currency and
        /// stores it. It returns null when either currency is missing.
        /// </summary>
        public CurrencyConverter OrderToBaseCurrencyConverter 
        { 
            get 
            { 
                _cc = GetAttribute<CurrencyConverter>("CurrencyConverter");

                if (_cc == null)
                {
                    var baseCurr  = GetAttribute<Currency>("BaseCurrency");
                    var orderCurr = GetAttribute<Currency>("OrderCurrency");

                    if (baseCurr != null && orderCurr != null)
                    {
                        _cc = new CurrencyConverter(orderCurr, baseCurr, CURRENCY_STYLE);
                        SetAttribute<CurrencyConverter>("CurrencyConverter", _cc);
                    }
                }

                return _cc;
            }
        }

        #endregion

        /// <summary>
        /// Derived updates run before the base call, so listeners notified by the base see values
        /// that are already recomputed.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "BaseCurrencyName" || propertyName == "OrderCurrencyName")
            {
                // Each currency object is resolved from its name through CurrencyMappingFactory.
                if (propertyName == "OrderCurrencyName")
                    OrderCurrency = CurrencyMappingFactory.Instance.GetCurrency(OrderCurrencyName);

                if (propertyName == "BaseCurrencyName")
                    BaseCurrency = CurrencyMappingFactory.Instance.GetCurrency(BaseCurrencyName);

                // Clearing the cached converter forces the next read of
                // OrderToBaseCurrencyConverter to rebuild it for the new currency pair.
                SetAttribute<CurrencyConverter>("CurrencyConverter", null);
            }

            if (propertyName == "EPIC")
            {
                // Removing and re-adding the subscriber makes the injector register the entry
                // under its new EPIC.
                StopPricing();
                StartPricing();
            }

            if (propertyName == "Bid" || propertyName == "Ask" || propertyName == "ClosingPrice")
            {
                // The hooks run in this order so that later calculations can use values set by
                // earlier ones, which means any new hook must keep the sequence intact.
                UpdateCurrentPrice();
                UpdateConsideration();
                UpdateDailyPL();
                UpdatePL();
                UpdatePLPerc();
            }

            if (propertyName == "NCRFlag")
            {
                // Only an NCRFlag change recomputes the market status.
                UpdateMarketStatus();
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
