/*
 * Per-symbol price record that joins level-1 and level-2 data, trade data and subscription
 * details. It has separate settable reference counters for L1, L2 and trade interest and an event
 * for each kind of update. The delegates deliver batches of L1 or L2 updates as lists.
 */
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing
{
    public interface IPriceInfo
    {
        L1.IPriceDataL1 L1 { get; }
        Level2.IPriceDataL2 L2 { get; }

        int ReferenceCounterL1 { get; set; }
        int ReferenceCounterL2 { get; set; }
        int ReferenceCounterTrades { get; set; }
        SubscriptionDetails SubscriptionDetails { get; set; }
        string Symbol { get; }
        string SymbolSfx { get; }
        TradeData TradeData { get; }

        event PriceInfo.TradingUpdate TradeUpdateEvent;
        event PriceInfo.UpdateL1 UpdateEvent;
        event PriceInfo.UpdateL2 UpdateEvent_Level2;
    }

    public delegate void L1PriceUpdateDelegate(System.Collections.Generic.List<global::CALRIRIX.Business.Pricing.L1.PriceUpdateL1> prices);
    public delegate void L2PriceUpdateDelegate(System.Collections.Generic.List<global::CALRIRIX.Business.Pricing.Level2.PriceUpdateL2> prices);
}
