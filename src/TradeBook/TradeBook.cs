/*
 * Keeps one process-wide trade book that mirrors the order repository into a typed data set for
 * display. Repository changes reach OnOrderUpdate, are buffered, and are applied in batches by
 * FlushBuffers on the thread of the control given to Start. Price changes take the same route
 * through OnSymbolPriceChanged but only rewrite the tick delta column. Rows appear only after
 * Start, which subscribes to the repository and creates the price repository; Stop undoes both.
 * Both writing paths lock the orders table while they work and raise DataSetChanged when they
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// The trade book: today's orders of the user in the repository, mirrored into DataSet (one
    /// row per order) on the thread of the Control given to Start. Rows of orders that need prices
    /// get their tick delta from the L1 touch prices while EnablePriceUpdates is on.
    /// </summary>
    public sealed class TradeBook : ITradeBook, IDisposable
    {
        /// <summary>
        /// Guards creation of the single instance and its clearing in Dispose.
        /// </summary>
        private static readonly object _padlock = new object();
        private static TradeBook _instance;
        /// <summary>
        /// Static and volatile so every thread reads the latest setting without taking a lock.
        /// </summary>
        private static volatile bool _loggingEnabled = true;

        private readonly TradeBookDataSet _dataSet = new TradeBookDataSet();
        /// <summary>
        /// Only TestPerformance writes here, and it clears the table again before returning.
        /// </summary>
        private readonly TradeBookDataSet _dataSetAlwaysEmpty = new TradeBookDataSet();
        private readonly OrderRepository _repository = new OrderRepository();
        private readonly Dictionary<string, string> _comments = new Dictionary<string, string>();
        /// <summary>
        /// Holds date parts only, so requests and lookups ignore the time of day.
        /// </summary>
        private readonly HashSet<DateTime> _requestedDates = new HashSet<DateTime>();
        /// <summary>
        /// Order changes waiting for FlushBuffers; the list doubles as the lock that guards it.
        /// </summary>
        private readonly List<OrderUpdate> _pendingUpdates = new List<OrderUpdate>();
        private readonly object _sync = new object();
        /// <summary>
        /// Created in Start and set back to null in Stop, so readers copy it to a local first.
        /// </summary>
        private PriceRepository _priceRepository;
        private UniversalLauncher _launcher;
        private Control _control;
        private bool _enablePriceUpdates;
        private bool _started;

        private TradeBook()
        {
            // Re-raises the loader's events with the trade book as sender, so listeners never need
            // the loader itself.
            _repository.OrderLoader.OrdersDownloadCompleted += (s, e) => OrdersDownloadCompleted?.Invoke(this, e);
            _repository.OrderLoader.TradesDownloadCompleted += (s, e) => TradesDownloadCompleted?.Invoke(this, e);
        }

        public static TradeBook Instance
        {
            get
            {
                // The lock makes two threads racing on first use get the same object; after
                // Dispose the next call builds a fresh one.
                lock (_padlock)
                    return _instance ?? (_instance = new TradeBook());
            }
        }

        public static void WriteDebugLine(string text)
        {
            // The flag is read without a lock, so a change by EnableLogging can race with a line
            // already being written.
            if (_loggingEnabled)
                Logger.LogDebug("TradeBook: " + text);
        }

        /// <summary>
        /// Working orders: new, partially filled, replaced, pending new/cancel/replace.
        /// </summary>
        public static bool IsOrderActive(BaseOrder order)
        {
            // A null order counts as not working.
            if (order == null)
                return false;

            switch (order.StatusCode)
            {
                case "0":
                case "1":
                case "5":
                case "6":
                case "A":
                case "E":
                    return true;
                // Any status code not listed, including null, is treated as not working.
                default:
                    return false;
            }
        }

        #region Events

        public event EventHandler<OrdersDownloadCompletedEventArgs> OrdersDownloadCompleted;

        public event EventHandler<TradesDownloadCompletedEventArgs> TradesDownloadCompleted;

        public event EventHandler<DataSetChangedEventArgs> DataSetChanged;

        #endregion

        #region Properties

        public TradeBookDataSet DataSet
        {
            get { return _dataSet; }
        }

        public TradeBookDataSet DataSetAlwaysEmpty
        {
            get { return _dataSetAlwaysEmpty; }
        }

        public OrderRepository Repository
        {
            get { return _repository; }
        }

        public AccountManager AccountManager
        {
            get { return AccountManager.Instance; }
        }

        public bool IsTodayDataReady
        {
            get { return _repository.OrderLoader.IsTodayDataDownloaded; }
        }

        public bool EnablePriceUpdates
        {
            get { return _enablePriceUpdates; }
            set
            {
                // The value is kept even before Start, because Start passes it to the price
                // repository it creates.
                _enablePriceUpdates = value;
                if (_priceRepository != null)
                    _priceRepository.EnablePriceUpdates = value;
            }
        }

        #endregion

        #region Start / Stop

        /// <summary>
        /// Starts loading the book; DataSet is changed on the control's thread.
        /// </summary>
        public void Start(Control control)
        {
            lock (_sync)
            {
                // A second Start returns here, before a second price repository is created or
                // OnOrderUpdate is subscribed twice.
                if (_started)
                    return;
                _started = true;
                // Every later marshaling decision uses this control; null makes all work run on
                // the calling thread.
                _control = control;
            }

            _priceRepository = new PriceRepository();
            _priceRepository.SymbolPriceChanged += OnSymbolPriceChanged;
            _priceRepository.EnablePriceUpdates = _enablePriceUpdates;
            _launcher = new UniversalLauncher();

            // Subscribing before the loader starts means no order reported by the loader is missed
            // by the data set.
            _repository.OrderUpdateEvent += OnOrderUpdate;
            _repository.OrderLoader.Start();
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (!_started)
                    return;
                // Clearing the flag first lets a later Start run again after this Stop finishes.
                _started = false;
            }

            _repository.OrderLoader.Stop();
            _repository.OrderUpdateEvent -= OnOrderUpdate;

            // Stop keeps the repository and the data set as they are; only the feeds and price
            // interest are torn down.
            if (_priceRepository != null)
            {
                _priceRepository.SymbolPriceChanged -= OnSymbolPriceChanged;
                _priceRepository.Dispose();
                _priceRepository = null;
            }

            if (_launcher != null)
            {
                _launcher.Dispose();
                _launcher = null;
            }
        }

        public void Dispose()
        {
            // Stop runs first so no repository event reaches OnOrderUpdate while the repository is
            // being disposed.
            Stop();
            _repository.Dispose();

            lock (_padlock)
            {
                // Only clears the singleton if it is still this object, so a newer instance
                // survives.
                if (ReferenceEquals(_instance, this))
                    _instance = null;
            }
        }

        #endregion

        #region Requests

        public void RequestTrades(string clientOrderId)
        {
            _repository.OrderLoader.RequestTrades(clientOrderId);
        }

        public void RequestOrdersForHistoricalDate(DateTime date, string token)
        {
            // The date is recorded before the request is sent, so it counts as requested even if
            // the download never completes.
            lock (_requestedDates)
                _requestedDates.Add(date.Date);

            _repository.OrderLoader.RequestOrders(date, token);
        }

        public bool IsHistoryDateRequested(DateTime date)
        {
            lock (_requestedDates)
                return _requestedDates.Contains(date.Date);
        }

        public void AmendOrder(BaseOrder order)
        {
            _repository.AmendOrder(order);
        }

        public void SendWaveOrder(BaseOrder order)
        {
            _repository.SendWaveOrder(order);
        }

        /// <summary>
        /// Removes the order from the book.
        /// </summary>
        public void DeleteOrder(string clientOrderId)
        {
            _repository.DeleteOrder(clientOrderId);
        }

        public void LaunchL2Audit(string clientOrderId)
        {
            // Goes through Launcher, which creates a launcher on demand, so these calls also work
            // before Start or after Stop.
            Launcher.LaunchL2Audit(clientOrderId);
        }

        public bool IsInstrumentAccessAllowedL1(string symbol)
        {
            return Launcher.IsInstrumentAccessAllowedL1(symbol);
        }

        public bool IsInstrumentAccessAllowedL2(string symbol)
        {
            return Launcher.IsInstrumentAccessAllowedL2(symbol);
        }

        public bool CanLaunchNewsFund(string symbol)
        {
            return Launcher.CanLaunchNewsFund(symbol);
        }

        private UniversalLauncher Launcher
        {
            get { return _launcher ?? (_launcher = new UniversalLauncher()); }
        }

        #endregion

        #region Orders

        public BaseOrder GetOrderFromClientOrderID(string strClientOrderId)
        {
            return _repository.GetOrder(strClientOrderId);
        }

        public IBaseOrder GetOrderFromClientOrderIDEx(string strClientOrderId)
        {
            return _repository.GetOrder(strClientOrderId);
        }

        public List<BaseOrder> GetLatestOrdersSnapshot()
        {
            return _repository.GetOrders();
        }

        /// <summary>
        /// An account of the house rather than of the user: not among the user's own accounts.
        /// </summary>
        public bool IsIGAccount(string account)
        {
            // Null or empty is never a house account; any other account is one when AccountManager
            // does not know it.
            return !string.IsNullOrEmpty(account) && !AccountManager.HasAccount(account);
        }

        /// <summary>
        /// The user's master account when it pools sub-accounts.
        /// </summary>
        public bool IsIGOmnibusAccount(string account)
        {
            var master = AccountManager.MasterAccount;
            // True only when a master account exists, the user has sub-accounts, and the name
            // matches the master's, ignoring case.
            return master != null && AccountManager.HasSubAccounts &&
                   string.Equals(master.Account, account, StringComparison.OrdinalIgnoreCase);
        }

        public string GetOrderComment(string clientOrderId)
        {
            // A null id or an order without a comment gives an empty string, never null.
            lock (_comments)
                return clientOrderId != null && _comments.TryGetValue(clientOrderId, out var comment) ? comment : string.Empty;
        }

        public void SetOrderComment(string clientOrderId, string comment)
        {
            lock (_comments)
            {
                // An empty comment removes the entry rather than storing a blank, so
                // GetOrderComment falls back to empty.
                if (string.IsNullOrEmpty(comment))
                    _comments.Remove(clientOrderId);
                else
                    _comments[clientOrderId] = comment;
            }
        }

        /// <summary>
        /// Client order id of every order with its comment (empty when none).
        /// </summary>
        public Dictionary<string, string> GetOrderSequencesWithComments()
        {
            var result = new Dictionary<string, string>();
            // Works on a snapshot of the orders and takes the comment lock once per order.
            foreach (var order in _repository.GetOrders())
                result[order.ClientOrderId] = GetOrderComment(order.ClientOrderId);
            return result;
        }

        public int GetNumberOfPriceSubscriptions()
        {
            // Local copy because Stop may set the field to null between the check and the call;
            // before Start the count is 0.
            var priceRepository = _priceRepository;
            return priceRepository == null ? 0 : priceRepository.GetNumberOfPriceSubscriptions();
        }

        #endregion

        #region Data set

        private void OnOrderUpdate(OrderUpdate update)
        {
            bool schedule;
            // Only the update that finds the buffer empty schedules a flush. For example, three
            // updates arriving before the flush runs give one BeginInvoke and one flush that
            // applies all three.
            lock (_pendingUpdates)
            {
                _pendingUpdates.Add(update);
                schedule = _pendingUpdates.Count == 1;
            }

            if (!schedule)
                return;

            var control = _control;
            // With no control, no window handle yet, or a call already on the control's thread,
            // the flush runs at once on the calling thread.
            if (control != null && control.InvokeRequired && control.IsHandleCreated)
                control.BeginInvoke(new MethodInvoker(FlushBuffers));
            else
                FlushBuffers();
        }

        /// <summary>
        /// Applies the order changes received so far to DataSet.
        /// </summary>
        public void FlushBuffers()
        {
            List<OrderUpdate> updates;
            lock (_pendingUpdates)
            {
                // Copying and clearing under the lock lets updates that arrive during the apply
                // start a new batch and schedule a new flush.
                updates = new List<OrderUpdate>(_pendingUpdates);
                _pendingUpdates.Clear();
            }

            if (updates.Count == 0)
                return;

            var table = _dataSet.Orders;
            lock (table)
            {
                foreach (var update in updates)
                {
                    var order = update.Order;
                    // A delete marks the row deleted; AcceptChanges below then drops it. A missing
                    // row is skipped.
                    if (update.Operation == Operation.Delete)
                    {
                        table.FindByClientOrderId(order.ClientOrderId)?.Delete();
                        continue;
                    }

                    WriteRow(table, order);
                    SubscribePrice(order);
                }

                // Commits every row change at once, so the table holds no pending row states
                // between batches.
                table.AcceptChanges();
            }

            // False marks an order change; OnSymbolPriceChanged passes true for a price-only
            // change.
            DataSetChanged?.Invoke(this, new DataSetChangedEventArgs(false));
        }

        private void WriteRow(TradeBookDataSet.OrdersDataTable table, BaseOrder order)
        {
            var row = table.FindByClientOrderId(order.ClientOrderId);
            var isNew = row == null;
            if (isNew)
                row = table.NewOrdersRow();

            // The row is filled before it is added because the table's primary key is
            // ClientOrderId, and a row without it cannot be added.
            FillRow(row, order);

            if (isNew)
                table.Rows.Add(row);
        }

        private void FillRow(TradeBookDataSet.OrdersRow row, BaseOrder order)
        {
            string isin = null;
            string instrumentExpireDate = null;
            if (InstrumentDefinitionService.Instance.TryGetInstrumentFromCache(order.Symbol, out var instrument))
            {
                isin = instrument.Isin;
                if (instrument is InstrumentDefinitionRENVOLIOCoveredWarrants coveredWarrant)
                    instrumentExpireDate = coveredWarrant.ExpireDate.GetValueOrDefault().ToString("d");
            }

            // Nulls here are stored as DBNull by the row's indexer; ClientOrderId and v_Order_ref
            // both hold the client order id.
            row[TradeBookDataSet.OrdersDataTable.EColumns.ClientOrderId] = order.ClientOrderId;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Symbol] = order.Symbol;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Accounts] = order.Account;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Isin] = isin;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Client] = order.Client;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Order_ref] = order.ClientOrderId;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Order_ID] = order.OrderId;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Buy_Sell] = Utils.GetDirectionName(order.Direction);
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Type] = order.OrderTypeFriendly;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Channel] = order.Channel;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Currency] = order.Currency;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_AccountSiteType] = AccountSiteType.GetSiteTypeFullText(order.SiteType ?? string.Empty);
            // A set expiration time is shown as a time; otherwise the time-in-force text is shown
            // instead.
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Expiry_DateTime] = order.ExpirationTime != DateTime.MinValue
                ? order.ExpirationTime.ToString(Utils.EXPIRY_TIME_MS)
                : order.TimeInForceAsString;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Instrument_Expire_Date] = instrumentExpireDate;
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Order_DateTime] = DateOrNull(order.OrderDateTime);
            row[TradeBookDataSet.OrdersDataTable.EColumns.v_Last_Update] = DateOrNull(order.LastUpdate);
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Status] = order.StatusCode;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_FilterSymbolSfx] = order.FilterSymbolSfx;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size] = order.SizeTotal;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_filled] = order.SizeFilled;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_left] = order.SizeLeft;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Price] = order.Price;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Avg_Price] = order.AveragePrice;
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Stop_Price] = order.StopPrice;
            // Computing the delta also stores the touch price on the order.
            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Ticks_Delta] = TicksDelta(order);
        }

        private static object DateOrNull(DateTime value)
        {
            // DateTime.MinValue means "not set", so the cell becomes empty rather than holding a
            // year-one date.
            return value == DateTime.MinValue ? (object)null : value;
        }

        /// <summary>
        /// Gives the order the touch price (ask for a buy, bid for a sell) and returns the distance
        /// of the order's price from it in percent of the touch; double.MaxValue when either is
        /// unknown.
        /// </summary>
        private double TicksDelta(BaseOrder order)
        {
            var priceRepository = _priceRepository;
            var symbolPrice = priceRepository?.FindSymbolPrice(order.Symbol);
            if (symbolPrice == null)
                return double.MaxValue;

            // A buy is compared with the ask and a sell with the bid; a zero or negative touch
            // counts as unknown.
            var touch = order.Direction == GeneralFunctionLibrary.EnumTypes.TradeDirection.Buy ? symbolPrice.AskPrice : symbolPrice.BidPrice;
            if (touch <= 0)
                return double.MaxValue;

            // Without a cached instrument or tick matrix the tick size passed on is 0.
            var tickSize = InstrumentDefinitionService.Instance.TryGetInstrumentFromCache(order.Symbol, out var instrument) && instrument?.TickMatrix != null
                ? instrument.TickMatrix.GetTickSize(touch)
                : 0m;
            order.SetCurrentSymbolPrice(touch, tickSize);

            // Stop orders are measured by their stop price. For example, a buy with price 101 and
            // an ask of 100 gives |(101 − 100) / 100| × 100 = 1.0.
            var orderPrice = order.IsStopOrder ? order.StopPrice : order.Price;
            if (orderPrice == 0)
                return double.MaxValue;

            return Math.Abs((double)((orderPrice - touch) / touch) * 100);
        }

        private void SubscribePrice(BaseOrder order)
        {
            var priceRepository = _priceRepository;
            // Interest is added only for working orders that need prices and have a symbol; the
            // price repository is asked once per written row.
            if (priceRepository != null && order.NeedsPricingInformation && IsOrderActive(order) && !string.IsNullOrEmpty(order.Symbol))
                priceRepository.AddInterest(order.Symbol, order.SymbolSfx);
        }

        private void OnSymbolPriceChanged(List<SymbolPrice> symbols)
        {
            var control = _control;
            if (control != null && control.InvokeRequired && control.IsHandleCreated)
            {
                // Re-posts itself with the same list to the control's thread, so the table is only
                // written there when a handle exists.
                control.BeginInvoke(new SymbolPriceChangedDelegate(OnSymbolPriceChanged), symbols);
                return;
            }

            var table = _dataSet.Orders;
            lock (table)
            {
                foreach (var symbolPrice in symbols)
                {
                    // Only rows of orders in a changed symbol are rewritten, and only their tick
                    // delta column; orders with no row are skipped.
                    foreach (var order in _repository.GetOrdersBySymbol(symbolPrice.Symbol))
                    {
                        var row = table.FindByClientOrderId(order.ClientOrderId);
                        if (row != null)
                            row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Ticks_Delta] = TicksDelta(order);
                    }
                }

                table.AcceptChanges();
            }

            DataSetChanged?.Invoke(this, new DataSetChangedEventArgs(true));
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Rewrites every order's row from the repository.
        /// </summary>
        public void DoSomeManualChanges()
        {
            // Goes through OnOrderUpdate, so the rewrite is buffered and marshaled exactly like
            // real updates.
            foreach (var order in _repository.GetOrders())
                OnOrderUpdate(new OrderUpdate(order, Operation.Update));
        }

        public void TraceOrderSequences()
        {
            foreach (var pair in GetOrderSequencesWithComments())
                WriteDebugLine("Order " + pair.Key + (string.IsNullOrEmpty(pair.Value) ? string.Empty : " - " + pair.Value));
        }

        /// <summary>
        /// Times writing the current orders numberOfOrders times into DataSetAlwaysEmpty, which is
        /// emptied again afterwards.
        /// </summary>
        public void TestPerformance(int numberOfOrders)
        {
            var orders = _repository.GetOrders();
            // With no orders there is nothing to copy from, so no timing is written.
            if (orders.Count == 0)
                return;

            var table = _dataSetAlwaysEmpty.Orders;
            var watch = Stopwatch.StartNew();
            for (var i = 0; i < numberOfOrders; i++)
            {
                var row = table.NewOrdersRow();
                // Cycles through the orders: five rows from two orders use orders 0, 1, 0, 1, 0.
                // FillRow also sets each order's touch price.
                FillRow(row, orders[i % orders.Count]);
                // Overwriting the key with the loop index keeps rows from clashing on the primary
                // key when rows outnumber orders.
                row[TradeBookDataSet.OrdersDataTable.EColumns.ClientOrderId] = i.ToString();
                table.Rows.Add(row);
            }
            // The timing covers filling and adding rows only, not the Clear that follows.
            watch.Stop();
            table.Clear();

            WriteDebugLine("TestPerformance: " + numberOfOrders + " rows in " + watch.ElapsedMilliseconds + " ms");
        }

        public void DumpOrders()
        {
            foreach (var order in _repository.GetOrders())
                WriteDebugLine(order.ToString());
        }

        public void EnableLogging(bool enable)
        {
            _loggingEnabled = enable;
        }

        #endregion
    }
}
