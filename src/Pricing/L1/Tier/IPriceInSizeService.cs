using System.Collections.Generic;
using CALRIRIX.Business.Pricing.L1.Tier;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Pricing.L1.Tier
{
    /// <summary>
    /// Interface for price in size service
    /// </summary>
    public interface IPriceInSizeService
    {
        /// <summary>
        /// Check order quantity is out of size from L1 feed
        /// </summary>
        PriceInSizeWarning CheckPriceInSizeOTCDealTicket(global::CALRIRIX.Business.L2Order_OTC l2OrderOtc, decimal quantity);

        /// <summary>
        /// Get the Price In Size Tier Ladder for a given currency and epic
        /// </summary>
        List<TierModel> GetPriceInSizeTierLadder(string currency, string epic);

        /// <summary>
        /// indicates if buyQuantity is out of L1 ask size
        /// </summary>
        bool IsOutOfL1AskSize(List<TierModel> ladder, decimal buyQuantity);

        /// <summary>
        /// indicates if sellQuantity is out of L1 bid size
        /// </summary>
        bool IsOutOfL1BidSize(List<TierModel> ladder, decimal sellQuantity);

        /// <summary>
        /// Get currency
        /// </summary>
        string GetCurrency(global::CALRIRIX.Business.IL2Order l2OrderFix);
        /// <summary>
        /// Overload that takes the currency enum instead of an order.
        /// </summary>
        string GetCurrency(global::CALRIRIX.GeneralFunctionLibrary.EnumTypes.Currency currency);

        /// <summary>
        /// check if currency is enabled
        /// </summary>
        bool PriceInSizeEnabled(string currency, string epic);

        /// <summary>
        /// check if currency is enabled
        /// </summary>
        bool PriceInSizeEnabled(Currency currency, string epic);

        /// <summary>
        /// check if currency is enabled for L2Order_Fix instance
        /// </summary>
        bool PriceInSizeEnabled(global::CALRIRIX.Business.L2Order_Fix order, string epic);

        /// <summary>
        /// update price in size tier ladder from data string for the given epic
        /// </summary>
        void UpdatePriceInSizeTierLadder(string data, string epic);

        /// <summary>
        /// Gets the price in tier size model for a given price update, ask, bid, volumes and an order
        /// Only for level 2 customers
        /// </summary>
        PriceInSizeUpdated GetPriceInSize(global::CALRIRIX.Business.Pricing.L1.IPriceUpdateL1 update,
            global::CALRIRIX.Business.IL2Order l2Order_Fix, double ask, double bid, decimal askVol,
            decimal bidVol);

        /// <summary>
        /// work out the quantity from distance rules and order type (tranch or count)
        /// </summary>
        /// <exception cref="OrderException"></exception>
        decimal CalculateMinDistance(global::CALRIRIX.Business.InstrumentDistanceRules.IInstrumentDistanceRule distanceRules,
            global::CALRIRIX.Business.IL2Order l2OrderFix, EStopTypes eStopType);

        /// <summary>
        /// Get tier model by quantity
        /// </summary>
        TierModel GetTierByQuantity(TradeDirection direction, decimal quantity, string currency, string symbol);
    }
}
