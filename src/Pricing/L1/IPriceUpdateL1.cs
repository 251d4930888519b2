/*
 * Disposable level-1 update for one symbol, carrying its price data, its subscription details and
 * whether its exchange slot has expired.
 */
using System;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;

namespace CALRIRIX.Business.Pricing.L1
{
    /// <summary>
    /// Prices for an Epic.
    /// </summary>
    public interface IPriceUpdateL1 : IDisposable
    {
        String Symbol { get; }
        IPriceDataL1 L1 { get; }
        ISubscriptionDetails SubscriptionDetails { get; }
        bool IsExchangeSlotExpired { get; }
    }
}
