using System;
using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class CapCheckMessageBuilder
    {
        protected abstract void BuildMessage(FixMessage fixMessage);

        /// <summary>
        /// Each call creates a new message that only the subclass populates, so two callers never
        /// share one instance.
        /// </summary>
        public FixMessage GetMessage()
        {
            FixMessage result = new FixMessage();
            BuildMessage(result);
            return result;
        }

        /// <summary>
        /// Forwards a null price to the full overload, so a message built through this overload
        /// never carries the Price tag.
        /// </summary>
        protected static void BuildOneBetInputOrderMessage(IFixSimpleEntrySortedDictionary d,
            string account,
            string allocQty,
            string clOrdId,
            string ordType,
            string timeInForce,
            bool forceOpen,
            string currency,
            double scaleFactor,
            DateTime? expiryDate,
            string lotSize,
            string strategyDesc,
            string instrSymbol,
            string side,
            bool trailingStop,
            bool guaranteedStop,
            string trailingStep,
            string trailingDistance,
            string stopLevel,
            string stopDistance,
            string limitLevel,
            string limitDistance,
            bool absStopLimit,
            string bidPx,
            string askPx,
            double? LRPremiumFactor,
            bool excludeTransactionReport,
            string poa)
        {
            BuildOneBetInputOrderMessage(d, account, allocQty, clOrdId, ordType, timeInForce, forceOpen, currency, scaleFactor, expiryDate, lotSize, strategyDesc, instrSymbol, side,
                trailingStop, guaranteedStop, trailingStep, trailingDistance, stopLevel, stopDistance, limitLevel, limitDistance, absStopLimit,
                bidPx, askPx, null, LRPremiumFactor, excludeTransactionReport, poa);

        }

        /// <summary>
        /// Account, quantity, order id, order type, time in force, force-open, currency, scale
        /// factor, symbol, side, stop type and the transaction-report flag are always set. Every
        /// other field depends on its argument.
        /// </summary>
        protected static void BuildOneBetInputOrderMessage(IFixSimpleEntrySortedDictionary d,
            string account,
            string allocQty,
            string clOrdId,
            string ordType,
            string timeInForce,
            bool forceOpen,
            string currency,
            double scaleFactor,
            DateTime? expiryDate,
            string lotSize,
            string strategyDesc,
            string instrSymbol,
            string side,
            bool trailingStop,
            bool guaranteedStop,
            string trailingStep,
            string trailingDistance,
            string stopLevel,
            string stopDistance,
            string limitLevel,
            string limitDistance,
            bool absStopLimit,
            string bidPx,
            string askPx,
            string price,
            double? LRPremiumFactor,
            bool excludeTransactionReport,
            string poa)
        {
            d.Set(FixTag.Account, account);
            d.Set(FixTag.AllocQty, allocQty);
            d.Set(FixTag.ClOrdID, clOrdId);
            d.Set(FixTag.OrdType, ordType);
            d.Set(FixTag.TimeInForce, timeInForce);
            d.Set(FixTag.ForceOpen, FixValueConvert.From(forceOpen, false));
            d.Set(FixTag.Currency, currency);
            d.Set(FixTag.ScaleFactor, FixValueConvert.From(scaleFactor));

            // The premium factor is formatted with the invariant culture, so the decimal separator
            // is a dot whatever the machine locale is.
            if (LRPremiumFactor.HasValue)
                d.Set(FixTag.LRPremiumFactor, LRPremiumFactor.Value.ToString(CultureInfo.InvariantCulture));

            if (expiryDate.HasValue)
                d.Set(FixTag.ExpireDate, FixValueConvert.From(expiryDate.Value));
            if (!string.IsNullOrEmpty(lotSize))
                d.Set(FixTag.LotSize, lotSize);
            // strategyDesc is split on '#', and only the fifth field (index 4) is used, as
            // ClSource. It is skipped when there are fewer than five fields, and strategyDesc must
            // not be null. For example, "a#b#c#d#e" gives ClSource "e".
            string[] fields = strategyDesc.Split('#');
            if (fields.Length > 4)
            {
                d.Set(FixTag.ClSource, fields[4]);
            }

            d.Set(FixTag.Symbol, instrSymbol);
            d.Set(FixTag.Side, side);

            // Trailing takes priority over guaranteed when both flags are set. When neither is
            // set, StopType is still written, with an empty string.
            string stopType = string.Empty;
            if (trailingStop)
                stopType = "0";
            else if (guaranteedStop)
                stopType = "1";

            d.Set(FixTag.StopType, stopType);

            // The trailing step and distance are sent only for trailing stops. A guaranteed stop
            // ignores them.
            if (trailingStop)
            {
                d.Set(FixTag.TrailingPriceIncrement, FixValueConvert.From(trailingStep));
                d.Set(FixTag.TrailingDistance, FixValueConvert.From(trailingDistance));
            }

            // In absolute mode each level is multiplied by scaleFactor, and the product is sent
            // only if it is positive. For example, stopLevel "1.25" with scaleFactor 100 sends
            // StopLevel "125". Text that is not a number makes double.Parse throw.
            if (absStopLimit)
            {
                if (!string.IsNullOrEmpty(stopLevel))
                {
                    double stop = double.Parse(stopLevel) * scaleFactor;
                    if (stop > 0)
                    {
                        d.Set(FixTag.StopLevel, stop.ToString(CultureInfo.InvariantCulture));
                    }
                }
                if (!string.IsNullOrEmpty(limitLevel))
                {
                    double limit = double.Parse(limitLevel) * scaleFactor;
                    if (limit > 0)
                    {
                        d.Set(FixTag.LimitLevel, limit.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            else
            {
                // In distance mode the value is parsed only to test that it is positive. The
                // caller's original string is then sent unscaled, and zero or negative distances
                // are dropped.
                if (!string.IsNullOrEmpty(stopDistance))
                {
                    double stop = double.Parse(stopDistance);
                    if (stop > 0)
                    {
                        d.Set(FixTag.StopDistance, stopDistance);
                    }
                }
                if (!string.IsNullOrEmpty(limitDistance))
                {
                    double limit = double.Parse(limitDistance);
                    if (limit > 0)
                    {
                        d.Set(FixTag.LimitDistance, limitDistance);
                    }
                }
            }

            // Bid, offer and price pass through as given, and only when they are non-empty.
            if (!string.IsNullOrEmpty(bidPx))
            {
                d.Set(FixTag.PxBid, bidPx);
            }
            if (!string.IsNullOrEmpty(askPx))
            {
                d.Set(FixTag.PxOffer, askPx);
            }
            if (!string.IsNullOrEmpty(price))
            {
                d.Set(FixTag.Price, price);
            }
            // The flag is always present and is written as "Y" or "N", never left out.
            d.Set(FixTag.ExcludeTransactionReport, excludeTransactionReport ? "Y" : "N");

            if (!string.IsNullOrEmpty(poa))
                d.Set(FixTag.PoA, poa);
        }
    }

    public abstract class CapCheckContext
    {
    }
}
