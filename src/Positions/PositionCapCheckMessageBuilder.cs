/*
 * Builds the cap check request for closing a list of positions. BuildMessage sets the header
 * fields and one total count, then walks the positions in list order. BuildPositionEntry turns
 * each position into a group entry: it hands the closing-order fields to the inherited
 * BuildOneBetInputOrderMessage, then writes the position id into OrderID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Positions
{
    /// <summary>
    /// The cap check request ("UCAP") for closing open positions: a NoOrders group with one entry
    /// per position, each the closing order (opposite side, the volume to use, the position's
    /// levels as absolute levels) with the position id in OrderID. The cap check service adds the
    /// request id.
    /// </summary>
    public class PositionCapCheckMessageBuilder : CapCheckMessageBuilder
    {
        private readonly IList<IL2Position> _positions;
        private readonly IUserManager _userManager;

        /// <summary>
        /// The list is kept by reference, not copied, so positions added or removed before
        /// BuildMessage runs are included; null for either argument throws ArgumentNullException.
        /// </summary>
        public PositionCapCheckMessageBuilder(IList<IL2Position> positions, IUserManager userManager)
        {
            if (positions == null)
                throw new ArgumentNullException("positions");
            if (userManager == null)
                throw new ArgumentNullException("userManager");

            _positions = positions;
            _userManager = userManager;
        }

        protected override void BuildMessage(FixMessage msg)
        {
            // One count feeds both TotNoOrders and the NoOrders group, so the two always agree;
            // the invariant culture keeps it plain digits, e.g. three positions give "3".
            string count = _positions.Count.ToString(CultureInfo.InvariantCulture);

            msg.Set(FixTag.MsgType, CapCheckConstants.MESSAGETYPE_CAPCHECK);
            msg.Set(FixTag.SenderCompID, _userManager.L2UserName);
            msg.Set(FixTag.SendingTime, "<SENDING_TIME>");
            msg.Set(FixTag.L2ClientVersion, "<L2VERSION>");
            msg.Set(FixTag.TotNoOrders, count);

            FixComplexEntry group = new FixComplexEntry(FixTag.NoOrders, count);
            foreach (IL2Position position in _positions)
            {
                FixSimpleEntrySortedDictionary entry = new FixSimpleEntrySortedDictionary();
                BuildPositionEntry(entry, position);
                group.Add(entry);
            }
            msg.Set(group);
        }

        /// <summary>
        /// Order type and time in force follow the close order: limit and "4" for OTC instruments,
        /// market and "3" for the others.
        /// </summary>
        private static void BuildPositionEntry(FixSimpleEntrySortedDictionary entry, IL2Position position)
        {
            InstrumentDefinitionClass instrument = position.Instrument;
            bool otc = instrument is InstrumentDefinitionOTC;
            // A scale factor of zero or below is replaced by 1, so 0 gives 1 while 0.01 is passed
            // on as 0.01.
            double scaleFactor = position.ScaleFactor > decimal.Zero ? Convert.ToDouble(position.ScaleFactor) : 1;
            // Used only as the source of the symbol, when the position has no instrument.
            L2Order order = position as L2Order;

            // The premium factor is sent only for guaranteed stops, and a NaN factor is sent as
            // none.
            double? premiumFactor = position.GuaranteedStop ? position.LimitedRiskPremiumFactor : null;
            if (premiumFactor.HasValue && double.IsNaN(premiumFactor.Value))
                premiumFactor = null;

            // SideBool true gives FIX side "2" (sell) and false gives "1" (buy), so the entry
            // trades against the position.
            BuildOneBetInputOrderMessage(entry,
                position.Account,
                position.VolToUse.ToString(CultureInfo.InvariantCulture),
                null,
                otc ? OrderType.Limit : OrderType.Market,
                otc ? "4" : "3",
                false,
                position.Currency != null ? position.Currency.IsoCode : null,
                scaleFactor,
                null,
                null,
                instrument != null && instrument.StrategyDescription != null ? instrument.StrategyDescription : string.Empty,
                instrument != null ? instrument.Symbol : (order != null ? order.Symbol : null),
                position.SideBool ? "2" : "1",
                position.TrailingStop,
                position.GuaranteedStop,
                position.TrailingStep,
                position.TrailingDistance,
                position.StopLevel,
                null,
                position.LimitLevel,
                null,
                true,
                position.BidPx,
                position.AskPx,
                position.Price,
                premiumFactor,
                false,
                null);

            // Written after the order fields so each group entry can be matched back to its
            // position.
            entry.Set(FixTag.OrderID, position.PositionId);
        }
    }
}
