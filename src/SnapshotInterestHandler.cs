/*
 * Routes pricing snapshot responses to callbacks registered per market data request ID, through a
 * lazily created shared instance. It holds its own subscription to the PricingSnapshotResponse
 * group directly on the connection rather than through the interest handler repository. That
 * subscription is opened when the map of IDs goes from empty to non-empty and closed when the map
 * empties. Each incoming payload is parsed as a FID message, its request ID is read, and only that
 * ID's callbacks are invoked.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business
{
    public class SnapshotInterestHandler : ISnapshotInterestHandler
    {
        /// <summary>
        /// Maps each market data request ID to a multicast delegate of callbacks. All reads and
        /// writes go under _snaphotHandlersLock.
        /// </summary>
        private Dictionary<string, InterestHandler.OnUpdate> _snapshotHandlers = new Dictionary<string, InterestHandler.OnUpdate>();
        private readonly object _snaphotHandlersLock = new object();

        private static ISnapshotInterestHandler _instance = null;
        private static readonly object _instanceLock = new object();

        public static ISnapshotInterestHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new SnapshotInterestHandler();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Adds the interest snapshot response.
        /// </summary>
        /// <param name="MarketDataRequestID">The market data request ID.</param>
        /// <param name="SnapshotResponse_UpdateEvent">The snapshot response_ update event.</param>
        public void AddInterestSnapshotResponse(string MarketDataRequestID, InterestHandler.OnUpdate SnapshotResponse_UpdateEvent)
        {
            lock (_snaphotHandlersLock)
            {
                // The connection subscription is made before the first entry is stored, so it
                // follows the map becoming non-empty rather than any count of callbacks.
                if (_snapshotHandlers.Count == 0)
                {
                    CALRIRIX.Messaging.SecomConnection.Instance.AddInterest(InterestGroup.PricingSnapshotResponse.Name, InterestGroup.PricingSnapshotResponse.Type, BusinessMessage);
                }

                InterestHandler.OnUpdate del;
                // Removing and re-adding the entry replaces the stored delegate with the combined
                // one. The same callback added twice for one ID is invoked twice.
                if (_snapshotHandlers.TryGetValue(MarketDataRequestID, out del))
                {
                    _snapshotHandlers.Remove(MarketDataRequestID);
                }

                del += SnapshotResponse_UpdateEvent;
                _snapshotHandlers.Add(MarketDataRequestID, del);
            }
        }

        /// <summary>
        /// Removes the interest snapshot response.
        /// </summary>
        /// <param name="MarketDataRequestID">The market data request ID.</param>
        /// <param name="SnapshotResponse_UpdateEvent">The snapshot response_ update event.</param>
        public void RemoveInterestSnapshotResponse(string MarketDataRequestID, InterestHandler.OnUpdate SnapshotResponse_UpdateEvent)
        {
            lock (_snaphotHandlersLock)
            {
                InterestHandler.OnUpdate del;
                // For an unknown ID del stays null, the subtraction leaves it null, and nothing is
                // stored.
                if (_snapshotHandlers.TryGetValue(MarketDataRequestID, out del))
                {
                    _snapshotHandlers.Remove(MarketDataRequestID);
                }

                del -= SnapshotResponse_UpdateEvent;
                // An ID whose last callback has been removed is not put back, which is what lets
                // the map empty out.
                if (del != null)
                {
                    _snapshotHandlers.Add(MarketDataRequestID, del);
                }

                // Unsubscribing follows the map becoming empty, and this happens even when the
                // removal found nothing to remove.
                if (_snapshotHandlers.Count == 0)
                {
                    CALRIRIX.Messaging.SecomConnection.Instance.RemoveInterest(InterestGroup.PricingSnapshotResponse.Name, BusinessMessage);
                }
            }
        }

        /// <summary>
        /// Passes a snapshot response to the handlers registered for its market data request ID.
        /// </summary>
        /// <param name="strMessageData">The message data.</param>
        /// <param name="strGroup">The group.</param>
        /// <param name="nMsgId">The message id.</param>
        /// <param name="strFromUser">The sending user.</param>
        private void BusinessMessage(string strMessageData, string strGroup, int nMsgId, string strFromUser)
        {
            var fidMsg = new FidMessage(strMessageData);
            var strMarketDataRequestID = string.Empty;

            // Messages without a MarketDataRequestID field, or with an ID that has no registered
            // callbacks, are dropped.
            if (fidMsg.TryGet(FidTag.MarketDataRequestID, out strMarketDataRequestID))
            {
                InterestHandler.OnUpdate handlers;
                lock (_snaphotHandlersLock)
                {
                    // The delegate is read under the lock but invoked after the lock is released,
                    // so callbacks may add or remove registrations themselves.
                    _snapshotHandlers.TryGetValue(strMarketDataRequestID, out handlers);
                }

                if (handlers != null)
                {
                    foreach (InterestHandler.OnUpdate handler in handlers.GetInvocationList())
                    {
                        try
                        {
                            // Every handler receives the same parsed message. Exceptions are
                            // swallowed without logging so the remaining handlers still run.
                            handler(fidMsg);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
