using System;
using System.Collections.Generic;
using System.Globalization;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// The part of a stacked order's messages that the place and cap check messages share: the
    /// header placeholders the order manager fills, TotNoOrders, and a NoOrders group with one
    /// entry per bet-input order (in the order the stacked order holds them).
    /// </summary>
    public abstract class L2OrderStackedMessageBuilder : CapCheckMessageBuilder
    {
        private readonly IL2Order_Stacked _order;

        protected L2OrderStackedMessageBuilder(IL2Order_Stacked order)
        {
            if (order == null)
                throw new ArgumentNullException("order");

            _order = order;
        }

        protected override void BuildMessage(FixMessage msg)
        {
            ICollection<L2Order_BetInput> orders = _order.BetInputOrders;
            string count = orders.Count.ToString(CultureInfo.InvariantCulture);

            msg.Set(FixTag.SenderCompID, "<USERNAME>");
            msg.Set(FixTag.SendingTime, "<SENDING_TIME>");
            msg.Set(FixTag.TransactTime, "<TRANSACTION_TIME>");
            msg.Set(FixTag.L2ClientVersion, "<L2VERSION>");
            msg.Set(FixTag.TotNoOrders, count);

            FixComplexEntry group = new FixComplexEntry(FixTag.NoOrders, count);
            foreach (L2Order_BetInput order in orders)
            {
                FixSimpleEntrySortedDictionary entry = new FixSimpleEntrySortedDictionary();
                BuildOrderEntry(entry, order);
                group.Add(entry);
            }
            msg.Set(group);
        }

        /// <summary>
        /// One bet-input order as a group entry. Levels and prices are in the ticket's units; the
        /// scale factor is the price multiplier the order uses when placed on its own (the OTC
        /// scale factor, or 1 for FX and shares).
        /// </summary>
        private static void BuildOrderEntry(FixSimpleEntrySortedDictionary entry, L2Order_BetInput order)
        {
            InstrumentDefinitionClass instrument = order.Instrument;
            InstrumentDefinitionOTC otc = instrument as InstrumentDefinitionOTC;
            double scaleFactor = otc != null && !otc.IsFXOTC && !otc.IsShare ? Convert.ToDouble(otc.ScaleFactor) : 1;

            OrderType type = order.Type;
            TimeInForce timeInForce = type != null ? type.TimeInForce : null;
            ITimeInForce_Date dated = timeInForce as ITimeInForce_Date;
            OrderType_Order marketType = type as OrderType_Order;

            string currency = order.Currency;
            if (string.IsNullOrEmpty(currency) && instrument != null && instrument.Currency != null)
                currency = instrument.Currency.IsoCode;

            TradeDirection direction = order.Side != null ? order.Side.Direction : TradeDirection.None;

            double? premiumFactor = order.ControlledRisk ? order.LimitedRiskPremiumFactor : null;
            if (premiumFactor.HasValue && double.IsNaN(premiumFactor.Value))
                premiumFactor = null;

            BuildOneBetInputOrderMessage(entry,
                order.AccountAsString(),
                order.Quantity.ToString(CultureInfo.InvariantCulture),
                order.StackedClOrdId,
                type != null ? type.OrderTypeID : null,
                timeInForce != null ? timeInForce.TimeInForceID : null,
                order.ForceOpen ?? false,
                currency,
                scaleFactor,
                dated != null ? dated.Date : (DateTime?)null,
                otc != null ? otc.LotSize.ToString(CultureInfo.InvariantCulture) : null,
                instrument != null && instrument.StrategyDescription != null ? instrument.StrategyDescription : string.Empty,
                instrument != null ? instrument.Symbol : order.Symbol,
                direction != TradeDirection.None ? ((byte)direction).ToString(CultureInfo.InvariantCulture) : null,
                order.TrailingStop,
                order.ControlledRisk,
                Format(order.TrailingStep),
                Format(order.StopDistance),
                Format(order.AbsStopDistance),
                Format(order.StopDistance),
                Format(order.AbsLimitDistance),
                Format(order.LimitDistance),
                order.AbsoluteStopLimit,
                marketType != null ? Format(marketType.MarketBidPrice) : null,
                marketType != null ? Format(marketType.MarketOfferPrice) : null,
                premiumFactor,
                order.ExcludeTransactionReport,
                order.POADecisionMaker);

            if (!string.IsNullOrEmpty(order.SubAccount))
                entry.Set(FixTag.L2XINT_SubAccount, order.SubAccount);
        }

        /// <summary>
        /// NaN (no value) gives null, which the entry builder leaves out.
        /// </summary>
        private static string Format(double value)
        {
            return double.IsNaN(value) ? null : value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
