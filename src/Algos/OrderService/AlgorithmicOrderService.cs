/*
 * Sends algorithmic orders as FIX messages through an interest handler and reports the first reply
 * to each as an OrderStatusChanged event. SendOrder obtains a fresh client order ID, builds the
 * order's message, records the ID under _sync and sends it. TransactionalOnUpdateEvent is
 * subscribed in the constructor and detached by Dispose; it matches incoming FIX messages to
 * recorded IDs, raises the event once per ID and then forgets that ID. The static SetSchema parses
 * an XSD and stores it on the static Schema property of the order class for the named strategy,
 * replacing any earlier one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using CALRIRIX.Business.Algos.AlgoOrders;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Algos.OrderService
{
    public class AlgorithmicOrderService : IAlgorithmicOrderService, IDisposable
    {
        public const string GroupName = "ALGOS";

        /// <summary>
        /// Default wiring: the user manager singleton and a new handler on the transactional
        /// interest group.
        /// </summary>
        public AlgorithmicOrderService()
            : this(UserManager.Instance, new InterestHandler(InterestGroup.Transactional))
        {

        }

        /// <summary>
        /// Raised when order status changes.
        /// </summary>
        public event EventHandler<OrderStatusChangedEventArgs> OrderStatusChanged;

        private object _sync = new object();
        /// <summary>
        /// Client order IDs that have been sent and still await their first reply; each is removed
        /// once a message carrying it arrives, and all access holds _sync.
        /// </summary>
        private readonly List<string> _clientOrderIds = new List<string>();
        private readonly IInterestHandler _interestHandler;
        /// <summary>
        /// Sequence number passed with each send; it starts at 0 and is post-incremented, so the
        /// first message goes out as 0.
        /// </summary>
        private uint _messageId;
        private bool _disposed;
        private readonly IUserManager _userManager;

        public AlgorithmicOrderService(IUserManager userManager, IInterestHandler interestHandler)
        {
            _userManager = userManager;
            _interestHandler = interestHandler;
            _interestHandler.UpdateEvent += TransactionalOnUpdateEvent;
        }

        /// <summary>
        /// Gets the <see cref="AlgorithmicOrderType"/>.
        /// </summary>
        /// <param name="orderTypeCode">The OrderTypeCode</param>
        /// <returns>The <see cref="AlgorithmicOrderType"/></returns>
        public static AlgorithmicOrderType? GetAlgorithmicOrderType(string orderTypeCode)
        {
            // Maps FIX OrdType codes 1 and 2; any other code, null included, gives null rather
            // than an exception.
            switch (orderTypeCode)
            {
                case "1":
                    return AlgorithmicOrderType.Market;
                case "2":
                    return AlgorithmicOrderType.Limit;
            }

            return null;
        }

        public static void SetSchema(string orderType, string schemaData)
        {
            var hasValidXml = true;
            var strategy = AlgorithmicStrategyService.GetAlgorithmicStrategyType(orderType);
            // Errors reported through this callback clear hasValidXml, so a schema with any
            // reported error is logged and never stored.
            var xmlSchema = XmlSchema.Read(new System.IO.StringReader(schemaData), (a, b) => { hasValidXml = false; });
            if (hasValidXml)
            {
                // Any strategy type without a case here is only logged.
                switch (strategy)
                {
                    case AlgorithmicStrategyType.UbsVwap:
                        UbsVolumeWeightedAveragePriceOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.UbsVolumeInLine:
                        UbsVolumeInLineOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.UbsTwap:
                        UbsTimeWeightedAveragePriceOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.MsVwap:
                        MsVolumeWeightedAveragePriceOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.MsTargetPov:
                        MsTargetPovOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.MsTwap:
                        MsTimeWeightedAveragePriceOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.UbsSwoop:
                        UbsSwoopOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.UbsTap:
                        UbsTapOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.NeutralTap:
                        NeutralTAPOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.NeutralTwap:
                        NeutralTimeWeightedAveragePriceOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.NeutralVolumeInLine:
                        NeutralVolumeInLineOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.NeutralVwap:
                        NeutralVolumeWeightedAveragePriceOrder.Schema = xmlSchema;
                        break;
                    case AlgorithmicStrategyType.NeutralUrgency:
                        NeutralUrgencyOrder.Schema = xmlSchema;
                        break;
                    default:
                        Logger.LogError($"Unknown schema type for {strategy}");
                        break;
                }
            }
            else
            {
                Logger.LogError($"Invalid schema for {strategy}");
            }
        }

        public void SendOrder(L2AlgoOrderBase algorithmicOrder)
        {
            var clientOrderId = _userManager.NewClientOrderID;
            var fixMessage = algorithmicOrder.GetFixMessage(clientOrderId);

            // Skipped when the message is null (parameters failed their schema); that case is
            // reported below.
            if (fixMessage != null && algorithmicOrder.CommissionOverrideParams != null)
            {
                algorithmicOrder.SetCommissionOverride(fixMessage);
            }

            if (fixMessage == null)
            {
                const string unknownError = "Unexpected error occured, unable to proceed";
                // 8 is the FIX OrdStatus for Rejected; subscribers hear of the failure at once,
                // and nothing is sent or tracked.
                OnOrderStatusChanged("8", unknownError);
            }
            else
            {
                lock (_sync)
                {
                    // A repeated ID is logged but its message is still sent; since the list holds
                    // one entry for it, only its first reply is reported.
                    if (!_clientOrderIds.Contains(clientOrderId))
                    {
                        _clientOrderIds.Add(clientOrderId);
                    }
                    else
                    {
                        Logger.LogError($"Order Id already exists {clientOrderId}");
                    }
                }

                // Sent after the ID is recorded and outside the lock, so a reply that arrives
                // straight away can already be matched.
                _interestHandler.SendMessage(fixMessage, _userManager.TradingServerName, _messageId++);
            }
        }

        private void TransactionalOnUpdateEvent(IL2Message args)
        {
            var message = args as FixMessage;
            if (message != null)
            {
                string type;
                message.TryGet(FixTag.MsgType, out type);
                string cordId;
                message.TryGet(FixTag.ClOrdID, out cordId);

                lock (_sync)
                {
                    // Only replies to IDs sent by this service are handled; other IDs, and
                    // anything after the first reply for an ID, are ignored.
                    if (_clientOrderIds.Count != 0 && _clientOrderIds.Contains(cordId))
                    {
                        var orderStatus = string.Empty;
                        var rejectionReason = string.Empty;

                        // An Execution Report (8) supplies its own OrdStatus and OrdRejReason, and
                        // an Order Cancel Reject (9) is reported as status 8 (Rejected) with Text
                        // as the reason. Any other message type still raises the event, with both
                        // strings empty, and still removes the ID.
                        if (type == "8")
                        {
                            message.TryGet(FixTag.OrdStatus, out orderStatus);
                            message.TryGet(FixTag.OrdRejReason, out rejectionReason);
                        }
                        else if (type == "9")
                        {
                            orderStatus = "8";
                            message.TryGet(FixTag.Text, out rejectionReason);
                        }

                        // Subscribers run while _sync is held, so a SendOrder call on another
                        // thread waits until they return.
                        OnOrderStatusChanged(orderStatus, rejectionReason);
                        _clientOrderIds.Remove(cordId);
                    }
                }
            }
        }

        private void OnOrderStatusChanged(string orderStatus, string rejectionReason) => OrderStatusChanged?.Invoke(this, new OrderStatusChangedEventArgs(orderStatus, rejectionReason));

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Repeated calls return early; disposing only detaches the update handler and does not
        /// dispose the handler object itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_interestHandler != null)
                {
                    _interestHandler.UpdateEvent -= TransactionalOnUpdateEvent;
                }
            }

            _disposed = true;
        }
    }
}
