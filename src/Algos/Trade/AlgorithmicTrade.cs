/*
 * Plain mutable record of an algorithmic order's settings, covering strategy, side, timing, size,
 * price limits, urgency and commission overrides, with no validation and no change events. The
 * aggregator holds one instance and raises AlgorithmicTradeChanged only when a different instance
 * is assigned, so editing properties on the held instance notifies nobody.
 */
using System;
using CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Algos.Trade
{
    public class AlgorithmicTrade
    {
        private TradeDirection _direction;
        private AlgorithmicStrategyType _strategy;
        private AlgorithmicOrderType _orderType;
        /// <summary>
        /// The nullable fields distinguish "not set" from a real value: a null Size or Price is
        /// unset, whereas zero is a value. Bid and Ask are not nullable and read 0 until assigned.
        /// </summary>
        private AlgorithmicRiskAversionType? _riskAversion;
        private DateTime? _startTime;
        private DateTime? _endTime;

        private decimal? _size;
        private decimal? _price;
        private decimal? _completionPrice;
        private decimal? _percentageVolume;
        private bool _isIncludeOpen;
        private bool _isIncludeClose;
        private InstrumentDefinitionClass _instrument;
        private decimal _bid;
        private decimal _ask;
        private string _originalClientOrderId;
        private bool _isOpenOverride;
        private string _poa;
        /// <summary>
        /// Despite its name, this field backs UrgencyLevel, while _algorithmicUrgencyType2 backs
        /// BreachUrgencyLevel; the two hold different enum types and are independent.
        /// </summary>
        private AlgorithmicUrgencyLevelType _algorithmicUrgencyType;
        private BreachUrgencyValueType _algorithmicUrgencyType2;
        private ICommissionOverrideParams _commissionOverrideParams;

        /// <summary>
        /// This field has no initializer, unlike the aggregator's direction field, which is set to
        /// None, so a new trade holds the enum's zero value.
        /// </summary>
        public TradeDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }

        public AlgorithmicStrategyType Strategy
        {
            get => _strategy;
            set => _strategy = value;
        }

        /// <summary>
        /// Null means no risk aversion has been chosen.
        /// </summary>
        public AlgorithmicRiskAversionType? RiskAversion
        {
            get => _riskAversion;
            set => _riskAversion = value;
        }

        public AlgorithmicOrderType OrderType
        {
            get => _orderType;
            set => _orderType = value;
        }

        /// <summary>
        /// Either time may be null, and no ordering between them is enforced here.
        /// </summary>
        public DateTime? StartTime
        {
            get => _startTime;
            set => _startTime = value;
        }

        public DateTime? EndTime
        {
            get => _endTime;
            set => _endTime = value;
        }

        public decimal? Size
        {
            get => _size;
            set => _size = value;
        }

        public decimal? Price
        {
            get => _price;
            set => _price = value;
        }

        public string POA
        {
            get => _poa;
            set => _poa = value;
        }

        public decimal? CompletionPrice
        {
            get => _completionPrice;
            set => _completionPrice = value;
        }

        /// <summary>
        /// Nullable like Size; no range is enforced, so any decimal, including a negative one, is
        /// accepted.
        /// </summary>
        public decimal? PercentageVolume
        {
            get => _percentageVolume;
            set => _percentageVolume = value;
        }

        public bool IsIncludeOpen
        {
            get => _isIncludeOpen;
            set => _isIncludeOpen = value;
        }

        public bool IsIncludeClose
        {
            get => _isIncludeClose;
            set => _isIncludeClose = value;
        }

        public InstrumentDefinitionClass Instrument
        {
            get => _instrument;
            set => _instrument = value;
        }

        public decimal Bid
        {
            get => _bid;
            set => _bid = value;
        }

        public decimal Ask
        {
            get => _ask;
            set => _ask = value;
        }

        public string OriginalClientOrderId
        {
            get => _originalClientOrderId;
            set => _originalClientOrderId = value;
        }

        public bool IsOpenOverride
        {
            get => _isOpenOverride;
            set => _isOpenOverride = value;
        }

        public AlgorithmicUrgencyLevelType UrgencyLevel
        {
            get => _algorithmicUrgencyType;
            set => _algorithmicUrgencyType = value;
        }

        public ICommissionOverrideParams CommissionOverrideParams
        {
            get => _commissionOverrideParams;
            set => _commissionOverrideParams = value;
        }

        public BreachUrgencyValueType BreachUrgencyLevel
        {
            get => _algorithmicUrgencyType2;
            set => _algorithmicUrgencyType2 = value;
        }

        /// <summary>
        /// Any caller can read this value, but only code in this assembly can set it, and it stays
        /// null until set.
        /// </summary>
        public string BreachPercent { get; internal set; }
    }
}
