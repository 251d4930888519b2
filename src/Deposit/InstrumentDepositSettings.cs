/*
 * Carries the instrument details needed for deposit handling: symbol, type, betting and CFD flags,
 * lot size and optional limited-risk premium data. Two factory methods build these details from an
 * instrument definition or from an order. Both return a settings object even for null input,
 * leaving every field at its default, such as a null symbol, a zero lot size and null
 * LimitedRiskData.
 */
using CALRIRIX.Business.BetSplits;
using CALRIRIX.Business.Utilities.Converters;

namespace CALRIRIX.Business.Deposit
{
    public class InstrumentDepositSettings : IInstrumentDepositSettings
    {
        decimal _lotSize;
        LimitedRiskData _limitedRiskData;
        InstrumentTypeEnum _instrumentType;
        string _symbol;
        bool _isBetting;
        bool _isCFD;

        #region Public properties

        public decimal LotSize
        {
            get => _lotSize;
            set => _lotSize = value;
        }

        public InstrumentTypeEnum InstrumentType
        {
            get => _instrumentType;
            set => _instrumentType = value;
        }

        public string Symbol
        {
            get => _symbol;
            set => _symbol = value;
        }

        public bool IsBetting
        {
            get => _isBetting;
            set => _isBetting = value;
        }

        public bool IsCFD
        {
            get => _isCFD;
            set => _isCFD = value;
        }

        public LimitedRiskData LimitedRiskData
        {
            get => _limitedRiskData;
            set => _limitedRiskData = value;
        }
        #endregion

        /// <summary>
        /// Copies the values straight from the definition, with the lot size looked up through the
        /// shared InstrumentDefinitionService. LimitedRiskData is never set here.
        /// </summary>
        public static IInstrumentDepositSettings FromInstrument(InstrumentDefinitionClass instrument)
        {
            InstrumentDepositSettings instrumentDepositSettings = new();

            if (instrument is not null)
            {
                instrumentDepositSettings.Symbol = instrument.Symbol;
                instrumentDepositSettings.InstrumentType = StringToInstrumentTypeEnum.GetInstrumentType(instrument.InstrumentType);
                instrumentDepositSettings.IsBetting = instrument.IsBetting;
                instrumentDepositSettings.IsCFD = instrument.IsCFD;
                instrumentDepositSettings.LotSize = InstrumentDefinitionOTC.TryGetLotSizeFromInstrument(instrument, InstrumentDefinitionService.Instance);
            }

            return instrumentDepositSettings;
        }

        public static IInstrumentDepositSettings FromOrder(L2Order_Fix order)
        {
            InstrumentDepositSettings instrumentDepositSettings = new InstrumentDepositSettings();

            if (order is not null && order.Instrument is not null)
            {
                // The symbol comes from the OTC parent instrument when the lookup finds one,
                // otherwise from the order. Type, flags and lot size still come from the order's
                // own instrument.
                var parent =  SORLookupService.SORLookup.Instance.GetOTCParentInstrument(order.Instrument);
                instrumentDepositSettings.Symbol = parent is not null ? parent.Symbol : order.Symbol;
                instrumentDepositSettings.InstrumentType = StringToInstrumentTypeEnum.GetInstrumentType(order.Instrument.InstrumentType);
                instrumentDepositSettings.IsBetting = order.Instrument.IsBetting;
                instrumentDepositSettings.IsCFD = order.Instrument.IsCFD;
                instrumentDepositSettings.LotSize = InstrumentDefinitionOTC.TryGetLotSizeFromInstrument(order.Instrument, InstrumentDefinitionService.Instance);
                // Premium data is attached only for controlled-risk orders whose instrument is an
                // InstrumentDefinitionOTC. Otherwise LimitedRiskData stays null.
                if (order.ControlledRisk)
                {
                    InstrumentDefinitionOTC instrumentOtc = order.Instrument as InstrumentDefinitionOTC;

                    if(instrumentOtc is not null)
                    {
                        instrumentDepositSettings.LimitedRiskData = new LimitedRiskData(instrumentOtc.LRPremiumFactor, instrumentOtc.LRPremiumFactorUnit);
                    }
                }
            }

            return instrumentDepositSettings;
        }
    }
}
