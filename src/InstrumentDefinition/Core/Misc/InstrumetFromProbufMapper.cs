/*
 * Merges a protobuf Instrument into an existing instrument definition field by field, and counts
 * every field whose value differs in NumberOfChanges. Map handles the common fields and then, when
 * they are present, the DMA and IG detail blocks through MapDMA, MapIG and MapTick; the other Map
 * methods handle fields for specific instrument kinds. Most assignments go through SetOrUpdate or
 * SetOrUpdateEquals, which keep the old value when it is equal and otherwise take the new one and
 * raise the counter. The counter is never reset here, so it accumulates across calls until a
 * caller sets NumberOfChanges.
 */
using CALRIRIX.Business.InstrumentDefinition.InstrumentTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentDefinition.Core.Misc
{
    public class InstrumetFromProbufMapper : IInstrumetMapper<Instrument>
    {
        private int _numberOfChanges = 0;
        public int NumberOfChanges { get => _numberOfChanges; set { _numberOfChanges = value; } }


        public bool Map(Instrument msg, InstrumentDefinitionFields instrument)
        {
            if (msg == null || instrument == null)
                return false;

            instrument.Identifier = SetOrUpdate(instrument.Identifier, msg.Identifier);
            instrument.SymbolSfx = SetOrUpdate(instrument.SymbolSfx, msg.SymbolSfx);
            instrument.SecurityDescription = SetOrUpdate(instrument.SecurityDescription, msg.SecurityDescription);
            instrument.SiteType = SetOrUpdate(instrument.SiteType, msg.SiteType);
            instrument.InstrumentType = SetOrUpdate(instrument.InstrumentType, msg.InstrumentType);
            instrument.BaseCur = SetOrUpdate(instrument.BaseCur, msg.currencyBase);
            // Name and SecurityDescription both take msg.SecurityDescription, so a changed
            // description counts as two changes.
            instrument.Name = SetOrUpdate(instrument.Name, msg.SecurityDescription);
            instrument.Isin = SetOrUpdate(instrument.Isin, msg.SecurityId);
            instrument.SecurityExchange = SetOrUpdate(instrument.SecurityExchange, msg.SecurityExchange);
            instrument.HasKeyInvestorsInformationDocument = SetOrUpdate(instrument.HasKeyInvestorsInformationDocument, msg.KiidDocAvailable ? "Y" : "N");
            instrument.SecurityType = SetOrUpdate(instrument.SecurityType, GetSecurityType(msg.security_type));
            // Assigned directly rather than through SetOrUpdate, so it never adds to
            // NumberOfChanges.
            instrument.IDSource = "4";
            instrument.InstrumentStatus = SetOrUpdateEquals(instrument.InstrumentStatus, msg.instrument_status);
            instrument.IgInstrumentId = SetOrUpdate(instrument.IgInstrumentId, msg.IgInstrumentId);

            // Fields from the DMA and IG blocks are left untouched when a block is absent. MapIG
            // runs after MapDMA, so IG's ScalingFactor replaces the one MapDMA set.
            if (msg.DmaDetails != null)
                MapDMA(msg.DmaDetails, instrument);

            if (msg.IgDetails != null)
                MapIG(msg.IgDetails, instrument);

            instrument.nVersion = SetOrUpdate(instrument.nVersion,msg.VersionNumber);

            // Called after every field is merged, nVersion included, so it works on the updated
            // values.
            instrument.SetGeneralaHybridRequired();
            return true;

        }

        /// <summary>
        /// There is no null guard here, so both arguments must be non-null; the method always
        /// returns true.
        /// </summary>
        public bool MapLSE(Instrument msg, InstrumentDefinitionLSE instrument)
        {
            // When IgDetails is missing, the update value is null, which SetOrUpdate treats as a
            // change: CrestOrResidual is cleared and the counter rises.
            instrument.CrestOrResidual = SetOrUpdate(instrument.CrestOrResidual, msg.IgDetails?.CrestOrResidual);
            if (msg.DmaDetails != null && msg.DmaDetails.StockInstrument != null)
            {
                instrument.PTS = SetOrUpdate(instrument.PTS, msg.DmaDetails.StockInstrument.AverageDailyTurnover);
                instrument.MinOrderReserveSize = SetOrUpdate(instrument.MinOrderReserveSize, msg.DmaDetails.StockInstrument.MinReserveOrderValue);
            }
            instrument.SectorCode = SetOrUpdate(instrument.SectorCode,msg.Text);
            return true;
        }

        public bool MapOTC(Instrument msg, InstrumentDefinitionOTC instrument)
        {
            if (msg == null || instrument == null)
                return false;

            if (msg.IgDetails != null)
            {
                instrument.StrategyDescription = SetOrUpdate(instrument.StrategyDescription, msg.IgDetails.StrategyDescription?.Value);
                instrument.TraillingStopsEnabled = SetOrUpdate(instrument.TraillingStopsEnabled, msg.IgDetails.TrailingStopAllowed);
                // The parse result is ignored. On failure expDate is DateTime.MinValue, so
                // ExpireDate becomes MinValue and counts as a change unless it already held
                // MinValue.
                InstrumetHelperCls.TryToGetExpireDate(msg.IgDetails.ExpiryDate, out var expDate);
                instrument.ExpireDate = SetOrUpdateEquals(instrument.ExpireDate, expDate);
                instrument.IsMarketOrderAllowed = SetOrUpdate(instrument.IsMarketOrderAllowed, msg.IgDetails.MarketOrderAllowed);
            }

            if (msg.DmaDetails != null && msg.DmaDetails.ForexInstrument != null)
            {
                instrument.Fix_Lot_Size = SetOrUpdate(instrument.Fix_Lot_Size, msg.DmaDetails.ForexInstrument.LotSize.ToString());
            }

            if (msg.DmaDetails != null && msg.DmaDetails.StockInstrument != null)
            {
                instrument.KnockoutRepeatingGroup = SetOrUpdate(instrument.KnockoutRepeatingGroup, msg.DmaDetails.StockInstrument.AverageDailyTurnover);
            }

            return true;
        }

        public bool MapFuture(Instrument msg, InstrumentDefinitionFuture instrument)
        {
            // A missing DMA block returns false before any field changes.
            if (msg == null || instrument == null || msg.DmaDetails == null)
                return false;

            if (msg.DmaDetails.FutureInstrument != null)
            {
                instrument.RICCode = SetOrUpdate(instrument.RICCode, msg.DmaDetails.FutureInstrument.Ric);
                instrument.RICCodeFutures = SetOrUpdate(instrument.RICCodeFutures, msg.DmaDetails.FutureInstrument.Ric);
            }
            // When both the future and multileg blocks exist, the multileg Ric is applied second
            // and is the one RICCode keeps. If the two Rics differ, RICCode counts two changes.
            if (msg.DmaDetails.MultilegInstrument != null)
            {
                instrument.RICCode = SetOrUpdate(instrument.RICCode, msg.DmaDetails.MultilegInstrument.Ric);
                instrument.RICCodeMultileg = SetOrUpdate(instrument.RICCodeMultileg, msg.DmaDetails.MultilegInstrument.Ric);
            }
            return true;
        }

        /// <summary>
        /// Returns true only when a covered-warrant block exists. msg must be non-null, because it
        /// is dereferenced without a check.
        /// </summary>
        public bool MapRENVOLIO(Instrument msg, InstrumentDefinitionRENVOLIOCoveredWarrants instrument)
        {
            if (msg.DmaDetails != null && msg.DmaDetails.CoveredWarrantInstrument != null)
            {
                InstrumetHelperCls.TryToGetExpireDate(msg.DmaDetails.CoveredWarrantInstrument.ExpiryDate, out var expDate);
                instrument.ExpireDate = SetOrUpdateEquals(instrument.ExpireDate, expDate);
                return true;
            }
            return false;
        }

        private void MapDMA(DmaInstrumentDetails DmaMsg, InstrumentDefinitionFields instrument)
        {
            instrument.SOR_Value = SetOrUpdate(instrument.SOR_Value, DmaMsg.TradingSymbol);
            // With no forex block the update value is null, so ScalingFactor is cleared and
            // counted; within Map, MapIG can then set it again.
            instrument.ScalingFactor = SetOrUpdate(instrument.ScalingFactor, DmaMsg.ForexInstrument?.ScalingFactor.ToString());
            if (DmaMsg.StockInstrument != null)
            {
                instrument.IsOrderBook = SetOrUpdate(instrument.IsOrderBook, DmaMsg.StockInstrument.HasOrderBook);
                instrument.IsQuoteBook = SetOrUpdate(instrument.IsQuoteBook, DmaMsg.StockInstrument.HasQuoteBook);
                instrument.IsEnabledForRSP = SetOrUpdate(instrument.IsEnabledForRSP, DmaMsg.StockInstrument.EnabledForRsp);
                instrument.EMS = SetOrUpdate(instrument.EMS, DmaMsg.StockInstrument.Ems);
                instrument.TickMatrixName = "ADNT at least 10 but less than 80";
            }

            if (DmaMsg.FutureInstrument != null)
                MapTick(DmaMsg.FutureInstrument.Tick, instrument);

            // If both the future and multileg blocks are present, the multileg tick overwrites the
            // values from the future tick.
            if (DmaMsg.MultilegInstrument != null)
                MapTick(DmaMsg.MultilegInstrument.Tick, instrument);

            // Several blocks may set MTFTicker and the last one present wins: covered warrant over
            // constant leverage over option.
            if (DmaMsg.OptionInstrument != null)
                instrument.MTFTicker = SetOrUpdate(instrument.MTFTicker, DmaMsg.OptionInstrument.Ticker);

            if (DmaMsg.ConstantLeverageInstrument != null)
                instrument.MTFTicker = SetOrUpdate(instrument.MTFTicker, DmaMsg.ConstantLeverageInstrument.Ticker);

            if (DmaMsg.CoveredWarrantInstrument != null)
                instrument.MTFTicker = SetOrUpdate(instrument.MTFTicker, DmaMsg.CoveredWarrantInstrument.Ticker);
        }

        private void MapIG(IgInstrumentDetails IgMsg, InstrumentDefinitionFields instrument)
        {
            instrument.ScalingFactor = SetOrUpdate(instrument.ScalingFactor, IgMsg.ScalingFactor.ToString());
            instrument.Country = SetOrUpdate(instrument.Country, IgMsg.Country);
            // Without a limited-risk premium block, the LR factor and unit keep their previous
            // values.
            if (IgMsg.LimitedRiskPremium == null)
                return;
            instrument.LRPremiumFactor = SetOrUpdateEquals(instrument.LRPremiumFactor, IgMsg.LimitedRiskPremium.Value.ConvertTo<double?>());
            instrument.LRPremiumFactorUnit = SetOrUpdateEquals(instrument.LRPremiumFactorUnit, GetUnit(IgMsg.LimitedRiskPremium.unit));
        }

        private void MapTick(Tick tick, InstrumentDefinitionFields instrument)
        {
            // The same denominator is stored twice: as raw text in TickDenominator and converted
            // to decimal in Denominator.
            instrument.TickDenominator = SetOrUpdate(instrument.TickDenominator, tick.Denominator);
            instrument.Denominator = SetOrUpdate(instrument.Denominator, tick.Denominator.ConvertTo<decimal>());
            instrument.Numerator = SetOrUpdate(instrument.Numerator, tick.Numerator.ConvertTo<decimal>());
        }

        /// <summary>
        /// Returns updateValue and counts a change when updateValue is null or compares unequal;
        /// otherwise returns the current value without counting. Example: with a current value of
        /// "GBP", an update of "GBP" keeps "GBP" uncounted, "EUR" returns "EUR" and counts one, and
        /// null returns null and counts one, which clears the field. For non-nullable value types
        /// such as bool or decimal the null test is always false, so only CompareTo decides.
        /// </summary>
        private S SetOrUpdate<S>(S propety, S updateValue) where S : System.IComparable<S>
        {
            if (updateValue == null || updateValue.CompareTo(propety) != 0)
            {
                _numberOfChanges++;
                return updateValue;
            }

            return propety;
        }
        /// <summary>
        /// Follows the same rule as SetOrUpdate but tests with Equals; here it is used for enums,
        /// DateTime and nullable doubles. Equals is called on the current value, so that value must
        /// not be a null reference when updateValue is non-null. The callers here pass only value
        /// types and nullables, for which this holds.
        /// </summary>
        private S SetOrUpdateEquals<S>(S propety, S updateValue)
        {
            if (updateValue == null || !propety.Equals(updateValue))
            {
                _numberOfChanges++;
                return updateValue;
            }

            return propety;
        }

        /// <summary>
        /// Maps each listed protobuf security type to its text code; any other value yields "NONE".
        /// </summary>
        private string GetSecurityType(Instrument.SecurityType type)
        {
            switch (type)
            {
                case Instrument.SecurityType.Cs:
                    {
                        return "CS";
                    }
                case Instrument.SecurityType.Fut:
                    {
                        return "FUT";
                    }
                case Instrument.SecurityType.For:
                    {
                        return "FOR";
                    }
                case Instrument.SecurityType.Opt:
                    {
                        return "OPT";
                    }
                case Instrument.SecurityType.Mleg:
                    {
                        return "MLEG";
                    }
                case Instrument.SecurityType.War:
                    {
                        return "WAR";
                    }
                case Instrument.SecurityType.L2xcon:
                    {
                        return "L2_XCON";
                    }
                default:
                    return "NONE";
            }
        }

        /// <summary>
        /// Points and percentage map to Pts and Pct; every other unit maps to None.
        /// </summary>
        private LimitedRiskPremiumFactorUnit GetUnit(LimitedRiskPremium.Unit unit)
        {
            switch (unit)
            {
                case LimitedRiskPremium.Unit.Points:
                    return LimitedRiskPremiumFactorUnit.Pts;
                case LimitedRiskPremium.Unit.Percentage:
                    return LimitedRiskPremiumFactorUnit.Pct;
                default:
                    return LimitedRiskPremiumFactorUnit.None;
            }
        }
    }
}
