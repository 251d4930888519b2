/*
 * Computes an order's consideration, roughly volume × lot size × price with instrument scaling,
 * using one subclass per kind of user or instrument. The base strategy looks up the instrument
 * definition and applies a DMA scale factor. The OTC strategy handles OTC instruments on OTC
 * orders and falls back to the base for anything else. The bet-input strategy always rescales
 * non-betting prices. Dispose drops the held references.
 */
using System.Reflection;
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business.BetInputAccountService
{
    public abstract class CalculateConsiderationStrategy:System.IDisposable
    {
        protected L2Order_Fix _l2Order;
        protected IInstrumentDefinitionService _instrumentDefinitionService;
        protected CALRIRIX.Business.ScaleFactor.IScaleFactorService _scaleFactorService;
        public abstract decimal CalculateConsideration(decimal volume, double currentPrice);

        protected CalculateConsiderationStrategy(L2Order_Fix l2Order, IInstrumentDefinitionService instrumentDefinitionService, CALRIRIX.Business.ScaleFactor.IScaleFactorService scaleFactorService)
        {
            _l2Order = l2Order;
            _instrumentDefinitionService = instrumentDefinitionService;
            _scaleFactorService = scaleFactorService;
        }

        /// <summary>
        /// After Dispose, _l2Order is null and the base strategy returns 0.
        /// </summary>
        public virtual void Dispose()
        {
            _l2Order = null;
            _instrumentDefinitionService = null;
            _scaleFactorService = null;
        }
    }
    public class CalculateBaseConsiderationStrategy : CalculateConsiderationStrategy
    {
        public CalculateBaseConsiderationStrategy(L2Order_Fix l2Order, IInstrumentDefinitionService instrumentDefinitionService, CALRIRIX.Business.ScaleFactor.IScaleFactorService scaleFactorService) : 
            base(l2Order, instrumentDefinitionService, scaleFactorService)
        {
        }

        public override decimal CalculateConsideration(decimal volume, double currentPrice)
        {
            decimal result = 0M;
            if (_l2Order != null)
            {
                // The order's instrument is looked up again by display symbol so the scale factor
                // is taken from the service's definition.
                var symbol = CALRIRIX.Business.InstrumentDefinition.Core.Misc.InstrumetHelperCls.GetDisplaySymbolFromInstrument(_l2Order.Instrument);

                _instrumentDefinitionService.GetInstrument(symbol, out InstrumentDefinitionClass realInstrumentDefinition);

                var lotSize = InstrumentDefinitionOTC.TryGetLotSizeFromInstrument(_l2Order.Instrument, InstrumentDefinitionService.Instance);
                decimal scalingFactor = _scaleFactorService.GetScaleFactorForDMAInstrument(realInstrumentDefinition);
                // For example, volume 2, lot size 10, price 1.5 and scale factor 1 give 2 × 10 ×
                // 1.5 × 1 = 30.
                result = volume * lotSize * currentPrice.ToDecimal() * scalingFactor;
            }
            return result;
        }
    }
    public class CalculateOTCConsiderationStrategy : CalculateBaseConsiderationStrategy
    {
        private IUserManager _userManager;
        public CalculateOTCConsiderationStrategy(L2Order_Fix l2Order, IInstrumentDefinitionService instrumentDefinitionService, CALRIRIX.Business.ScaleFactor.IScaleFactorService scaleFactorService, IUserManager userManager) : 
            base(l2Order, instrumentDefinitionService, scaleFactorService)
        {
            _userManager = userManager;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Only amended orders have their price rescaled through the scale factor service; new
        /// orders keep the price as given, and the currency argument is not used.
        /// </summary>
        protected virtual double GetScaledPrice(string symbol, string symbolSfx, bool isShare, Currency currency, double price)
        {
            if (_l2Order.IsAmend)
            {
                double scaledPrice = _scaleFactorService.GetScaledValueForInstrument(symbol, symbolSfx, price, isShare);
                return scaledPrice;
            }
            else
            {
                return price;
            }
        }

        public override decimal CalculateConsideration(decimal volume, double currentPrice)
        {
            var instrumentOtc = _l2Order.Instrument as InstrumentDefinitionOTC;
            var order = _l2Order as L2Order_OTC;
            decimal result = 0.0M;
            // Anything other than an OTC instrument on an OTC order is priced by the base
            // strategy.
            if (instrumentOtc != null && order != null)
            {
                if (_userManager.BetInputUser)
                {
                    if (instrumentOtc.IsBetting)
                    {
                        // Betting instruments ignore lot size and feed scaling, so volume 5 at
                        // price 100 gives 500.
                        result = volume * (currentPrice.ToDecimal() * 1M);
                        return result;
                    }
                    else
                    {
                        var scaledPrice = GetScaledPrice(instrumentOtc.Symbol, instrumentOtc.SymbolSfx, instrumentOtc.IsShare, instrumentOtc.Currency, currentPrice);
                        // Divides by the order's feed scale factor: volume 2, lot size 1, scaled
                        // price 150 and ScaleFactorFromFeed 100 give 2 × 1 × 150 / 100 = 3.
                        result = volume * instrumentOtc.LotSize * scaledPrice.ToDecimal() * (1M / order.ScaleFactorFromFeed);
                        return result;
                    }
                }
                else
                {
                    // Users who are not bet-input users get the same formula with the price left
                    // unscaled.
                    result = volume * instrumentOtc.LotSize * currentPrice.ToDecimal() * (1M / order.ScaleFactorFromFeed);
                    return result;
                }
            }
            else
            {
                result = base.CalculateConsideration(volume, currentPrice);
                return result;
            }
        }
    }
    public class CalculateBetInputConsiderationStrategy : CalculateOTCConsiderationStrategy
    {
        public CalculateBetInputConsiderationStrategy(L2Order_Fix l2Order, IInstrumentDefinitionService instrumentDefinitionService, CALRIRIX.Business.ScaleFactor.IScaleFactorService scaleFactorService, IUserManager userManager) : 
            base(l2Order, instrumentDefinitionService, scaleFactorService, userManager)
        {
        }

        /// <summary>
        /// Always rescales, whether or not the order is an amend.
        /// </summary>
        protected override double GetScaledPrice(string symbol, string symbolSfx, bool isShare, Currency currency, double price)
        {
            return _scaleFactorService.GetScaledValueForInstrument(symbol, symbolSfx, price, isShare);
        }

        public override decimal CalculateConsideration(decimal volume, double currentPrice)
        {
            // Returns 0 when there is no entry assembly, before any order data is read.
            if (Assembly.GetEntryAssembly() == null)
                return 0.0M;

            var instrumentOtc = _l2Order.Instrument as InstrumentDefinitionOTC;
            var order = _l2Order as L2Order_OTC;
            // Unlike the OTC strategy, this does not check the user's bet-input flag, so every OTC
            // order is priced as for a bet-input user.
            if (instrumentOtc != null && order != null)
            {
                if (instrumentOtc.IsBetting)
                {
                    return volume * 1M * (currentPrice * 1.0).ToDecimal();
                }
                else
                {
                    var scaledPrice = GetScaledPrice(instrumentOtc.Symbol, instrumentOtc.SymbolSfx, instrumentOtc.IsShare, instrumentOtc.Currency, currentPrice);
                    return volume * instrumentOtc.LotSize * scaledPrice.ToDecimal() * (1M / order.ScaleFactorFromFeed);
                }
            }
            return base.CalculateConsideration(volume, currentPrice);
        }
    }
}
