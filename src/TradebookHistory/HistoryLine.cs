/*
 * A plain data holder with no behaviour: every member is an auto-property, so a HistoryLine is
 * only as consistent as the code that fills it. Nothing here keeps a display text in step with its
 * *Value twin. A writer that changes Price must also set PriceValue, or the shown text and the
 * number used for sorting will disagree.
 */
using System;

namespace CALRIRIX.Business.TradebookHistory
{
    /// <summary>
    /// One row of the order history: display texts of an order as TradebookHistoryModel parses
    /// them, with the numbers behind them (the *Value twins) for sorting and filtering.
    /// </summary>
    public class HistoryLine
    {
        /// <summary>
        /// Each text property is null until it is assigned, and it may also hold an empty string.
        /// Readers that show or compare these texts need to handle both cases.
        /// </summary>
        public string Account { get; set; }
        public string AccountSiteType { get; set; }
        public string AlgoCompletionPrice { get; set; }
        public string AlgoEndTime { get; set; }
        public string AlgoPctBreach { get; set; }
        public string AlgoPctVolumeCap { get; set; }
        public string AlgoPctVolumeTarget { get; set; }
        public string AlgoRiskAversion { get; set; }
        public string AlgoStartTime { get; set; }
        public string AlgoStrategy { get; set; }
        public string AlgoUrgency { get; set; }
        public string AveragePrice { get; set; }
        public string Channel { get; set; }
        public string Client { get; set; }
        public string ClientOrderId { get; set; }
        public string Currency { get; set; }
        public string Direction { get; set; }
        public string ExpiryDate { get; set; }
        public string Expiry_DateTime { get; set; }
        public string IDSource { get; set; }
        public string InstrumentExpireDate { get; set; }
        public string Isin { get; set; }
        public string MergeType { get; set; }
        public string OrderId { get; set; }
        public string OrderTypeLiteral { get; set; }
        public string OriginalStatusCode { get; set; }
        public string ParentOrderID { get; set; }
        public string Price { get; set; }
        public string PriceOriginal { get; set; }
        public string RejectReason { get; set; }
        public string SecurityID { get; set; }
        public string SecurityType { get; set; }
        public string SenderSubID { get; set; }
        public string SideForCancel { get; set; }
        public string SizeFilled { get; set; }
        public string SizeLeft { get; set; }
        public string SizeOriginal { get; set; }
        public string SizeTotal { get; set; }
        public string StatusName { get; set; }
        public string Stop_Price { get; set; }
        public string Symbol { get; set; }
        public string SymbolName { get; set; }
        public string SymbolSFX { get; set; }
        public string TradeType { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// No parsing happens in this class. A twin holds whatever number was assigned to it and
        /// stays null when none was, for example when the matching text was blank or was never set.
        /// </summary>
        public decimal? AlgoCompletionPriceValue { get; set; }
        public decimal? AlgoPctVolumeCapValue { get; set; }
        public decimal? AlgoPctVolumeTargetValue { get; set; }
        public decimal? AveragePriceValue { get; set; }
        public decimal? PriceValue { get; set; }
        public decimal? SizeFilledValue { get; set; }
        public decimal? SizeLeftValue { get; set; }
        public decimal? SizeTotalValue { get; set; }
        public decimal? Stop_PriceValue { get; set; }

        /// <summary>
        /// Both timestamps are non-nullable. A line whose timestamp is never assigned holds
        /// DateTime.MinValue rather than null, so sorting or filtering by date treats that line as
        /// the earliest.
        /// </summary>
        public DateTime OrderDateTime { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
