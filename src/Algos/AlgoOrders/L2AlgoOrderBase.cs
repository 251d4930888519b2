using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    /// <summary>
    /// An algorithmic order as the deal ticket fills it in: the order fields, the chosen strategy and
    /// the account, turned into a FIX message by the strategy classes.
    /// </summary>
    public abstract class L2AlgoOrderBase
    {
        #region Constants
        /// <summary>
        /// FIX TZTimestamp with seconds and the UTC offset, e.g. 20240115-09:30:00+01:00; start and
        /// end times are written in this form.
        /// </summary>
        public const string TZTimeStampFormat = "yyyyMMdd-HH:mm:sszzz";

        /// <summary>
        /// FIX TZTimestamp without seconds, e.g. 20240115-09:30+01:00; read back when the first form
        /// does not match.
        /// </summary>
        public const string TZTimeStampFormat2 = "yyyyMMdd-HH:mmzzz";
        #endregion // Constants

        #region Properties
        public AlgorithmicStrategy Strategy { get; set; }

        public InstrumentDefinitionClass Instrument { get; set; }

        public decimal Size { get; set; }

        public decimal Price { get; set; }

        public decimal Bid { get; set; }

        public decimal Ask { get; set; }

        public AlgorithmicOrderType OrderType { get; set; }

        /// <summary>
        /// The order an amend replaces; empty for a new order.
        /// </summary>
        public string OriginalClientOrderId { get; set; }

        public TradeDirection Direction { get; set; }

        /// <summary>
        /// The account or profile the order is booked to.
        /// </summary>
        public IAllocationIdentifier SelectedIdentifier { get; set; }

        /// <summary>
        /// Sends the order as opening a position (PositionEffect O).
        /// </summary>
        public bool IsOpenOverride { get; set; }

        public string POA { get; set; }

        public ICommissionOverrideParams CommissionOverrideParams { get; set; }
        #endregion // Properties

        #region Abstract Methods
        /// <summary>
        /// The FIX message of the order under the given client order id, or null when the strategy
        /// parameters fail their schema.
        /// </summary>
        public abstract FixMessage GetFixMessage(string clientOrderId);

        /// <summary>
        /// Copies the strategy parameters of the trade into the strategy's XML model.
        /// </summary>
        public abstract void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade);
        #endregion // Abstract Methods

        #region Methods
        /// <summary>
        /// Writes the commission override into the message as FIX Commission and CommType (the
        /// type's code), the charges flag of the two override types and the comment; with no
        /// override the message carries none of them.
        /// </summary>
        public void SetCommissionOverride(FixMessage message)
        {
            message.TryRemove(FixTag.Commission);
            message.TryRemove(FixTag.CommType);
            message.TryRemove(FixTag.CommissionCharges);
            message.TryRemove(FixTag.L2XINT_CommissionOverrideComment);

            var commission = CommissionOverrideParams;
            if (commission == null || commission.CommissionType == CommissionType.NoCommissionOverride)
            {
                return;
            }

            message.Set(FixTag.CommType, commission.CommissionType.GetEnumDescription());

            string format;
            switch (commission.CommissionType)
            {
                case CommissionType.CommissionAmount:
                    format = CommissionAmountStringFormat.CommissionAmount;
                    break;
                case CommissionType.BasisPoints:
                    format = CommissionAmountStringFormat.BasisPoints;
                    break;
                case CommissionType.ElectronicTemplate:
                    format = CommissionAmountStringFormat.ElectronicTemplate;
                    break;
                case CommissionType.OverrideCommissionAndCharges:
                    format = CommissionAmountStringFormat.OverrideCommissionAndCharges;
                    message.Set(FixTag.CommissionCharges, CommissionCharges.OverrideCommissionAndCharges.GetEnumDescription());
                    break;
                default:
                    format = CommissionAmountStringFormat.OverrideCommission;
                    message.Set(FixTag.CommissionCharges, CommissionCharges.OverrideCommission.GetEnumDescription());
                    break;
            }

            message.Set(FixTag.Commission, commission.CommissionAmount.ToString(format, CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(commission.CommissionComment))
            {
                message.Set(FixTag.L2XINT_CommissionOverrideComment, commission.CommissionComment);
            }
        }
        #endregion // Methods

        #region Static Methods
        /// <summary>
        /// Validates the document against the strategy schema. A strategy with no schema loaded
        /// (see AlgorithmicOrderService.SetSchema) has nothing to check against and passes.
        /// </summary>
        public static bool ValidateXmlDoc(XmlDocument xmlDocument, XmlSchema schema)
        {
            if (xmlDocument == null)
            {
                return false;
            }

            if (schema == null)
            {
                return true;
            }

            var isValid = true;
            try
            {
                var schemas = new XmlSchemaSet();
                schemas.Add(schema);
                xmlDocument.Schemas = schemas;
                xmlDocument.Validate((sender, args) =>
                {
                    isValid = false;
                    Logger.LogError($"ALGO xml document: {args.Severity} {args.Message}");
                });
            }
            catch (Exception ex)
            {
                Logger.LogError("ALGO xml document could not be validated", ex);
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// The schema loaded for the strategy's order class, or null when none is loaded or the
        /// strategy is unknown.
        /// </summary>
        public static XmlSchema GetSchemaForStrategyType(AlgorithmicStrategyType strategyType)
        {
            switch (strategyType)
            {
                case AlgorithmicStrategyType.UbsVwap:
                    return UbsVolumeWeightedAveragePriceOrder.Schema;
                case AlgorithmicStrategyType.UbsVolumeInLine:
                    return UbsVolumeInLineOrder.Schema;
                case AlgorithmicStrategyType.UbsTwap:
                    return UbsTimeWeightedAveragePriceOrder.Schema;
                case AlgorithmicStrategyType.UbsSwoop:
                    return UbsSwoopOrder.Schema;
                case AlgorithmicStrategyType.UbsTap:
                    return UbsTapOrder.Schema;
                case AlgorithmicStrategyType.MsVwap:
                    return MsVolumeWeightedAveragePriceOrder.Schema;
                case AlgorithmicStrategyType.MsTargetPov:
                    return MsTargetPovOrder.Schema;
                case AlgorithmicStrategyType.MsTwap:
                    return MsTimeWeightedAveragePriceOrder.Schema;
                case AlgorithmicStrategyType.NeutralTap:
                    return NeutralTAPOrder.Schema;
                case AlgorithmicStrategyType.NeutralTwap:
                    return NeutralTimeWeightedAveragePriceOrder.Schema;
                case AlgorithmicStrategyType.NeutralVolumeInLine:
                    return NeutralVolumeInLineOrder.Schema;
                case AlgorithmicStrategyType.NeutralVwap:
                    return NeutralVolumeWeightedAveragePriceOrder.Schema;
                case AlgorithmicStrategyType.NeutralUrgency:
                    return NeutralUrgencyOrder.Schema;
                default:
                    return null;
            }
        }
        #endregion // Static Methods
    }
}
