using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// Order and trade book. Start takes a Windows Forms Control, and Stop and Dispose end its
    /// work.
    /// </summary>
    public interface ITradeBook
    {
        TradeBookDataSet DataSet { get; }
        /// <summary>
        /// A second data set that is kept separate from DataSet.
        /// </summary>
        TradeBookDataSet DataSetAlwaysEmpty { get; }
        CALRIRIX.Business.TradeBook.DataModel.IBaseOrder GetOrderFromClientOrderIDEx(string strClientOrderId);

        AccountManager AccountManager { get; }

        /// <summary>
        /// Fired when orders for particular date
        /// have been downloaded
        /// </summary>
        event EventHandler<OrdersDownloadCompletedEventArgs> OrdersDownloadCompleted;

        /// <summary>
        /// Fired when trades for particular date
        /// have been downloaded
        /// </summary>
        event EventHandler<TradesDownloadCompletedEventArgs> TradesDownloadCompleted;

        event EventHandler<DataSetChangedEventArgs> DataSetChanged;

        /// <summary>
        /// Reports whether today's data is ready to use.
        /// </summary>
        bool IsTodayDataReady { get; }

        /// <summary>
        /// Enable/disable subscription to
        /// market data updates
        /// </summary>
        bool EnablePriceUpdates { get; set; }

        OrderRepository Repository { get; }

        bool IsIGAccount(string account);

        bool IsIGOmnibusAccount(string account);

        void Start(Control control);

        void Stop();

        void RequestTrades(string clientOrderId);

        /// <summary>
        /// Requests orders for a past date; the token is passed along with the request.
        /// </summary>
        void RequestOrdersForHistoricalDate(DateTime date, string token);

        /// <summary>
        /// Reports whether orders for the given date have already been requested.
        /// </summary>
        bool IsHistoryDateRequested(DateTime date);

        void FlushBuffers();

        void DoSomeManualChanges();

        void AmendOrder(BaseOrder order);

        void DeleteOrder(string clientOrderId);

        void LaunchL2Audit(string clientOrderId);

        void Dispose();

        string GetOrderComment(string clientOrderId);

        void SetOrderComment(string clientOrderId, string comment);

        void TraceOrderSequences();

        void TestPerformance(int numberOfOrders);

        Dictionary<string, string> GetOrderSequencesWithComments();

        BaseOrder GetOrderFromClientOrderID(string strClientOrderId);

        bool IsInstrumentAccessAllowedL1(string symbol);

        bool IsInstrumentAccessAllowedL2(string symbol);

        bool CanLaunchNewsFund(string symbol);

        int GetNumberOfPriceSubscriptions();

        void DumpOrders();

        /// <summary>
        /// Waves are released by BetInput, they need to talk to specific components to re-enable black box
        /// => e.g. OTC components have to recalculate/reset their values on wave releases
        /// </summary>
        /// <param name="order"></param>
        void SendWaveOrder(BaseOrder order);

        /// <summary>
        /// Misc debugging only. Is used to counter-counter-act an excessive amount of debug code.
        /// </summary>
        /// <param name="enable">Whether to switch off/on the debug.</param>
        void EnableLogging(bool enable);
    }
}
