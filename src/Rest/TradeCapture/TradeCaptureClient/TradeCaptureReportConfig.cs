using System;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient
{
    /// <summary>
    /// Config of the internal trade report service, "tradecapture/reports" on the trade capture
    /// server: a new report is posted to it, a report is read at reports/{id}, and a report is
    /// deleted or amended (replaced by the report in the body) at reports/{id}/{deleteId}, where
    /// deleteId is the id of the delete itself.
    /// </summary>
    public class TradeCaptureReportConfig : TradeCaptureRestConfig<TradeCaptureReport>
    {
        private const string ReportsPath = "tradecapture/reports";

        /// <summary>
        /// The reports collection, to post a new report to.
        /// </summary>
        public TradeCaptureReportConfig() : base(ReportsPath)
        {
        }

        /// <summary>
        /// One report, to read.
        /// </summary>
        public TradeCaptureReportConfig(string tradeReportId)
            : base(ReportsPath + "/" + Uri.EscapeDataString(tradeReportId ?? string.Empty))
        {
        }

        /// <summary>
        /// One report and the id of the delete that removes it, to delete or amend it.
        /// </summary>
        public TradeCaptureReportConfig(string tradeReportId, string deleteTradeReportId)
            : base(ReportsPath + "/" + Uri.EscapeDataString(tradeReportId ?? string.Empty) + "/" + Uri.EscapeDataString(deleteTradeReportId ?? string.Empty))
        {
        }
    }
}
