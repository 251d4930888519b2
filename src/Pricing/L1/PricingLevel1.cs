/*
 * Keeps one PriceDataL1 per Level 1 subscription current from two paths. Live FidMessages go
 * through OnUpdate, which applies every field, recomputes the percentage net change and raises
 * UpdateEvent when anything registered. Snapshot replies, registered in RequestSnapshot under
 * MarketDataRequestID, are filtered by request id and applied the same way before SnapshotResponse
 * runs. ParsePramResponse takes override, price pusher, interest group and working symbol from the
 * PRAM reply. Consumers receive copies through GetSnapshot or GetUpdate, and Dispose removes both
 * snapshot registrations only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.Business.Pricing.L1.Tier;

namespace CALRIRIX.Business.Pricing.L1
{
    /// <summary>
    /// The class PricingLevel1.
    /// </summary>
    internal class PricingLevel1 : PramRequest
    {
        #region Local Variables

        /// <summary>
        /// The _pricing l1.
        /// </summary>
        private readonly PriceDataL1 _pricingL1;

        private ISnapshotInterestHandler _snapshotHandler;

        private bool _disposed;

        /// <summary>
        /// Set only in RequestSnapshot; while still null, Dispose skips removing a snapshot
        /// registration.
        /// </summary>
        private string _interestId = null; 

        /// <summary>
        /// Stays null under the first constructor, which is why Dispose checks it before
        /// unsubscribing.
        /// </summary>
        private ISnapshotInvoker _snapshotInvoker;

        #endregion

        public event SingleParamDelegate<ISubscriptionDetails> UpdateEvent;

        /// <summary>
        /// Uses the shared SnapshotInterestHandler.Instance and no snapshot invoker, so snapshot
        /// data arrives only through the handler registration.
        /// </summary>
        public PricingLevel1(string strSymbol, string strSymbolSfx, IPriceInSizeService priceInSizeService)
            : base(strSymbol, strSymbolSfx)
        {
            _snapshotHandler = SnapshotInterestHandler.Instance;
            _pricingL1 = new PriceDataL1(priceInSizeService);
        }

        public PricingLevel1(string strSymbol, string strSymbolSfx, IPriceInSizeService priceInSizeService, Pram.IPramServer pramServer, IInterestHandlerFactory interestHandlerFactory, ISnapshotInterestHandler snapshotInterestHandler, ISnapshotInvoker snapshotInvoker) : base(strSymbol, strSymbolSfx, pramServer, interestHandlerFactory)
        {
            _snapshotInvoker = snapshotInvoker;
            // Each invoker signal runs SnapshotResponse without applying any message data; Dispose
            // removes this subscription.
            _snapshotInvoker.InvokeSnapshotResponse += SnapshotInvoker_InvokeSnapshotResponse;
            _snapshotHandler = snapshotInterestHandler;
            _pricingL1 = new PriceDataL1(priceInSizeService);
        }

        private void SnapshotInvoker_InvokeSnapshotResponse(object sender, object e)
        {
            SnapshotResponse();
        }

        protected override void RequestSnapshot()
        {
            if (_disposed)
                return;

            // Dispose removes the registration by this stored id together with the same handler
            // method.
            _interestId = MarketDataRequestID;
            _snapshotHandler.AddInterestSnapshotResponse(_interestId, SnapshotResponse_UpdateEvent);

            // The gateway request is sent only once a price pusher is known, for example from
            // ParsePramResponse; "1" matches RequestType.
            if (!string.IsNullOrEmpty(PricePusher))
            {
                _pramServer.AddPricingGatewayRequest(PricePusher, "1", this);
            }
        }

        private void SnapshotResponse_UpdateEvent(CALRIRIX.GeneralFunctionLibrary.IL2Message args)
        {
            if (args is FidMessage message)
            {
                // Replies whose MarketDataRequestID tag is missing or differs are ignored
                // entirely.
                if (message.TryGet((FidTag)FidTag.MarketDataRequestID, out string requestId) && requestId == MarketDataRequestID)
                {
                    // Epic may stay null when absent; Update uses it only for the liquidity ladder
                    // field.
                    message.TryGet((FidTag)FidTag.Epic, out string epic);
                    foreach (var item in message)
                    {
                        L1.Update(item.Key, item.Value, epic);
                    }
                    // Runs after all fields are applied, so closing, opening and mid prices from
                    // the same message are used together; its result is not needed because
                    // SnapshotResponse follows anyway.
                    L1.UpdatePercentageNetChange();
                    SnapshotResponse();
                }
            }
        }

        /// <summary>
        /// Request type.
        /// </summary>
        internal override string RequestType { get { return "1"; } }

        /// <summary>
        /// Update from the fid message incoming from the Level 1 Feed.
        /// </summary>
        /// <param name="msg">The fid message with the L1 information.</param>
        protected override void OnUpdate(FidMessage msg)
        {
            // Update returns true for any recognised field even if the value is unchanged, so a
            // message carrying only Epic and an unknown tag notifies only if the percentage
            // changes.
            bool literalValuePriceUpdated = false;
            msg.TryGet((FidTag)FidTag.Epic, out string epic);
            foreach (var item in msg)
            {
                // |= rather than || so every field is applied regardless of earlier results.
                literalValuePriceUpdated |= L1.Update(item.Key, item.Value, epic);
            }

            //Does net change calc..
            literalValuePriceUpdated |= L1.UpdatePercentageNetChange();

            if (literalValuePriceUpdated)
            {
                FireUpdateNotification(SubscriptionState);
            }
        }

        protected override void Dispose(bool dispoing)
        {
            if (!_disposed)
            {
                // Set first so a repeated Dispose skips the removals and RequestSnapshot returns
                // early.
                _disposed = true;
                if (!string.IsNullOrEmpty(_interestId))
                {
                    _snapshotHandler.RemoveInterestSnapshotResponse(_interestId, SnapshotResponse_UpdateEvent);
                }
                if (_snapshotInvoker != null)
                {
                    _snapshotInvoker.InvokeSnapshotResponse -= SnapshotInvoker_InvokeSnapshotResponse;
                }
            }

            // The base Dispose runs on every call, including repeats.
            base.Dispose(dispoing);
        }

        /// <summary>
        /// Parse the pram response.
        /// </summary>
        /// <param name="msg">The response message from the PRAM.</param>
        protected override void ParsePramResponse(FixMessage msg)
        {
            string tagValue;

            if (msg.TryGet((FixTag)FixTag.Override, out tagValue))
            {
                // Only "Y" in any letter case gives true; any other value clears Override.
                Override = tagValue.ToUpper().Equals("Y");
            }

            if (msg.TryGet((FixTag)FixTag.PricePusher, out tagValue))
            {
                PricePusher = tagValue;
            }

            if (msg.TryGet((FixTag)FixTag.InterestGroup, out tagValue))
            {
                this.InterestGroup = tagValue;
            }

            FixComplexEntry relatedSymbols = msg.GetComplexEntry(FixTag.NoRelatedSym);

            // cannot parse if there are no related symbols...
            if (relatedSymbols != null && relatedSymbols.Entries.Count > 0)
            {
                FixSimpleEntry em;
                // Only the first related-symbol entry is read.
                if (relatedSymbols.Entries[0].Dictionary.TryGetValue(FixTag.Symbol, out em))
                {
                    WorkingSymbol = ((FixEntry)em).Value;
                }
            }

        }

        /// <summary>
        /// Retrieve a cloned snapshot...
        /// </summary>
        /// <returns></returns>
        public PriceDataL1 GetSnapshot()
        {
            // Returns null unless the state equals Successful; the clone is a MemberwiseClone, so
            // it shares reference fields such as the price-in-size service.
            if (SubscriptionState.Equals(SubscriptionDetails.Successful))
            {
                return _pricingL1.Clone() as PriceDataL1;
            }

            return null;
        }

        /// <summary>
        /// Retrieve a cloned update.
        /// </summary>
        /// <returns></returns>
        public PriceUpdateL1 GetUpdate(ISubscriptionDetails details)
        {
            // Unlike GetSnapshot, no subscription state check is made here.
            return new PriceUpdateL1(Symbol, _pricingL1.Clone() as PriceDataL1, details);
        }

        /// <summary>
        /// Returns the price data from this business case.
        /// </summary>
        public PriceDataL1 L1
        {
            get { return _pricingL1; }
        }

        protected override void FireUpdateNotification(ISubscriptionDetails type)
        {
            // With no subscribers the notification is dropped rather than throwing.
            if (UpdateEvent != null)
            {
                UpdateEvent(type);
            }
        }
    }
}
