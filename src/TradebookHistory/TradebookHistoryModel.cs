/*
 * Loads historical trade-book orders page by page, turns the raw FIX-tagged records into display
 * rows and decides which row actions are allowed. RequestHistory starts a new query and
 * RequestNextPage continues it, and each hands a fresh GUID token to the order loader. The
 * callbacks drop any response whose token is no longer current, note where the next page should
 * start, parse the orders, and raise NewResultsEvent or NextPageEvent. The token, the current
 * query and the paging cursor are shared between requests and callbacks, and every read and write
 * of them happens under one lock. CanAmend, IsWaveSendingAllowed, SendWave, AmendOrder and
 * CancelOrder look up the live order in the TradeBook repository, or pass a row's fields on to the
 * loader.
 */
namespace CALRIRIX.Business.TradebookHistory
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Algos.AlgoOrders;
    using Algos.Enumerations;
    using Algos.RiskAversionService;
    using Algos.StrategyService;
    using Algos.Trade;

    using GeneralFunctionLibrary;
    using GeneralFunctionLibrary.Fix;
    using GeneralFunctionLibrary.RemoteConfigSystem;

    using AccountManagement;

    using Messaging.RemoteLogging;
    using TradeBook;
    using TradeBook.DataModel;
    using TradeCaptureService;

    public class TradebookHistoryModel
    {
        #region Events

        /// <summary>
        /// Signature shared by both result events; the args carry the parsed orders, the request
        /// token and whether more pages remain.
        /// </summary>
        public delegate void NewResultsHandler(object sender, HistoryResultsArgs e);

        /// <summary>
        /// Raised with the first page of a query started by RequestHistory.
        /// </summary>
        public event NewResultsHandler NewResultsEvent;

        /// <summary>
        /// Raised with each later page fetched by RequestNextPage, so listeners can append rows
        /// rather than replace them.
        /// </summary>
        public event NewResultsHandler NextPageEvent;

        /// <summary>
        /// The token is passed as the second argument of HistoryResultsArgs, so listeners get the
        /// request's GUID in the account slot.
        /// </summary>
        private void RaiseNewResultsEvent(ParsedOrders results, string account, bool incompleteResponse)
        {
            NewResultsEvent?.Invoke(this, new HistoryResultsArgs(results, account, incompleteResponse));
        }

        private void RaiseNextPageEvent(ParsedOrders results, string account, bool incompleteResponse)
        {
            NextPageEvent?.Invoke(this, new HistoryResultsArgs(results, account, incompleteResponse));
        }

        #endregion

        #region Fields

        /// <summary>
        /// The filter set of the latest RequestHistory call; RequestNextPage reuses and updates
        /// this same object.
        /// </summary>
        private HistoricalQuery _currentQuery = new HistoricalQuery();

        /// <summary>
        /// Paging cursor: the LastUpdateTime of the last incomplete response, or empty once a
        /// response says no more data follows.
        /// </summary>
        private string _lastUpdateTime = String.Empty;
        /// <summary>
        /// Guards _token, _lastUpdateTime and _currentQuery, which requests and loader callbacks
        /// both touch.
        /// </summary>
        private readonly object _padLock = new object();
        /// <summary>
        /// GUID of the latest request; a callback whose token differs is stale and is ignored.
        /// </summary>
        private string _token = String.Empty;

        #endregion

        #region Public Methods

        /// <summary>
        /// The TradeBook singleton, which gives access to the order repository, the order loader
        /// and the account manager.
        /// </summary>
        private CALRIRIX.Business.TradeBook.TradeBook _business = CALRIRIX.Business.TradeBook.TradeBook.Instance;

        /// <summary>
        /// Label used as the row Type for trade reports, and compared case-insensitively with the
        /// order type literal.
        /// </summary>
        private string _trName = "Trade Report";
        /// <summary>
        /// Label used as the row Type, and sometimes the order type literal, for off-book trades.
        /// </summary>
        private string _channelOffBook = "Off Book";

        /// <summary>
        /// Making a new token means any response still in flight no longer matches and is dropped,
        /// and clearing the cursor means a later next-page request starts with no last update time.
        /// </summary>
        public void Reset()
        {
            lock (_padLock)
            {
                _token = Guid.NewGuid().ToString();
                _lastUpdateTime = String.Empty;
            }
        }

        /// <summary>
        /// Each call replaces the query, token and cursor, so results from any earlier request or
        /// page are ignored once they arrive.
        /// </summary>
        public void RequestHistory(DateTime selectedFrom, DateTime selectedTo,
                                   List<string> accounts, List<string> types, List<string> ISINs, List<string> symbols, string direction, List<string> clientIDs, OrderStatusInclusion statuses, bool includeHFT = false)
        {
            string token = String.Empty;
            HistoricalQuery query = null;
            lock (_padLock)
            {
                _token = Guid.NewGuid().ToString();
                _lastUpdateTime = String.Empty;
                _currentQuery = new HistoricalQuery
                    {
                        DayTimeFrom = selectedFrom,
                        DayTimeTo = selectedTo,
                        Accounts = accounts,
                        ISINs=ISINs,
                        Symbols=symbols,
                        Direction=direction,
                        ClientIDs=clientIDs,
                        Statuses=statuses,
                        Types=types,
                        IncludeHFT=includeHFT
                    };

                // Token and query are copied into locals under the lock so the loader call below
                // can run outside it.
                token = _token;
                query = _currentQuery;
            }

            // HistoryResponse is the callback, so this query's results arrive through
            // NewResultsEvent.
            _business.Repository.OrderLoader.RequestHistoricalDate(query, token, HistoryResponse);
        }

        /// <summary>
        /// Continues the current query from where the last incomplete response stopped; it assumes
        /// RequestHistory or Reset has run before.
        /// </summary>
        public void RequestNextPage()
        {
            string token = String.Empty;
            HistoricalQuery query = null;
            lock (_padLock)
            {
                // A new token here also voids any first-page or earlier page response still
                // pending.
                _token = Guid.NewGuid().ToString();
                token = _token;
                // Writes the saved cursor into the shared query object, so the loader is asked for
                // records after that point.
                _currentQuery.LastUpdateTime = _lastUpdateTime;
                query = _currentQuery;
            }

            // NextPageResponse is the callback, so this page arrives through NextPageEvent.
            _business.Repository.OrderLoader.RequestHistoricalDate(query, token, NextPageResponse);
        }

        /// <summary>
        /// Callback for RequestNextPage; works like HistoryResponse apart from the event it raises.
        /// </summary>
        private void NextPageResponse(string token, HistoryResponseArgs response)
        {
            string processId = String.Empty;
            lock (_padLock)
            {
                // Stale response: a newer request has replaced the token, so nothing is parsed and
                // no event fires.
                if (token != _token) return;
                processId = _token;
                // Keeps the cursor only while the server reports more data; a complete response
                // clears it.
                if (response.IncompleteResponse) _lastUpdateTime = response.LastUpdateTime;
                else _lastUpdateTime = String.Empty;
            }

            List<FixSimpleEntrySortedDictionary> orders = response.Orders;
            // Performance log lines bracket parsing, stamped in UTC and tagged with the token so
            // both lines of one response can be matched.
            RemoteLogger.Instance.LogPerformance(RemoteConfigService.Instance.GetUserAccount(), "TradebookHistory Parsing - " + DateTime.Now.ToUniversalTime().ToString("yyyyMMdd-HH:mm:ss.fff") + " " + processId, "Performance Tracker");
            ParsedOrders parsedOrders = ParseOrders(orders);
            RemoteLogger.Instance.LogPerformance(RemoteConfigService.Instance.GetUserAccount(), "TradebookHistory Parsed - " + DateTime.Now.ToUniversalTime().ToString("yyyyMMdd-HH:mm:ss.fff") + " " + processId, "Performance Tracker");
            RaiseNextPageEvent(parsedOrders, processId, response.IncompleteResponse);
        }

        /// <summary>
        /// Callback for RequestHistory, called by the loader with the token the request was sent
        /// with.
        /// </summary>
        private void HistoryResponse(string token, HistoryResponseArgs response)
        {
            string processId = String.Empty;
            lock (_padLock)
            {
                // Drops the response when the token is no longer current, for example after Reset
                // or a newer request.
                if (token != _token) return;
                processId = _token;
                // Saves the cursor that a following RequestNextPage will send.
                if (response.IncompleteResponse) _lastUpdateTime = response.LastUpdateTime;
                else _lastUpdateTime = String.Empty;

            }

            List<FixSimpleEntrySortedDictionary> orders = response.Orders;

            RemoteLogger.Instance.LogPerformance(RemoteConfigService.Instance.GetUserAccount(), "TradebookHistory Parsing - " + DateTime.Now.ToUniversalTime().ToString("yyyyMMdd-HH:mm:ss.fff") + " " + processId, "Performance Tracker");
            ParsedOrders parsedOrders = ParseOrders(orders);
            RemoteLogger.Instance.LogPerformance(RemoteConfigService.Instance.GetUserAccount(), "TradebookHistory Parsed - " + DateTime.Now.ToUniversalTime().ToString("yyyyMMdd-HH:mm:ss.fff") + " " + processId, "Performance Tracker");
            RaiseNewResultsEvent(parsedOrders, processId, response.IncompleteResponse);
        }

        /// <summary>
        /// A row can be amended only when it maps to a live order in the repository and is not a
        /// futures algo. Client trade reports and off-book orders need the amend feature flag; with
        /// the flag and an IG user they are amendable at once, and otherwise they fall through to
        /// the general rule. That rule needs the order to be active and the row's exchange suffix
        /// to be non-blank and tradeable for this user.
        /// </summary>
        public bool CanAmend(HistoryLine dataRow)
        {
            if (dataRow != null)
            {
                if (AlgorithmicStrategyService.IsFuturesAlgo(dataRow.OrderTypeLiteral)) return false;

                // The row is matched to the live order through its client order id; history rows
                // with no live order cannot be amended.
                BaseOrder o = _business.Repository.GetOrder(dataRow.ClientOrderId);

                if (o == null) return false;

                if ((o.IsClientTradeReport || o.IsOffBook) && !TradeCaptureFeatureFlagService.HasFeatureFlagForAmend())
                {
                    return false;
                }

                if ((o.IsClientTradeReport || o.IsOffBook) && TradeCaptureFeatureFlagService.HasFeatureFlagForAmend() && _business.AccountManager.IGUser)
                {
                    return true;
                }

                return CALRIRIX.Business.TradeBook.TradeBook.IsOrderActive(o) && !String.IsNullOrWhiteSpace(dataRow.SymbolSFX) && IsExchangeTradeable(dataRow.SymbolSFX);
            }

            return false;
        }

        /// <summary>
        /// Passes the exchange suffix to the account manager's per-user tradeability check.
        /// </summary>
        private bool IsExchangeTradeable(string sfx)
        {
            return _business.AccountManager.IsExchangeTradeable(sfx);
        }

        /// <summary>
        /// Waves are allowed only for an active parent order that is not on a physical ABR site,
        /// whose wave size limit is not reached, and whose exchange is tradeable. Orders on IG or
        /// IG omnibus accounts also need the current user to be an IG user.
        /// </summary>
        public bool IsWaveSendingAllowed(HistoryLine dataRow)
        {
            if (dataRow != null)
            {
                BaseOrder o = _business.Repository.GetOrder(dataRow.ClientOrderId);
                if (o == null) return false;
                if (o.SiteType != AccountSiteType.SiteTypePhysicalAbr)
                {
                    if (o.IsParentOrder && CALRIRIX.Business.TradeBook.TradeBook.IsOrderActive(o))
                    {
                        // The cast assumes every parent order held in the repository is an Order;
                        // any other type would throw here.
                        Order ord = (Order)o;

                        if (ord.SizeLimitReachedForWaves)
                        {
                            return false;
                        }

                        if (_business.IsIGAccount(o.Account) || _business.IsIGOmnibusAccount(o.Account))
                        {
                            if (!_business.AccountManager.IGUser)
                                return false;
                        }

                        return IsExchangeTradeable(o.SymbolSfx);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null instead of zero when the text does not parse, so an empty or malformed FIX
        /// value stays distinct from a real 0.
        /// </summary>
        private decimal? ConverStringToDecimal(string str)
        {
            decimal result = new decimal();

            if (CommonUtils.TryParseDecimal(str, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Builds one HistoryLine for each FIX record and sorts the lines into three groups. Rows
        /// with no parent order id and no '*' in the client order id go to Orders. Rows whose
        /// client order id contains '*' go to ParentOrders, keyed by that id. Other rows with a
        /// parent id go to ChildOrders under the parent id. Rows with no exchange are skipped. A
        /// row whose processing throws, including a duplicate key in ParentOrders, is silently
        /// dropped.
        /// </summary>
        private ParsedOrders ParseOrders(List<FixSimpleEntrySortedDictionary> orders)
        {
            ParsedOrders resultOrders = new ParsedOrders();

            BindingList<HistoryLine> rawOrders = new BindingList<HistoryLine>();
            Dictionary<string, HistoryLine> parentOrders = new Dictionary<string, HistoryLine>();
            Dictionary<string, List<HistoryLine>> childOrders = new Dictionary<string, List<HistoryLine>>();

            // Gathers the symbol of every record so the instrument definitions can be fetched in
            // one batch before the loop reads them from the cache.
            var tempFixSimpleEntrySortedDictionaryList = orders.Select(s => s.Get(FixTag.Symbol)).ToList();
            InstrumentDefinitionService.Instance.PreGetInstrumentsWithALT(tempFixSimpleEntrySortedDictionaryList);

            foreach (FixSimpleEntrySortedDictionary hm in orders)
            {
                HistoryLine model = new HistoryLine();

                try
                {
                    string sLastClientRef = String.Empty;
                    if (hm.TryGet(FixTag.SenderCompID, out sLastClientRef))
                        model.Client = sLastClientRef;
                    else
                        model.Client = String.Empty;

                    model.Account = Utils.GetAccount(hm);

                    model.ClientOrderId = Utils.GetCurrentClientOrderId(hm);
                    model.Direction = Utils.GetDirectionName(Utils.GetDirection(hm));
                    model.Symbol = hm.Get(FixTag.Symbol);

                    string unFormattedExpireDate;
                    if (hm.TryGet(FixTag.ExpireDate, out unFormattedExpireDate))
                        model.ExpiryDate = unFormattedExpireDate;

                    string side;
                    if (hm.TryGet(FixTag.Side, out side)) model.SideForCancel = side;

                    string sExchange;
                    if (hm.TryGet(FixTag.Exchange, out sExchange))
                    {
                        if (String.IsNullOrEmpty(sExchange))
                            sExchange = String.Empty;
                    }
                    else
                    {
                        sExchange = String.Empty;

                    }

                    // Records without an exchange are left out of all three groups, since price
                    // formatting and the exchange lookup below depend on it.
                    if (String.IsNullOrEmpty(sExchange))
                    {
                        continue;
                    }

                    model.SymbolSFX = sExchange;

                    InstrumentDefinitionClass tmpInst;
                    if (InstrumentDefinitionService.Instance.TryGetInstrumentFromCache(model.Symbol, out tmpInst))
                    {
                        // Only covered warrants carry an instrument expiry date; a missing date is
                        // shown as the short-date form of DateTime's default.
                        if(tmpInst is InstrumentDefinitionRENVOLIOCoveredWarrants tmpRENVOLIOCoveredWarrants)
                            model.InstrumentExpireDate = tmpRENVOLIOCoveredWarrants.ExpireDate.GetValueOrDefault().ToString("d");

                        model.Isin = tmpInst.Isin;
                    }

                    string sSecurityID;
                    if (hm.TryGet(FixTag.SecurityID, out sSecurityID))
                        model.SecurityID = sSecurityID;

                    string sSenderSubID;
                    if (hm.TryGet(FixTag.SenderSubID, out sSenderSubID))
                        model.SenderSubID = sSenderSubID;
                    else
                        model.SenderSubID = "";

                    string instr_symbol;
                    hm.TryGet(FixTag.InstrSymbol, out instr_symbol);

                    if (InstrumentDefinitionService.Instance.TryGetInstrumentFromCache(model.Symbol, out tmpInst))
                        model.IDSource = tmpInst.IDSource;

                    // The exchange definition is found from the segment derived from symbol and
                    // exchange; OTC exchanges show the security description instead of the symbol.
                    string filterExchange = Utils.GetFilterExchangeFromSymbol(hm.Get(FixTag.Symbol), sExchange);
                    ExchangeDefinition exch = ExchangeDefinitionService.Instance().GetExchangeBySegmentID(filterExchange);
                    if (!exch.HasAlias("OTC"))
                    {
                        if (!String.IsNullOrWhiteSpace(instr_symbol))
                        {
                            model.SymbolName = $"{hm.Get(FixTag.Symbol)} : {instr_symbol}";
                        }
                        else
                        {
                            var securityDesc = hm.Get(FixTag.SecurityDesc);
                            // Futures, options and multi-leg descriptions are codes rather than
                            // names, so only the symbol is shown for them; for example "ABC : Some
                            // Co" against plain "ABC" when the description is "FUT".
                            model.SymbolName = (securityDesc != "FUT" && securityDesc != "OPT" && securityDesc != "MLEG") ? $"{hm.Get(FixTag.Symbol)} : {securityDesc}" : $"{hm.Get(FixTag.Symbol)}";
                        }
                    }
                    else
                    {
                        model.SymbolName = hm.Get(FixTag.SecurityDesc);
                    }

                    // SizeOriginal keeps the raw OrderQty because CancelOrder sends it back to the
                    // loader unchanged.
                    string sizeoriginal = string.Empty;
                    if (hm.TryGet(FixTag.OrderQty, out sizeoriginal))
                    {
                        model.SizeOriginal = sizeoriginal;
                        model.SizeTotal = sizeoriginal;
                        model.SizeTotalValue = ConverStringToDecimal(model.SizeTotal);
                    }

                    bool hasDisplayQty = false;
                    string tempDispQty = string.Empty;
                    hm.TryGet(FixTag.DisplayQty, out tempDispQty);
                    if (!string.IsNullOrEmpty(tempDispQty))
                        hasDisplayQty = true;

                    // With a display quantity, SizeTotal shows "total \ display", for example
                    // "1000 \ 100", while SizeTotalValue keeps 1000 for sorting. Without either,
                    // SizeTotal is "0".
                    if (hasDisplayQty)
                    {
                        model.SizeTotalValue = ConverStringToDecimal(model.SizeTotal);
                        model.SizeTotal = model.SizeTotal + " \\ " + tempDispQty;
                    }
                    else if (sizeoriginal == null)
                    {
                        model.SizeTotal = "0";
                        model.SizeTotalValue = new decimal();
                    }

                    string sSizeFilled = string.Empty;
                    if (hm.TryGet(FixTag.CumQty, out sSizeFilled))
                    {
                        model.SizeFilled = sSizeFilled;
                        model.SizeFilledValue = ConverStringToDecimal(model.SizeFilled);
                    }
                    else
                    {
                        model.SizeFilled = "0";
                        model.SizeFilledValue = new decimal();
                    }

                    string leavesqty = string.Empty;
                    if (hm.TryGet(FixTag.LeavesQty, out leavesqty))
                    {
                        model.SizeLeft = leavesqty;
                        model.SizeLeftValue = ConverStringToDecimal(model.SizeLeft);
                    }
                    else
                    {
                        model.SizeLeft = "0";
                        model.SizeLeftValue = new decimal();
                    }


                    // A '*' in the client order id marks a row handled as a rejected status entry:
                    // its remaining size shows as '*', its price as '-', and it is put in
                    // ParentOrders.
                    bool isStatusReject = model.ClientOrderId.Contains("*");
                    if (isStatusReject && !String.IsNullOrEmpty(model.SizeLeft))
                        model.SizeLeft = "*";

                    string sOrigClientOrderID;
                    if (hm.TryGet(FixTag.OrigClientOrderID, out sOrigClientOrderID))
                        model.ParentOrderID = sOrigClientOrderID;

                    string sOTransactTime = String.Empty;
                    bool bParked = false;
                    // Reuses the ClickSeqNum tag as a parked flag; only the exact value "PARKED"
                    // counts.
                    if (hm.TryGet(FixTag.ClickSeqNum, out sOTransactTime))
                        bParked = sOTransactTime == "PARKED";

                    #region Status

                    var orderStatus = hm.Get(FixTag.OrdStatus);
                    // Must run after SizeFilled is set above, because GetDisplayStatusCode parses
                    // it.
                    var displayStatus = GetDisplayStatusCode(orderStatus, model);
                    model.StatusName = BaseOrder.GetOrderStatusName(displayStatus, bParked);

                    // The reject reason is read from the Text tag only when the display status
                    // name is exactly "REJECTED".
                    if (model.StatusName == "REJECTED")
                    {
                        string sText;
                        if (hm.TryGet(FixTag.Text, out sText))
                            model.RejectReason = sText;
                    }

                    #endregion Status
                    #region Dates

                    string TransactDate;
                    string TransactTime;
                    // Order time is parsed only when both the date and the time tags are present;
                    // they are joined before parsing.
                    if (hm.TryGet(FixTag.TransactDate, out TransactDate) &&
                         hm.TryGet(FixTag.TransactTime, out TransactTime))
                        model.OrderDateTime =
                            Utils.ParseDateTime(TransactDate + TransactTime);

                    string LastModifiedOn;
                    if (hm.TryGet(FixTag.OrigTime, out LastModifiedOn))
                        model.LastUpdate =
                            Utils.ParseDateTime(LastModifiedOn);

                    #endregion Dates

                    string ordertype = string.Empty;
                    hm.TryGet(FixTag.OrdType, out ordertype);
                    if (ordertype == null) ordertype = string.Empty;

                    model.OrderTypeLiteral = ordertype;

                    string channel = string.Empty;
                    hm.TryGet(FixTag.OptionalDataCountryOfIssue, out channel);
                    if (channel == null) channel = string.Empty;

                    model.Channel = channel;
                    model.OrderId = hm.Get(FixTag.OrderID);

                    model.Currency = hm.Get(FixTag.Currency);
                    string sSiteType;
                    hm.TryGet(FixTag.AccountSiteType, out sSiteType);
                    if (sSiteType == null) sSiteType = string.Empty;

                    model.AccountSiteType = AccountSiteType.GetSiteTypeFullText(sSiteType);

                    #region TimeInForce Expiry_DateTime

                    // GoodTillCancel shows "GTC". GoodTillDate shows the parsed ExpireTime, or
                    // nothing if parsing returns DateTime.MinValue. Any other or missing time in
                    // force shows "DAY".
                    switch (hm.Get(FixTag.TimeInForce))
                    {
                        case TimeInForce.GoodTillCancel: model.Expiry_DateTime = "GTC"; break;
                        case TimeInForce.GoodTillDate:
                            {
                                var sExpiry_DateTime = Utils.ParseDateTime(hm.Get(FixTag.ExpireTime));
                                if (sExpiry_DateTime != DateTime.MinValue)
                                    model.Expiry_DateTime = sExpiry_DateTime.ToString("dd/MM/yyyy HH:mm:ss.fff");
                                break;
                            }
                        default:
                            model.Expiry_DateTime = "DAY"; break;
                    }

                    #endregion TimeInForce 

                    string averagePX = string.Empty;
                    if (hm.TryGet(FixTag.AvgPx, out averagePX))
                        model.AveragePriceValue = ConverStringToDecimal(averagePX);

                    // A null or non-positive average price leaves the text empty, since a lifted
                    // comparison with null is false.
                    model.AveragePrice = model.AveragePriceValue > 0 ? Utils.FormatAveragePrice(sExchange, averagePX) : String.Empty;

                    string securityType;
                    if (hm.TryGet(FixTag.SecurityType, out securityType))
                    {
                        model.SecurityType = securityType;
                        // For multi-leg orders the average price column shows the raw order Price
                        // instead of the formatted AvgPx.
                        if (securityType == "MLEG")
                        {
                            model.AveragePrice = hm.Get(FixTag.Price);
                            model.AveragePriceValue = ConverStringToDecimal(model.AveragePrice);
                        }
                    }

                    string StopPx = string.Empty;
                    decimal dStopPx = new decimal();
                    if (hm.TryGet(FixTag.StopPx, out StopPx))
                        CommonUtils.TryParseDecimal(StopPx, out dStopPx);

                    // The stop price text appears only when it parses to a positive value; the
                    // numeric value is stored even when it is zero.
                    model.Stop_Price = dStopPx > Decimal.Zero ? Utils.FormatPrice(sExchange, StopPx) : String.Empty;
                    model.Stop_PriceValue = dStopPx;


                    // Rejected status rows get a placeholder price of '-' and a numeric value of
                    // 0, which sorts below real prices.
                    if (isStatusReject)
                    {
                        model.Price = "-";
                        model.PriceValue = new decimal();
                    }
                    else
                    {
                        var sPrice = hm.Get(FixTag.Price);
                        model.PriceValue = ConverStringToDecimal(sPrice);
                        model.Price = Utils.FormatPrice(sExchange, sPrice);
                    }

                    // PriceOriginal keeps the raw Price tag for CancelOrder, next to the formatted
                    // Price used for display.
                    string orderPrice;
                    if (hm.TryGet(FixTag.Price, out orderPrice))
                        model.PriceOriginal = orderPrice;

                    string tTradeType = String.Empty;
                    hm.TryGet(FixTag.TradeReportSubType, out tTradeType);
                    if (tTradeType == null) tTradeType = String.Empty;

                    model.TradeType = tTradeType;

                    #region order type
                        // For finished orders that have no order type, the type comes from the
                        // trade report subtype. "OC" means trade report, and any other non-empty
                        // value means off book. "O" also sets the order type literal to off book,
                        // so MergeType picks it up. A literal of "Trade Report" or "RSP" is the type.
                        switch (hm.Get(FixTag.OrdStatus))
                    {
                        case OrderStatus.Filled:
                        case OrderStatus.Canceled:
                        case OrderStatus.DoneForDay:
                        case OrderStatus.Stopped:
                        case OrderStatus.Suspended:
                        case OrderStatus.Rejected:
                        case OrderStatus.Expired:
                            {
                                if (String.IsNullOrEmpty(model.OrderTypeLiteral))
                                {
                                    if (tTradeType != String.Empty)
                                    {
                                        model.Type = tTradeType == "OC" ? _trName : _channelOffBook;
                                        if (tTradeType == "O")
                                        {
                                            model.OrderTypeLiteral = _channelOffBook;
                                        }
                                    }
                                }
                                else if (model.OrderTypeLiteral.ToUpper() == _trName.ToUpper()) model.Type = _trName;
                                else if (model.OrderTypeLiteral == "RSP") model.Type = model.OrderTypeLiteral;
                            }
                            break;

                    }

                    #endregion order type

                    // MergeType is the order type literal when present, else the Type derived
                    // above, so trade reports and off-book trades with no literal still get a
                    // type.
                    model.MergeType = String.IsNullOrEmpty(model.OrderTypeLiteral) ? model.Type : model.OrderTypeLiteral;

                    string valueStr;
                    // Algo details are decoded only when the params string is present, and the
                    // parser is chosen from the strategy type of the order type literal.
                    if (hm.TryGet(FixTag.AlgorithmicTradeParamsString, out valueStr) && !String.IsNullOrEmpty(valueStr))
                    {
                        var strategyType = AlgorithmicStrategyService.GetAlgorithmicStrategyType(model.OrderTypeLiteral);
                        AlgorithmicTrade trade = null;

                        if (AlgorithmicStrategyService.IsUbsAlgoOrder(strategyType)) trade = UbsAlgorithmicOrder.GetAlgorithmicTrade(valueStr, strategyType);
                        // If a strategy type counted as both UBS and MS, this second check would
                        // override the UBS result.
                        if (AlgorithmicStrategyService.IsMsAlgoOrder(strategyType)) trade = MsAlgorithmicOrder.GetAlgorithmicTrade(valueStr, strategyType);

                        if (trade != null)
                        {
                            model.AlgoStrategy = AlgorithmicStrategyService.GetStrategyDisplayName(trade.Strategy);
                            if (trade.RiskAversion.HasValue) model.AlgoRiskAversion = AlgorithmicRiskAversionService.GetRiskAversionDisplayName(trade.RiskAversion.Value);
                            if (trade.StartTime.HasValue) model.AlgoStartTime = trade.StartTime.Value.ToString("yyyyMMdd-HH:mm:ss");
                            if (trade.EndTime.HasValue) model.AlgoEndTime = trade.EndTime.Value.ToString("yyyyMMdd-HH:mm:ss");

                            if (trade.PercentageVolume != null)
                            {
                                // Invariant culture keeps the decimal point as '.', whatever the
                                // user's locale, before the value is parsed back into a decimal.
                                var value = trade.PercentageVolume.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                // Volume-in-line and target-POV strategies treat the percentage as
                                // a target; every other strategy treats it as a cap.
                                if (trade.Strategy == AlgorithmicStrategyType.UbsVolumeInLine || trade.Strategy == AlgorithmicStrategyType.MsTargetPov)
                                {
                                    model.AlgoPctVolumeTarget = value;
                                    model.AlgoPctVolumeTargetValue = ConverStringToDecimal(model.AlgoPctVolumeTarget);
                                }
                                else
                                {
                                    model.AlgoPctVolumeCap = value;
                                    model.AlgoPctVolumeCapValue = ConverStringToDecimal(model.AlgoPctVolumeCap);
                                }
                            }

                            if (trade.CompletionPrice != null)
                            {
                                model.AlgoCompletionPrice = trade.CompletionPrice?.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                model.AlgoCompletionPriceValue = ConverStringToDecimal(model.AlgoCompletionPrice);
                            }

                        }
                        else
                        {
                            // Neutral urgency orders are tried only when neither the UBS nor the
                            // MS parser gave a trade.
                            if (AlgorithmicStrategyService.IsNeutralUrgencyOrder(strategyType))
                            {
                                trade = NeutralUrgencyOrder.GetAlgorithmicTrade(valueStr, strategyType);
                                if (!String.IsNullOrEmpty(trade.BreachPercent))
                                {
                                    model.AlgoPctBreach = trade.BreachPercent;
                                }
                                model.AlgoUrgency = NeutralUrgencyOrder.ConvertUrgencyToString(trade.BreachUrgencyLevel);
                            }
                        }
                    }

                    if (!isStatusReject && String.IsNullOrEmpty(model.ParentOrderID))
                    {
                        rawOrders.Add(model);
                    }
                    else
                    {
                        // Rejected status rows are indexed by their own client order id, so a
                        // second row with the same id throws on Add and is dropped by the catch.
                        if (isStatusReject)
                        {
                            parentOrders.Add(model.ClientOrderId, model);
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(model.ParentOrderID))
                            {
                                List<HistoryLine> childOrderList = null;
                                // Children are grouped under the parent id; the first child
                                // creates the list.
                                if (!childOrders.TryGetValue(model.ParentOrderID, out childOrderList))
                                {
                                    childOrderList = new List<HistoryLine>();
                                    childOrders.Add(model.ParentOrderID, childOrderList);
                                }

                                childOrderList.Add(model);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            resultOrders.Orders = rawOrders;
            resultOrders.ParentOrders = parentOrders;
            resultOrders.ChildOrders = childOrders;

            return resultOrders;
        }

        /// <summary>
        /// Does nothing when the order is no longer in the repository.
        /// </summary>
        public void SendWave(string clientOrderId)
        {
            BaseOrder o = _business.Repository.GetOrder(clientOrderId);

            if (o != null)
                _business.Repository.SendWaveOrder(o);
        }

        /// <summary>
        /// Does nothing when the order is no longer in the repository.
        /// </summary>
        public void AmendOrder(string clientOrderId)
        {
            BaseOrder o = _business.Repository.GetOrder(clientOrderId);

            if (o != null)
                _business.Repository.AmendOrder(o);
        }

        /// <summary>
        /// Sends every identifying field of the row to the loader; the result comes back
        /// asynchronously through CancelOrderResponseEvent.
        /// </summary>
        public void CancelOrder(HistoryLine dataRow)
        {
            _business.Repository.OrderLoader.CancelOrder(
                dataRow.ClientOrderId,
                dataRow.OrderId,
                dataRow.SymbolSFX,
                dataRow.Symbol,
                dataRow.SecurityID,
                dataRow.IDSource,
                dataRow.SizeOriginal,
                dataRow.SecurityType,
                dataRow.Client,
                dataRow.SenderSubID,
                dataRow.SideForCancel,
                dataRow.ParentOrderID,
                dataRow.TradeType,
                dataRow.Currency,
                dataRow.Account,
                dataRow.PriceOriginal,
                CancelOrderResponse);
        }
        public delegate void CancelOrderDel(object sender, CancelResponseArgs e);
        public event CancelOrderDel CancelOrderResponseEvent;
        /// <summary>
        /// The loader's string argument is ignored; only the response args are forwarded.
        /// </summary>
        private void CancelOrderResponse(string s, CancelResponseArgs cancelResponseArgs)
        {
            OnCancelOrderResponseEvent(cancelResponseArgs);
        }
        /// <summary>
        /// Protected and virtual so a subclass can intercept cancel results before listeners see
        /// them.
        /// </summary>
        protected virtual void OnCancelOrderResponseEvent(CancelResponseArgs e)
        {
            CancelOrderResponseEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Replaced and DoneForDay are shown as FIX status "1" (partially filled) if any quantity
        /// has filled, or "0" (new) if none has. For example, DoneForDay with CumQty "250" becomes
        /// "1", and with "0" becomes "0". The real code is kept in OriginalStatusCode. Other codes
        /// pass through unchanged.
        /// </summary>
        private string GetDisplayStatusCode(string statusCode, HistoryLine model)
        {
            var displayStatus = statusCode;
            // Parsed for every status, so a non-numeric SizeFilled throws here and drops the row
            // in ParseOrders.
            decimal cumQty = decimal.Parse(model.SizeFilled);
            switch (statusCode)
            {
                case OrderStatus.Replaced:
                    displayStatus = cumQty > 0 ?
                        "1" :
                        "0";

                    model.OriginalStatusCode = statusCode;
                    break;

                case OrderStatus.DoneForDay:
                    displayStatus = cumQty <= 0 ?
                        "0" :
                        "1";

                    model.OriginalStatusCode = statusCode;
                    break;
            }

            return displayStatus;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// The three groups produced by ParseOrders; the defaults are empty so listeners never meet
    /// null collections, though ParseOrders assigns its own.
    /// </summary>
    public class ParsedOrders
    {
        #region Properties

        public BindingList<HistoryLine> Orders { get; set; } = new BindingList<HistoryLine>();
        public Dictionary<string, HistoryLine> ParentOrders { get; set; } = new Dictionary<string, HistoryLine>();
        public Dictionary<string, List<HistoryLine>> ChildOrders { get; set; } = new Dictionary<string, List<HistoryLine>>();

        #endregion Properties
    }
}
