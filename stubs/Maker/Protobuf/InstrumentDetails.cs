// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using ProtoBuf;

namespace CALRIRIX.Protobuf.Models
{
    /// <summary>
    /// Direct market access details; at most a few of the per-kind parts are set.
    /// </summary>
    [ProtoContract]
    public class DmaInstrumentDetails
    {
        [ProtoMember(1)]
        public string TradingSymbol { get; set; }

        [ProtoMember(2)]
        public StockInstrumentDetails StockInstrument { get; set; }

        [ProtoMember(3)]
        public ForexInstrumentDetails ForexInstrument { get; set; }

        [ProtoMember(4)]
        public TickedInstrumentDetails FutureInstrument { get; set; }

        [ProtoMember(5)]
        public TickedInstrumentDetails MultilegInstrument { get; set; }

        [ProtoMember(6)]
        public TickerInstrumentDetails OptionInstrument { get; set; }

        [ProtoMember(7)]
        public TickerInstrumentDetails ConstantLeverageInstrument { get; set; }

        [ProtoMember(8)]
        public TickerInstrumentDetails CoveredWarrantInstrument { get; set; }
    }

    [ProtoContract]
    public class StockInstrumentDetails
    {
        [ProtoMember(1)]
        public bool HasOrderBook { get; set; }

        [ProtoMember(2)]
        public bool HasQuoteBook { get; set; }

        [ProtoMember(3)]
        public bool EnabledForRsp { get; set; }

        [ProtoMember(4)]
        public string Ems { get; set; }

        [ProtoMember(5)]
        public string AverageDailyTurnover { get; set; }

        [ProtoMember(6)]
        public string MinReserveOrderValue { get; set; }
    }

    [ProtoContract]
    public class ForexInstrumentDetails
    {
        [ProtoMember(1)]
        public double ScalingFactor { get; set; }

        [ProtoMember(2)]
        public long LotSize { get; set; }
    }

    /// <summary>
    /// Future and multileg details: the RIC and the tick size.
    /// </summary>
    [ProtoContract]
    public class TickedInstrumentDetails
    {
        [ProtoMember(1)]
        public string Ric { get; set; }

        [ProtoMember(2)]
        public Tick Tick { get; set; }
    }

    /// <summary>
    /// Option, constant leverage and covered warrant details: the ticker and the expiry date text.
    /// </summary>
    [ProtoContract]
    public class TickerInstrumentDetails
    {
        [ProtoMember(1)]
        public string Ticker { get; set; }

        [ProtoMember(2)]
        public string ExpiryDate { get; set; }
    }

    /// <summary>
    /// A tick size as numerator over denominator, both as text.
    /// </summary>
    [ProtoContract]
    public class Tick
    {
        [ProtoMember(1)]
        public string Numerator { get; set; }

        [ProtoMember(2)]
        public string Denominator { get; set; }
    }

    /// <summary>
    /// Details of the house's own (OTC) instruments.
    /// </summary>
    [ProtoContract]
    public class IgInstrumentDetails
    {
        [ProtoMember(1)]
        public double ScalingFactor { get; set; }

        [ProtoMember(2)]
        public string Country { get; set; }

        [ProtoMember(3)]
        public LimitedRiskPremium LimitedRiskPremium { get; set; }

        [ProtoMember(4)]
        public string CrestOrResidual { get; set; }

        [ProtoMember(5)]
        public StringValue StrategyDescription { get; set; }

        [ProtoMember(6)]
        public bool TrailingStopAllowed { get; set; }

        [ProtoMember(7)]
        public string ExpiryDate { get; set; }

        [ProtoMember(8)]
        public bool MarketOrderAllowed { get; set; }

        [ProtoMember(9)]
        public bool Synthetic { get; set; }
    }

    /// <summary>
    /// The limited risk premium: an amount in points or as a percentage.
    /// </summary>
    [ProtoContract]
    public class LimitedRiskPremium
    {
        public enum Unit
        {
            Points = 0,
            Percentage = 1
        }

        [ProtoMember(1)]
        public string Value { get; set; }

        [ProtoMember(2)]
        public Unit unit { get; set; }
    }

    /// <summary>
    /// An optional text value (absent when the reference is null).
    /// </summary>
    [ProtoContract]
    public class StringValue
    {
        [ProtoMember(1)]
        public string Value { get; set; }
    }
}
