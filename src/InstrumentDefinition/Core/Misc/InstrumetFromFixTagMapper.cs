/*
 * Copies instrument definition fields out of a FIX message by tag, with one method per instrument
 * kind. Each method returns false when the message or instrument is null and true otherwise, so
 * true means the copy ran, not that any tag was present. Map overwrites every field it handles,
 * while MapLSE and MapOTC mostly fill only fields that are still null or empty, so values set
 * earlier take priority. Tag reads go through GetFromMsg, and yes/no tags go through
 * GetBoolFromMsg, which treats only "Y" as true.
 */
using CALRIRIX.Business.InstrumentDefinition.InstrumentTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentDefinition.Core.Misc
{
    public class InstrumetFromFixTagMapper : IInstrumetMapper<FixMessage>
    {     
        public bool Map(FixMessage msg, InstrumentDefinitionFields instrument)
        {
            if (msg == null || instrument == null)
                return false;

            instrument.RICCode = GetFromMsg(FixTag.HartinTickerDescription, msg);
            instrument.MTFTicker = GetFromMsg(FixTag.MTFTicker, msg);
            instrument.SymbolSfx = GetFromMsg(FixTag.SecuritySubType, msg);
            instrument.HasKeyInvestorsInformationDocument = GetFromMsg(FixTag.HasKeyInvestorsInformationDocument, msg);
            instrument.InstrumentType = GetFromMsg(FixTag.InstrumentType, msg);
            instrument.Isin = GetFromMsg(FixTag.ISIN, msg);
            instrument.BaseCur = GetFromMsg(FixTag.BaseCurrency, msg);
            instrument.Country = GetFromMsg(FixTag.Country, msg);
            // Name and SecurityDescription both take the Name tag, so they hold the same text
            // after Map.
            instrument.Name = GetFromMsg(FixTag.Name, msg);
            instrument.SecurityDescription = GetFromMsg(FixTag.Name, msg);
            // The divisor text is converted to decimal and back to a string, so the stored text is
            // decimal's current-culture ToString form rather than the raw tag text. Denominator
            // below reads the same tag as a decimal.
            instrument.TickDenominator = GetFromMsg(FixTag.TickRuleDivisor, msg).ConvertTo<decimal>().ToString();
            instrument.SiteType = GetFromMsg(FixTag.SiteType, msg);
            instrument.EMS = GetFromMsg(FixTag.EMS, msg);
            instrument.IDSource = GetFromMsg(FixTag.IDSource, msg).ConvertTo<long>(4).ToString();
            instrument.SecurityType = GetFromMsg(FixTag.SecurityType, msg);
            instrument.SecurityExchange = GetFromMsg(FixTag.SecurityExchange, msg);
            instrument.StrategyDescription = GetFromMsg(FixTag.AdditionalInstrumentDescription, msg);
            instrument.SOR_Value = GetFromMsg(FixTag.PublicSymbol, msg);
            instrument.ScalingFactor = GetFromMsg(FixTag.FXScalingFactor, msg);
            instrument.IsEnabledForRSP = GetBoolFromMsg(FixTag.IsRSPEnabled, msg);
            instrument.IsQuoteBook = GetBoolFromMsg(FixTag.IsQuoteBook, msg);
            instrument.IsOrderBook = GetBoolFromMsg(FixTag.IsOrderBook, msg);
            instrument.LRPremiumFactor = GetFromMsg(FixTag.LimitedRiskPremiumFactor, msg).ConvertTo<double?>();
            instrument.LRPremiumFactorUnit = InstrumetHelperCls.StringToLRPremiumFactorUnit(GetFromMsg(FixTag.LimitedRiskPremiumFactorUnit, msg));
            instrument.Denominator = GetFromMsg(FixTag.TickRuleDivisor, msg).ConvertTo<decimal>();
            instrument.Numerator = GetFromMsg(FixTag.TickRuleNumerator, msg).ConvertTo<decimal>();
            // Only a TradeSuspended value of "Y", in any case, marks the instrument Suspended.
            // "N", any other value or a missing tag leaves it Active.
            instrument.InstrumentStatus = GetBoolFromMsg(FixTag.TradeSuspended, msg) ? Instrument.InstrumentStatus.Suspended : Instrument.InstrumentStatus.Active;
            // The identifier's value comes from the Symbol already on the instrument, not from the
            // message, so Symbol must be set before Map runs for the identifier to carry it.
            instrument.Identifier = new InstrumentIdentifier() { Value = instrument.Symbol, Type = InstrumentIdentifier.IdentifierType.Ticker };
            instrument.nVersion = GetFromMsg(FixTag.VersionNumber, msg).ConvertTo<long>(0);

            return true;
        }

        public bool MapFuture(FixMessage msg, InstrumentDefinitionFuture instrument)
        {
            if (msg == null || instrument == null)
                return false;

            instrument.RICCodeFutures = GetFromMsg(FixTag.FuturesRICCode, msg);
            instrument.RICCodeMultileg = GetFromMsg(FixTag.MultilegRICCode, msg);
            return true;
        }

        public bool MapLSE(FixMessage msg, InstrumentDefinitionLSE instrument)
        {
            if (msg == null || instrument == null)
                return false;

            // Each of these four fields is filled only when it is null or empty, so a value set
            // earlier survives.
            if (string.IsNullOrEmpty(instrument.CrestOrResidual))
                instrument.CrestOrResidual = GetFromMsg(FixTag.CrestOrResidual, msg);

            if (string.IsNullOrEmpty(instrument.SectorCode))
                instrument.SectorCode = GetFromMsg(FixTag.ProductComplex, msg);

            if (string.IsNullOrEmpty(instrument.PTS))
                instrument.PTS = GetFromMsg(FixTag.MinOrderBlockSize, msg);

            // PTS and MinOrderReserveSize both come from MinOrderBlockSize. Here the number is
            // formatted with "0,0", which adds group separators and gives at least two digits:
            // 12500 becomes "12,500" and 5 becomes "05" under a comma-grouping culture.
            if (string.IsNullOrEmpty(instrument.MinOrderReserveSize))
                instrument.MinOrderReserveSize = $"{GetFromMsg(FixTag.MinOrderBlockSize, msg).ConvertTo<double>():0,0}";

            return true;
        }

        public bool MapOTC(FixMessage msg, InstrumentDefinitionOTC instrument)
        {
            if (msg == null || instrument == null)
                return false;

            // Set on every call from the EffectiveTime tag through the "Y" check, unlike the two
            // fill-if-empty fields below.
            instrument.TraillingStopsEnabled = GetBoolFromMsg(FixTag.EffectiveTime, msg);
            if (string.IsNullOrEmpty(instrument.Fix_Lot_Size))
                instrument.Fix_Lot_Size = GetFromMsg(FixTag.RoundLot, msg);

            if (string.IsNullOrEmpty(instrument.KnockoutRepeatingGroup))
                instrument.KnockoutRepeatingGroup = GetFromMsg(FixTag.MinOrderBlockSize, msg);
            return true;
        }

        public bool MapRENVOLIO(FixMessage msg, InstrumentDefinitionRENVOLIOCoveredWarrants instrument)
        {
            if (msg == null || instrument == null)
                return false;

            // ExpireDate changes only when the EndDate text is exactly in yyyy-MM-dd form;
            // otherwise the existing value is kept.
            if (InstrumetHelperCls.TryToGetExpireDate(msg.Get(FixTag.EndDate), out var expDate))
            {
                instrument.ExpireDate = expDate;
            }

            return true;
        }

        public int NumberOfChanges { get; set; }

        /// <summary>
        /// TryGet's boolean result is ignored; the method returns whatever TryGet leaves in the out
        /// value.
        /// </summary>
        private string GetFromMsg(FixTag tag, FixMessage msg)
        {
            msg.TryGet(tag, out string getValue);
            return getValue;
        }

        private bool GetBoolFromMsg(FixTag tag, FixMessage msg)
        {
            string valueTxt = GetFromMsg(tag, msg);
            // A null from GetFromMsg yields false; only a case-insensitive "Y" yields true.
            return string.Equals(valueTxt, "Y", System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
