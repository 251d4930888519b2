/*
 * Trade data for a symbol. ParseSnapshot reads a FID message, GetSnapshot returns the trades as a
 * list, and GetUpdateandClearUpdateCache returns the pending update. It also has a settable
 * Begin/End range, a MaxRecords limit, a Today flag and an update event. The trade handler adds
 * interest by symbol and suffix.
 */
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.Business.Pricing.Trades;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Pricing
{
    public interface ITradeData : IPriceData, ICloneable
    {
        int Begin { get; set; }
        int End { get; set; }
        int MaxRecords { get; }
        bool Today { get; set; }

        /// <summary>
        /// The event that gets throw for every change.
        /// </summary>
        event SingleParamDelegate<ISubscriptionDetails> UpdateEvent;

        List<Trade> GetSnapshot();
        TradeUpdate GetUpdateandClearUpdateCache();
        void ParseSnapshot(FidMessage Msg);

    }
    /// <summary>
    /// Delivers a batch of trade updates as one list.
    /// </summary>
    public delegate void TradeUpdateDelegate(List<TradeUpdate> trades);

}

namespace CALRIRIX.Business.Pricing.Trades.Interfaces
{
    public interface ITradeHandler : IPriceHandler
    {
        void AddInterest(string symbol, string symbolSfx);

    }
}
