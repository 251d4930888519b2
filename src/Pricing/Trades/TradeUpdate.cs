/*
 * Holds the trades collected for one symbol together with the subscription details they arrive
 * under. The symbol is fixed at construction, Trades hands out the list itself for callers to fill
 * or read, and the subscription details can be replaced later.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;

namespace CALRIRIX.Business.Pricing.Trades;

public sealed class TradeUpdate
{
    private readonly string          _symbol;
    private          ISubscriptionDetails _subscriptionDetails;
    
    private readonly List<Trade> _trades = [];

    internal TradeUpdate(string symbol, ISubscriptionDetails subscriptionDetails)
    {
        _symbol              = symbol;
        _subscriptionDetails = subscriptionDetails;
    }

    public string         Symbol => _symbol;
    public List<Trade>    Trades => _trades;
    
    public ISubscriptionDetails SubscriptionDetails => _subscriptionDetails;

    /// <summary>
    /// A null argument, or the instance already held, leaves the current details unchanged.
    /// </summary>
    public void UpdateSubscriptionDetails(ISubscriptionDetails subscriptionDetails)
    {
        if (subscriptionDetails == null || ReferenceEquals(subscriptionDetails, _subscriptionDetails))
            return;

        _subscriptionDetails = subscriptionDetails;
    }
}
