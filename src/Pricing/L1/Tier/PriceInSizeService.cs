/*
 * Keeps price-in-size ladders parsed from feed text for each symbol, keyed by currency, and uses
 * them to choose the prices, size warning and minimum stop distance for an order whose quantity is
 * above the size quoted at the L1 touch. UpdatePriceInSizeTierLadder replaces all of a symbol's
 * ladders at once. Reads go through GetPriceInSizeTierLadder, which falls back to the default
 * currency and returns a copy of the list. The shared dictionary is used only under a lock, and
 * one process-wide instance is created on the first request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALRIRIX.Business.InstrumentDistanceRules;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Pricing.L1.Tier
{
    /// <summary>
    /// Price-in-size ladders per symbol and currency, from the L1 field LiquidityLadder: tiers
    /// separated by PriceInSizeConsts.TIER_SEPARATOR, each "currency,size,bid,ask" ("default" for
    /// every currency without its own ladder). Tier 1 is the smallest size, quoted at the touch.
    /// </summary>
    public sealed class PriceInSizeService : IPriceInSizeService
    {
        private static readonly object _padlock = new object();
        private static PriceInSizeService _instance;

        private readonly IInstrumentDefinitionService _instrumentDefinitionService;
        /// <summary>
        /// Maps symbol to (currency to tier list); the outer dictionary uses the default
        /// case-sensitive string comparison, the inner ones ignore case.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<TierModel>>> _ladders = new Dictionary<string, Dictionary<string, List<TierModel>>>();

        private PriceInSizeService(IInstrumentDefinitionService instrumentDefinitionService)
        {
            _instrumentDefinitionService = instrumentDefinitionService;
        }

        /// <summary>
        /// The first caller's definition service is kept; later arguments are ignored once the
        /// instance exists.
        /// </summary>
        public static PriceInSizeService Instance(IInstrumentDefinitionService instrumentDefinitionService)
        {
            lock (_padlock)
                return _instance ?? (_instance = new PriceInSizeService(instrumentDefinitionService));
        }

        #region Ladders

        public void UpdatePriceInSizeTierLadder(string data, string epic)
        {
            // Without a symbol there is no key to store the ladders under, so the data is dropped.
            if (string.IsNullOrEmpty(epic))
                return;

            var ladders = new Dictionary<string, List<TierModel>>(StringComparer.OrdinalIgnoreCase);
            foreach (var record in (data ?? string.Empty).Split(PriceInSizeConsts.TIER_SEPARATOR))
            {
                var fields = record.Split(',');
                // Records with fewer than four fields or no currency are skipped, so a blank
                // record or trailing separator does no harm; unreadable numbers still make a tier,
                // with size 0 and NaN prices.
                if (fields.Length < 4 || string.IsNullOrEmpty(fields[0]))
                    continue;

                if (!ladders.TryGetValue(fields[0], out var ladder))
                    ladders.Add(fields[0], ladder = new List<TierModel>());

                ladder.Add(new TierModel(0, fields[0], Utils.GetDecimal(fields[1]), Utils.GetDouble(fields[2]), Utils.GetDouble(fields[3])));
            }

            var numbered = new Dictionary<string, List<TierModel>>(StringComparer.OrdinalIgnoreCase);
            // Tiers are sorted by size and numbered from 1, so the smallest is tier 1 whatever
            // order was sent; e.g. sizes 50, 10, 20 become tier 1 = 10, tier 2 = 20, tier 3 = 50.
            // OrderBy is stable, so equal sizes keep the order they arrived in.
            foreach (var pair in ladders)
                numbered.Add(pair.Key, pair.Value.OrderBy(t => t.Size).Select((t, i) => new TierModel(i + 1, t.Currency, t.Size, t.Bid, t.Ask)).ToList());

            // The symbol's whole set is swapped in one assignment under the lock, so readers see
            // either the old ladders or the new ones; empty data stores an empty set, which turns
            // price in size off for the symbol.
            lock (_ladders)
                _ladders[epic] = numbered;
        }

        /// <summary>
        /// The ladder of the currency, else the default one; empty when the symbol has none.
        /// </summary>
        public List<TierModel> GetPriceInSizeTierLadder(string currency, string epic)
        {
            lock (_ladders)
            {
                if (epic == null || !_ladders.TryGetValue(epic, out var ladders))
                    return new List<TierModel>();

                if (!string.IsNullOrEmpty(currency) && ladders.TryGetValue(currency, out var ladder))
                    return new List<TierModel>(ladder);

                return ladders.TryGetValue(PriceInSizeConsts.DEFAULT_CURRENCY, out ladder) ? new List<TierModel>(ladder) : new List<TierModel>();
            }
        }

        public bool IsOutOfL1AskSize(List<TierModel> ladder, decimal buyQuantity)
        {
            // Compares only with the first entry, which holds the smallest size after numbering; a
            // null or empty ladder is never out of size.
            return ladder != null && ladder.Count > 0 && buyQuantity > ladder[0].Size;
        }

        public bool IsOutOfL1BidSize(List<TierModel> ladder, decimal sellQuantity)
        {
            return ladder != null && ladder.Count > 0 && sellQuantity > ladder[0].Size;
        }

        /// <summary>
        /// The first tier that holds the quantity; null when the quantity is above every tier.
        /// </summary>
        public TierModel GetTierByQuantity(TradeDirection direction, decimal quantity, string currency, string symbol)
        {
            // E.g. with sizes 10, 20, 50 a quantity of 15 gives tier 2, and 60 gives null.
            return GetPriceInSizeTierLadder(currency, symbol).FirstOrDefault(t => quantity <= t.Size);
        }

        #endregion

        #region Currency and switch

        public string GetCurrency(IL2Order l2OrderFix)
        {
            // The order's own currency comes first, then the instrument's ISO code, then the
            // default key, so the result is never empty.
            var currency = l2OrderFix?.Currency;
            if (string.IsNullOrEmpty(currency))
                currency = l2OrderFix?.Instrument?.Currency?.IsoCode;
            return string.IsNullOrEmpty(currency) ? PriceInSizeConsts.DEFAULT_CURRENCY : currency;
        }

        public string GetCurrency(global::CALRIRIX.GeneralFunctionLibrary.EnumTypes.Currency currency)
        {
            return currency.ToString();
        }

        /// <summary>
        /// On when the user's site has the feature and the symbol has a ladder for the currency.
        /// </summary>
        public bool PriceInSizeEnabled(string currency, string epic)
        {
            // The site flag is checked first, so the ladder is looked up only when the feature is
            // on.
            return UserManager.Instance.PriceInSizeEnabled && GetPriceInSizeTierLadder(currency, epic).Count > 0;
        }

        public bool PriceInSizeEnabled(Currency currency, string epic)
        {
            return PriceInSizeEnabled(currency?.IsoCode, epic);
        }

        public bool PriceInSizeEnabled(L2Order_Fix order, string epic)
        {
            return order != null && PriceInSizeEnabled(GetCurrency(order), epic);
        }

        #endregion

        #region Checks

        /// <summary>
        /// A warning when the quantity is above the size quoted at the touch on the order's side;
        /// null otherwise.
        /// </summary>
        public PriceInSizeWarning CheckPriceInSizeOTCDealTicket(L2Order_OTC l2OrderOtc, decimal quantity)
        {
            var epic = l2OrderOtc?.Instrument?.Symbol;
            var currency = GetCurrency(l2OrderOtc);
            if (epic == null || !PriceInSizeEnabled(currency, epic))
                return null;

            var ladder = GetPriceInSizeTierLadder(currency, epic);
            var buy = l2OrderOtc.Side != null && l2OrderOtc.Side.Direction == TradeDirection.Buy;
            // A buy is compared with the ask side and anything else, including a missing side,
            // with the bid side; both compare with tier 1's size.
            if (!(buy ? IsOutOfL1AskSize(ladder, quantity) : IsOutOfL1BidSize(ladder, quantity)))
                return null;

            var available = ladder[0].Size;
            string message;
            // Internal users get the fixed internal text; others get the external text filled with
            // quantity, available size and the instrument name, or the symbol when the definition
            // is not in the cache.
            if (UserManager.Instance.IGUser)
            {
                message = PriceInSizeConsts.PRICE_IN_SIZE_WARNING_INTERNALS;
            }
            else
            {
                var name = _instrumentDefinitionService != null && _instrumentDefinitionService.TryGetInstrumentFromCache(epic, out var instrument) && instrument != null
                    ? instrument.Name
                    : epic;
                message = string.Format(PriceInSizeConsts.PRICE_IN_SIZE_WARNING_EXTERNALS,
                    quantity.ToString(CultureInfo.CurrentCulture), available.ToString(CultureInfo.CurrentCulture), name);
            }

            return new PriceInSizeWarning(message, quantity, available);
        }

        /// <summary>
        /// The prices and sizes of the tier the order's quantity falls in; the given ones when price
        /// in size is off for the symbol or the quantity is within tier 1.
        /// </summary>
        public PriceInSizeUpdated GetPriceInSize(IPriceUpdateL1 update, IL2Order l2Order_Fix, double ask, double bid, decimal askVol, decimal bidVol)
        {
            var epic = update?.Symbol ?? l2Order_Fix?.Instrument?.Symbol;
            var currency = GetCurrency(l2Order_Fix);
            var ladder = GetPriceInSizeTierLadder(currency, epic);

            if (l2Order_Fix == null || ladder.Count == 0 || !PriceInSizeEnabled(currency, epic))
                return new PriceInSizeUpdated(ask, bid, askVol, bidVol, ladder);

            // A quantity above every tier takes the last, largest tier rather than no tier; e.g.
            // sizes 10, 20, 50 with quantity 60 use tier 3's prices. Within tier 1 the given L1
            // prices stay; otherwise both volumes become the tier's size.
            var tier = ladder.FirstOrDefault(t => l2Order_Fix.Quantity <= t.Size) ?? ladder[ladder.Count - 1];
            if (tier.Tier == 1)
                return new PriceInSizeUpdated(ask, bid, askVol, bidVol, ladder);

            return new PriceInSizeUpdated(tier.Ask, tier.Bid, tier.Size, tier.Size, ladder);
        }

        /// <summary>
        /// The minimum stop distance: the price-in-size one for an order above tier 1, else the
        /// rule's plain minimum.
        /// </summary>
        public decimal CalculateMinDistance(IInstrumentDistanceRule distanceRules, IL2Order l2OrderFix, EStopTypes eStopType)
        {
            if (distanceRules == null)
                return decimal.Zero;

            var epic = l2OrderFix?.Instrument?.Symbol;
            var currency = GetCurrency(l2OrderFix);
            // The price-in-size distance applies only when it is positive, the feature is on and
            // the quantity is above tier 1 on the order's side; otherwise the rule's
            // MinStopDistance text is parsed, giving zero when it is unreadable.
            if (l2OrderFix != null && distanceRules.MinStopDistancePiSCalculated > 0 && PriceInSizeEnabled(currency, epic))
            {
                var ladder = GetPriceInSizeTierLadder(currency, epic);
                var buy = l2OrderFix.Side != null && l2OrderFix.Side.Direction == TradeDirection.Buy;
                if (buy ? IsOutOfL1AskSize(ladder, l2OrderFix.Quantity) : IsOutOfL1BidSize(ladder, l2OrderFix.Quantity))
                    return distanceRules.MinStopDistancePiSCalculated;
            }

            return Utils.GetDecimal(distanceRules.MinStopDistance);
        }

        #endregion
    }
}
