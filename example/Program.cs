using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Autofac;
using CALRIRIX.Business;
using CALRIRIX.Business.BusinessServiceManager;
using CALRIRIX.Business.Dictionary.Controllers;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.Business.Dictionary.Hierarchy;
using CALRIRIX.Business.InformationMessages;
using CALRIRIX.Business.InstrumentProviderService;
using CALRIRIX.Business.InstrumentDistanceRules;
using CALRIRIX.Business.InstrumentStopDistanceRules;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.Positions;
using CALRIRIX.Business.Positions.Binding;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Alerts;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.L1.Tier;
using CALRIRIX.Business.Pricing.Level2;
using CALRIRIX.Business.Pricing.Trades;
using CALRIRIX.Business.QuoteView;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary;
using TradeDirection = CALRIRIX.GeneralFunctionLibrary.EnumTypes.TradeDirection;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.InstrumentDatabase;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.Messaging;
using CALRIRIX.StandIns;

namespace CALRIRIX.Example
{
    /// <summary>
    /// Does what the trading client's GUI does with the library: starts the servers (here the
    /// stand-ins), hands in the logon, creates the services and runs a user's main flow.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The first argument picks the user to sign in as; with no arguments a built-in
            // default name is used.
            string userName = args.Length > 0 ? args[0] : "jsmith";

            using (var userManagerServer = new UserManagerServer())
            using (var instrumentServer = new InstrumentServer())
            using (new RestServer())
            using (new PricingServer(1000))
            using (new TaxServer())
            using (new TradeServer())
            using (new PositionKeeperServer())
            using (new ExposureGatewayServer())
            using (new StreamingFiguresServer())
            {
                // The host's sign-in gives the logon strings it hands the library.
                if (!userManagerServer.TrySignIn(userName, out string webServiceInfo, out string secomInfo))
                {
                    Console.WriteLine("Unknown user " + userName);
                    // A non-zero exit code marks a failed sign-in; at this point only the servers
                    // have been started.
                    return 1;
                }
                // The logon strings go into the shared LogonInfo before any business service below
                // is created.
                LogonInfo.Instance.WebServiceInfo = webServiceInfo;
                LogonInfo.Instance.SecomInfo = secomInfo;
                // The environment the host keeps local instrument data under.
                InstrumentDatabase.Instance.Environment = "Example";

                // Resolving the user definition service through the container creates it; the
                // returned instance is not kept, because only its creation matters here.
                Autofac.IContainer container = DependencyLoader.Configure();
                container.Resolve<IUserDefinitionService>();
                // Asks for the exchanges once the user is logged on.
                IExchangeDefinitionService exchanges = ExchangeDefinitionService.Instance();

                // The listener and the account handler are attached before the logon below, so
                // messages and account updates raised from then on are printed.
                var messages = new InformationMessageListener();
                messages.OnMessageReceived += text => Console.WriteLine("Dashboard: " + text);

                AccountManager accounts = AccountManager.Instance;
                accounts.UpdateEvent += update => Console.WriteLine("User update: " + update.TypeID());

                // Logs on: this UserManager asks the service for the logon.
                using (var userManager = new UserManager(update => { }))
                {
                    // The master account appears only after AccountManager has reacted to the
                    // logon update and its sub-account download has finished, so this waits on
                    // both the user name and that account. Like every WaitFor, it gives up
                    // silently after 10 seconds.
                    WaitFor(() => UserManager.Instance.UserName != null && accounts.MasterAccount != null);

                    Console.WriteLine("User:              " + UserManager.Instance.UserName + (UserManager.Instance.IGUser ? " (employee)" : ""));
                    Console.WriteLine("Trade server:      " + UserManager.Instance.TradeServerName);
                    Console.WriteLine("Instrument server: " + UserManager.Instance.InstrumentServerName);
                    Console.WriteLine("Figures server:    " + UserManager.Instance.StreamingFiguresServerName);
                    Console.WriteLine("Bet input user:    " + UserManager.Instance.IsBetInputUser + ", price in size: " + UserManager.Instance.PriceInSizeEnabled + ", XCON trades: " + UserManager.Instance.ShowXConTrades);
                    Console.WriteLine("Master account:    " + accounts.MasterAccount.Account + " " + accounts.MasterAccount.Description);
                    foreach (AccountDefinition account in accounts.SubAccounts)
                        Console.WriteLine("Sub-account:       " + account.Account + " " + account.Description + " (" + account.SiteTypeFullText + ")");
                    Console.WriteLine("Trades on L / N:   " + accounts.IsExchangeTradeable("L") + " / " + accounts.IsExchangeTradeable("N"));
                    Console.WriteLine("Order ids:         " + UserManager.Instance.NewClientOrderID + ", " + UserManager.Instance.NewClientOrderID + ", parent " + UserManager.Instance.NewParentOrderID);

                    // The steps run in this order because later ones use state that earlier ones
                    // leave behind, such as the instrument download ShowInstruments waits for and
                    // the trade book ShowTradeBook starts.
                    ShowExchanges(exchanges);
                    ShowInstruments(instrumentServer);
                    ShowDictionary();
                    ShowIndicesAndClearingAccounts();
                    ShowPrices();
                    ShowTradeBook();
                    ShowPositions();

                    userManagerServer.SendDashboardMessage("Markets open at 08:00");
                    userManagerServer.LogOff(userName);
                    // The connection is flushed before the final read. AccountManager clears its
                    // master account and sub-accounts on a logged-off update that carries the
                    // account tag, which is why the last line can show (none).
                    SecomConnection.Instance.Flush(5000);
                    Console.WriteLine("After log off:     user " + (UserManager.Instance.UserName ?? "(none)") + ", master account " + (accounts.MasterAccount?.Account ?? "(none)"));
                }

                // Shuts the services down, as the host does on exit.
                BusinessServiceInstanceManager.CleanUpBusinessServices();
            }
            return 0;
        }

        /// <summary>
        /// The exchange list, one tradable exchange's order types and times in force, and a
        /// price stepped on a tick matrix the server sends.
        /// </summary>
        private static void ShowExchanges(IExchangeDefinitionService exchanges)
        {
            // The host names the environment the tick matrices are stored under.
            TickMatrixDatabase.Instance.Environment = "Example";

            // The exchanges are listed only once the download flag is set, or after the 10 second
            // cap.
            WaitFor(() => exchanges.DownloadComplete);
            foreach (ExchangeDefinition exchange in exchanges.GetExchanges().Values)
                Console.WriteLine("Exchange:          " + exchange.ExchangeID + " " + exchange.DisplayName + (exchange.Tradable ? " (tradable)" : ""));

            // The exchange with suffix L supplies the order-type details; the cast exposes
            // ExchangeDefinition members such as the defaults used below.
            var lse = (ExchangeDefinition)exchanges.GetExchange("L");
            // The order types arrive one by one: wait until they stop coming.
            int count = -1;
            // Each poll compares the order-type count with the previous poll and then sleeps 200
            // ms, so it settles only when two polls in a row see the same non-zero count. For
            // example, counts 0, 3, 5, 5 settle on the fourth poll. The -1 start keeps the first
            // poll from settling, and WaitFor still caps the whole wait at 10 seconds.
            WaitFor(() =>
            {
                int now = lse.GetOrderTypes().Count;
                bool settled = now > 0 && now == count;
                count = now;
                Thread.Sleep(200);
                return settled;
            });
            foreach (DisplayItem<string, string> orderType in lse.GetOrderTypes().Data)
            {
                var timesInForce = new List<string>();
                // Times in force are looked up for each order type by its id (Data) and printed by
                // their display text.
                foreach (DisplayItem<string, string> timeInForce in lse.TimeInForce(orderType.Data).Data)
                    timesInForce.Add(timeInForce.Display);
                Console.WriteLine("LSE order type:    " + orderType.Display + ": " + string.Join(", ", timesInForce));
            }
            // The default time in force is asked for the default order type, so both printed names
            // belong to the same pair.
            Console.WriteLine("LSE default:       " + lse.GetOrderTypeDisplayName(lse.DefaultOrderTypeID) + ", " + lse.GetTimeInForceDisplayName(lse.DefaultOrderTypeID, lse.DefaultTimeInForceID(lse.DefaultOrderTypeID)));

            Currency pence = CurrencyMappingFactory.Instance.GetCurrency("GBX");
            // The first call's result is discarded. The code then waits until TickMatrixDatabase
            // holds a matrix under this name and calls again, so the matrix used below is the one
            // that arrived.
            TickMatrixFactory.GetGeneralMatrix("L", "LSE_FTSE100", pence);
            WaitFor(() => TickMatrixDatabase.Instance.GetTickMatrix("LSE_FTSE100") != null);
            ITickMatrix matrix = TickMatrixFactory.GetGeneralMatrix("L", "LSE_FTSE100", pence);
            // The price is stepped one tick up and one tick down and validated, all against the
            // matrix obtained for the GBX currency.
            Console.WriteLine("LSE_FTSE100 ticks: 1234.56 -> up " + matrix.Increment(1234.56m) + ", down " + matrix.Decrement(1234.56m) + ", valid " + matrix.Validate(1234.56m));
        }

        /// <summary>
        /// The instrument download, a lookup with its formatted price and tick, a search and a
        /// live change.
        /// </summary>
        private static void ShowInstruments(InstrumentServer instrumentServer)
        {
            // The host names the environment and the user the instrument store is kept for.
            InstrumentDefinitionService instruments = InstrumentDefinitionService.Instance;
            instruments.Environment = "Example";
            instruments.User = UserManager.Instance.UserName;
            // Lookups below run only after the download flag is set, or after the 10 second cap.
            WaitFor(() => instruments.DownloadComplete);

            foreach (string symbol in new[] { "VOD", "EURUSD", "ESZ6", "FTSE.DFB" })
            {
                // A missing symbol returns false and prints not found. An instrument without a
                // tick matrix prints an empty next tick through the null-conditional call.
                if (instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument))
                    Console.WriteLine("Instrument:        " + symbol + " " + instrument.GetType().Name + " " + instrument.SecurityDescription + ", 1234.5678 shows as " + instrument.FormatPriceAsString(1234.5678) + ", next tick " + instrument.TickMatrix?.Increment(1234.5678m));
                else
                    Console.WriteLine("Instrument:        " + symbol + " not found");
            }
            foreach (SymbolSearchResultElement found in instruments.SearchForSymbolBegining("IBM"))
                Console.WriteLine("Search IBM:        " + found.Symbol + " " + found.SymSfx + " " + found.Name);

            // The server changes an instrument: the record arrives live, then a version-change batch.
            InstrumentVersionChangedEventArgs changed = null;
            // Both handlers are attached before the change is published, so neither the live
            // record nor the version batch can be missed. The batch is captured into a local that
            // the WaitFor below polls.
            instruments.UpdateEvent1 += (sender, update) => Console.WriteLine("Live update:       " + update.Symbol + " " + update.Operation);
            instruments.InstrumentVersionChanged += (sender, versions) => changed = versions;
            instrumentServer.PublishInstrumentChange("L", "BARC", new Dictionary<FixTag, string> { { FixTag.Name, "Barclays Plc" }, { FixTag.VersionNumber, "5" } });
            WaitFor(() => changed != null);
            // BARC is read again after the batch so the printed name comes from the changed
            // record. The null-conditionals and the empty-list fallback keep the line printable if
            // the wait ran out.
            instruments.GetInstrument("BARC", out InstrumentDefinitionClass barclays);
            Console.WriteLine("Version change:    " + string.Join(", ", changed?.ChangedSymbols ?? new List<string>()) + ", now " + barclays?.Name);
        }

        /// <summary>
        /// The instrument hierarchy and its expiry sweep, a dictionary search, launches from the
        /// universal launcher and a dealing rule's text.
        /// </summary>
        private static void ShowDictionary()
        {
            HierarchyManager hierarchy = HierarchyManager.Instance;
            bool loaded = false;
            // The handler is attached before Initialize, so a load that finishes during it still
            // sets the flag.
            hierarchy.HierarchyDataLoadedEvent += (sender, e) => loaded = true;
            hierarchy.Initialize();
            WaitFor(() => loaded);
            SecomConnection.Instance.Flush(5000);
            var roots = new List<string>();
            // Roots are gathered from the requested event that RequestHierarchyData raises and are
            // printed straight after it. Entries whose SymbolEntry or name is null are filtered
            // out.
            hierarchy.HierarchyDataRequestedEvent += (sender, e) => roots.Add(e.SymbolEntry?.Name);
            hierarchy.RequestHierarchyData();
            Console.WriteLine("Hierarchy roots:   " + string.Join(", ", roots.Where(r => r != null)));

            SymbolEntryMassUpdateEventArgs expired = null;
            // Empty batches are ignored, so only a sweep that actually expired instruments ends
            // the wait. The expiry service is started only after the handler is attached.
            hierarchy.InstrumentsExpiredEvent += (sender, e) => { if (e.SymbolEntries.Count > 0) expired = e; };
            InstrumentDefinitionService.Instance.StartInstrumentExpiryService();
            WaitFor(() => expired != null);
            Console.WriteLine("Expired:           " + string.Join(", ", expired?.SymbolEntries.Select(n => n.Symbol) ?? new string[0]));

            var search = new SearchController();
            // The search expression is set for the Dictionary client, then the FX filter is
            // switched on. The controller's model is polled until it has results, and repeated
            // symbols are printed once through Distinct.
            SearchService.Instance.UpdateExpressionForClient("Dictionary", "EUR", 10);
            search.UpdateActiveFilters("FX", true);
            WaitFor(() => search.Model.SearchResults.Count > 0);
            Console.WriteLine("Dictionary search: EUR, FX -> " + string.Join(", ", search.Model.SearchResults.Select(r => r.Symbol).Distinct()));

            // The host's command sink.
            var commands = new L2Commands();
            // The command sink is installed before the launcher is used, because the launches are
            // read back from its Issued list together with the last component request.
            L2Application.Commands = commands;
            using (var launcher = new UniversalLauncher())
            {
                Console.WriteLine("IBM.PA access:     L1 " + launcher.IsInstrumentAccessAllowedL1("IBM.PA") + ", L2 " + launcher.IsInstrumentAccessAllowedL2("IBM.PA"));
                launcher.LaunchL2Screen("VOD");
                launcher.LaunchTimeAndSales("VOD");
            }
            Console.WriteLine("Launched:          " + string.Join(", ", commands.Issued.Select(c => c.Command + " " + c.Argument)) + ", " + L2Application.ComponentRequests.Last().ComponentType);

            // The dealing rule is built from an inline XML fragment and its text is rendered for
            // FTSE.DFB; the handler gets null for its other two inputs.
            InstrumentDistanceRule rule = InstrumentDistanceRule_Factory.BuildInstrumentDistanceRule("<dealing_rules minDealSize=\"0.5\" minDealSizeUnit=\"points\"/>");
            InstrumentDefinitionService.Instance.GetInstrument("FTSE.DFB", out InstrumentDefinitionClass otc);
            Console.WriteLine("Dealing rule:      FTSE.DFB " + new InstrumentDistanceRuleHandler(otc, null, rule, null).GetDistanceRuleText().Text);
        }

        /// <summary>
        /// The stock index list with one index's constituents, and an account's clearing accounts.
        /// </summary>
        private static void ShowIndicesAndClearingAccounts()
        {
            IndicesManager.SenderCompID = UserManager.Instance.UserName;
            // Indices is read only under IndicesManager.SyncRoot here, both while polling and
            // while printing, and the sender id is set before the poll starts.
            WaitFor(() => { lock (IndicesManager.SyncRoot) return IndicesManager.Indices.Count > 0; });
            string constituents = null;
            // RequestIndex calls back with the key of the index it filled. The callback joins that
            // index's stock symbols, and the resulting non-null string ends the wait.
            IndicesManager.RequestIndex("000879", key => constituents = string.Join(", ", IndicesManager.Indices[key].StockSymbols));
            WaitFor(() => constituents != null);
            lock (IndicesManager.SyncRoot)
                Console.WriteLine("Indices:           " + string.Join(", ", IndicesManager.Indices.Values.Select(i => i.Name + " (" + i.Group + ")")) + "; FTSE100: " + constituents);

            // The service is disposed after its reply. The handler keeps only the last status
            // event raised, and a missing reply prints an empty list.
            using (var tax = new TaxBucketService())
            {
                TaxStatusEventArgs reply = null;
                tax.OnUpdateStatus += (sender, e) => reply = e;
                tax.RequestClearingAccounts(UserManager.Instance.UserName, "VOD", "L", "SHR56");
                WaitFor(() => reply != null);
                Console.WriteLine("Clearing accounts: SHR56 on L: " + string.Join(", ", reply?.ClearingAccounts.Select(a => a.Account + " " + a.Description) ?? new string[0]));
            }
        }

        /// <summary>
        /// One instrument's L1 prices (the snapshot and an update) and an FX conversion rate.
        /// </summary>
        private static void ShowPrices()
        {
            // Price batches arrive through the handler's callback and are passed to this thread
            // through a BlockingCollection, so the loop can block with a timeout instead of
            // polling.
            var batches = new BlockingCollection<List<PriceUpdateL1>>();
            using (var prices = new PriceHandlerL1(batch => batches.Add(batch)))
            using (var pounds = new CurrencyConverter(CurrencyMappingFactory.Instance.GetCurrency("GBP"), CurrencyMappingFactory.Instance.GetCurrency("USD"), 0))
            {
                prices.AddInterest("VOD", "L");
                int shown = 0;
                // At most two VOD batches are printed: the first as the snapshot, the second as an
                // update. Batches without VOD, or whose subscription is not Successful, are
                // skipped without counting, and a 10000 ms gap with no batch ends the loop early.
                while (shown < 2 && batches.TryTake(out List<PriceUpdateL1> batch, 10000))
                {
                    PriceUpdateL1 update = batch.FirstOrDefault(u => u.Symbol == "VOD");
                    if (update == null || update.SubscriptionDetails.Status != SubscriptionStatus.Successful)
                        continue;
                    Console.WriteLine((shown == 0 ? "VOD snapshot:      " : "VOD update:        ") + "bid " + update.L1.BestBid + ", ask " + update.L1.BestAsk + ", close " + update.L1.ClosingPrice);
                    shown++;
                }
                prices.RemoveInterest("VOD");

                // The converter's rate is used only once it is positive and flagged valid.
                WaitFor(() => pounds.Rate > 0 && pounds.IsRateValid);
                Console.WriteLine("GBP to USD:        " + pounds.Rate);
            }

            // Depth uses the same hand-off. Only the first book of the first batch is printed, as
            // price x volume for bids and then asks, and this handler is disposed by hand after
            // its interest is removed.
            var books = new BlockingCollection<List<PriceUpdateL2>>();
            var depth = new PriceHandlerL2(batch => books.Add(batch));
            depth.AddInterest("VOD", "L");
            if (books.TryTake(out List<PriceUpdateL2> depthBatch, 10000))
            {
                PriceUpdateL2 book = depthBatch.First();
                Console.WriteLine("VOD depth:         " + string.Join(", ", book.Bids.Select(b => b.Item.Price + " x " + b.Item.Volume)) + " / " + string.Join(", ", book.Asks.Select(a => a.Item.Price + " x " + a.Item.Volume)));
            }
            depth.RemoveInterest("VOD");
            depth.Dispose();

            // Trades use the same pattern: from the first batch, only the first trade across all
            // its updates is printed, and nothing is printed if the batch has none.
            var tradeBatches = new BlockingCollection<List<TradeUpdate>>();
            using (var trades = new TradeHandler(batch => tradeBatches.Add(batch)))
            {
                trades.AddInterest("VOD", "L");
                if (tradeBatches.TryTake(out List<TradeUpdate> tradeBatch, 10000))
                    foreach (Trade trade in tradeBatch.SelectMany(u => u.Trades).Take(1))
                        Console.WriteLine("VOD trade:         " + trade.Volume + " at " + trade.Price + " (" + trade.Type + ", " + trade.Venue + ")");
                trades.RemoveInterest("VOD");
            }

            // This handler's batches are discarded. It keeps VOD.DFB on OTC subscribed while the
            // price-in-size tiers are read, and it is unsubscribed once the tier for a 6000 buy
            // has been taken.
            using (var ladder = new PriceHandlerL1(batch => { }))
            {
                ladder.AddInterest("VOD.DFB", "OTC");
                IPriceInSizeService tiers = PriceInSizeService.Instance(InstrumentDefinitionService.Instance);
                WaitFor(() => tiers.PriceInSizeEnabled("GBP", "VOD.DFB"));
                TierModel tier = tiers.GetTierByQuantity(TradeDirection.Buy, 6000m, "GBP", "VOD.DFB");
                // A null tier prints empty fields through the null-conditionals.
                Console.WriteLine("VOD.DFB 6000 buy:  tier " + tier?.Tier + ", " + tier?.Bid + " / " + tier?.Ask);
                ladder.RemoveInterest("VOD.DFB");
            }

            // A price alert; its action flashes the host's toolbar (a sound needs a sound device).
            var alert = new Alert("VOD", "L", AlertableField.Bid, AlertCondition.BigEquals, 72.52);
            // The Triggered handler is attached before the alert is added to the manager, and the
            // alert is removed afterwards so it does not stay registered.
            alert.Actions.Add(new UniversalLauncherAction(UniversalLauncherAction.LauncherAction.Flash));
            bool alerted = false;
            alert.Triggered += (sender, e) => alerted = true;
            AlertsManager.Instance.Alerts.Add(alert);
            WaitFor(() => alerted);
            Console.WriteLine("Alert:             VOD bid >= 72.52 fired " + alerted);
            AlertsManager.Instance.Alerts.Remove(alert);

            var quotes = new QuoteViewService<QuoteViewCommsMockStrategy>();
            // The handler prints the count of all cells and of the active ones from a response to
            // the single request sent through the mock comms strategy.
            quotes.OnResponseReceived += (sender, e) => Console.WriteLine("Quote view:        " + e.Value.Count + " cells, " + e.Value.Count(q => q.Active) + " prices");
            quotes.SendRequest();
            quotes.StopComms();
        }

        /// <summary>
        /// Today's orders from the trade server, one order's line, and a filter over them.
        /// </summary>
        private static void ShowTradeBook()
        {
            var book = CALRIRIX.Business.TradeBook.TradeBook.Instance;
            // The trade book is started and today's data is awaited before the Orders table is
            // read. ShowOrders runs while the book is still started, and Stop comes last.
            book.Start(null);
            WaitFor(() => book.IsTodayDataReady);
            TradeBookDataSet.OrdersDataTable orders = book.DataSet.Orders;
            Console.WriteLine("Trade book:        " + orders.Rows.Count + " orders today");
            if (orders.Rows.Count > 0)
            {
                TradeBookDataSet.OrdersRow row = orders[0];
                // Columns other than ClientOrderId are read by name, using each EColumns member's
                // text as the column name.
                Console.WriteLine("First order:       " + row.ClientOrderId + " " + row[TradeBookDataSet.OrdersDataTable.EColumns.v_Buy_Sell.ToString()] + " " + row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size.ToString()] + " " + row[TradeBookDataSet.OrdersDataTable.EColumns.v_Symbol.ToString()] + " @ " + row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Price.ToString()]);
            }
            // An AND of a custom symbol condition and a status condition is turned into SQL text.
            // That text serves as the DataView's RowFilter and is also printed after the count.
            var filter = new ANDCondition();
            filter.Conditions.Add(new SymbolCondition(SelectionType.Custom, "VOD"));
            filter.Conditions.Add(new StatusCondition(SelectionType.Custom, OrderStatusName.STATUS_NEW));
            Console.WriteLine("Working VOD:       " + new DataView(orders) { RowFilter = filter.ToSQL() }.Count + " orders (" + filter.ToSQL() + ")");
            ShowOrders();
            book.Stop();
        }

        /// <summary>
        /// A limit and a market order on Tesco with their reports as they arrive, the fill, an
        /// amend and a cancel of the limit order, and a cap check (the trade book must be running).
        /// </summary>
        private static void ShowOrders()
        {
            L2OrderManager orders = L2OrderManager.Instance;
            // Only FIX execution reports (35=8) and cancel rejects (35=9) are printed. The fill
            // part appears only when the message carries a last price, and the text only when the
            // message has one.
            GeneralFunctionLibrary.Delegates.SingleParamDelegate<FixMessage> print = m =>
            {
                if (m.Get(FixTag.MsgType) == "8" || m.Get(FixTag.MsgType) == "9")
                    Console.WriteLine("Order report:      " + m.Get(FixTag.ClOrdID) + " 35=" + m.Get(FixTag.MsgType) + " ExecType " + m.Get(FixTag.ExecType)
                        + " status " + m.Get(FixTag.OrdStatus) + (m.Exists(FixTag.LAST_PRICE) ? " filled " + m.Get(FixTag.LAST_QUANTITY) + " @ " + m.Get(FixTag.LAST_PRICE) : "")
                        + (m.Exists(FixTag.Text) ? " " + m.Get(FixTag.Text) : ""));
            };
            orders.OnBusinessEvent += print;
            InstrumentDefinitionService.Instance.GetInstrument("TSCO", out InstrumentDefinitionClass tesco);

            // The new order is cast to L2Order_Fix so its side, quantity and type can be set
            // before it is placed.
            var limit = (L2Order_Fix)orders.NewOrder(tesco);
            limit.Side = new OrderSide(TradeDirection.Buy);
            limit.Quantity = 200;
            limit.Type = new OrderType_Limit(tesco) { LimitPrice = 290 };
            Console.WriteLine("Limit order:       " + limit.PlaceOrderWithOptionalOrderId() + " buy 200 TSCO @ 290");
            // The wait lasts until the order is confirmed and its base order has an OrderId.
            WaitFor(() => limit.GetStatusFromOrder() == EOrderState.ORDER_CONFIRMED && ((BaseOrder)limit.BaseOrder).OrderId != null);

            var market = (L2Order_Fix)orders.NewOrder(tesco);
            market.Side = new OrderSide(TradeDirection.Buy);
            market.Quantity = 100;
            market.Type = new OrderType_Market(tesco);
            Console.WriteLine("Market order:      " + market.PlaceOrderWithOptionalOrderId() + " buy 100 TSCO");
            // The market order is awaited until filled; its client order id, filled size and
            // average price are then read from the base order.
            WaitFor(() => market.GetStatusFromOrder() == EOrderState.ORDER_FILL);
            var filled = (BaseOrder)market.BaseOrder;
            Console.WriteLine("Filled:            " + filled.ClientOrderId + " " + filled.SizeFilled + " @ " + filled.AveragePrice + " (" + market.GetStatusFromOrder() + ")");

            // The quantity and limit price are changed and the order is placed again. The wait
            // that follows ends when the base order's SizeTotal reaches 150.
            limit.Quantity = 150;
            ((OrderType_Limit)limit.Type).LimitPrice = 295;
            Console.WriteLine("Amend:             " + limit.PlaceOrderWithOptionalOrderId() + " to 150 @ 295");
            WaitFor(() => ((BaseOrder)limit.BaseOrder).SizeTotal == 150);
            Console.WriteLine("Cancel:            " + limit.DeleteOrder());
            // The cancel is awaited until the base order's status code is 4, the FIX value for
            // canceled.
            WaitFor(() => ((BaseOrder)limit.BaseOrder).StatusCode == "4");
            SecomConnection.Instance.Flush(5000);
            foreach (var order in new[] { limit, market })
            {
                // Both orders are looked up in the trade book's Orders table by their client order
                // ids after the flush.
                TradeBookDataSet.OrdersRow row = CALRIRIX.Business.TradeBook.TradeBook.Instance.DataSet.Orders.FindByClientOrderId(((BaseOrder)order.BaseOrder).ClientOrderId);
                Console.WriteLine("Trade book line:   " + row.ClientOrderId + " " + row[TradeBookDataSet.OrdersDataTable.EColumns.v_Buy_Sell.ToString()] + " " + row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size.ToString()] + " " + row[TradeBookDataSet.OrdersDataTable.EColumns.v_Symbol.ToString()] + " status " + row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Status.ToString()] + " filled " + row[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_filled.ToString()]);
            }
            // The report printer is detached before the cap check, so that order's traffic is not
            // printed.
            orders.OnBusinessEvent -= print;

            // The 6000 market order is only cap-checked, never placed. The result comes back
            // through the callback into a BlockingCollection and is waited for up to 10000 ms.
            var results = new System.Collections.Concurrent.BlockingCollection<ICapCheckResult>();
            var big = (L2Order_Fix)orders.NewOrder(tesco);
            big.Side = new OrderSide(TradeDirection.Buy);
            big.Quantity = 6000;
            big.Type = new OrderType_Market(tesco);
            new L2OrderCapCheckService(big, (sender, result) => results.Add(result)).SendCapCheck();
            results.TryTake(out ICapCheckResult cap, 10000);
            Console.WriteLine("Cap check:         6000 TSCO " + cap.Status + " " + string.Join("; ", cap.FailureDescriptionList));
        }

        /// <summary>
        /// The host's row over a position record.
        /// </summary>
        private sealed class PositionRow : IPositionAdapter
        {
            /// <summary>
            /// Wraps a position record. PropertyChanged subscriptions are forwarded to the record,
            /// so handlers attach to it directly and it raises the notifications.
            /// </summary>
            public PositionRow(PosKeeperEntry entry) { BaseElement = entry; }
            public PosKeeperEntry BaseElement { get; }
            public string PrimaryKey => BaseElement.PrimaryKey;
            public event PropertyChangedEventHandler PropertyChanged
            {
                add { BaseElement.PropertyChanged += value; }
                remove { BaseElement.PropertyChanged -= value; }
            }
        }

        private sealed class PositionRows : IPositionAdapterFactory<PositionRow>
        {
            /// <summary>
            /// AdaptedPositionList uses this to build a PositionRow for each record it receives.
            /// </summary>
            public PositionRow GetAdapter(PosKeeperEntry entry) => new PositionRow(entry);
        }

        /// <summary>
        /// The master account's open positions from the position keeper, priced live.
        /// </summary>
        private static void ShowPositions()
        {
            // ListChangedTypeMask.All passes every kind of list change. The list is then bound to
            // the master account's open positions, which needs the account download from the logon
            // to have completed.
            var open = new AdaptedPositionList<PositionRow>(new PositionRows(), ListChangedTypeMask.All, null);
            PositionsController.Instance.BindToOpenPositions(open, AccountManager.Instance.MasterAccount.Account);
            // decimal.MaxValue marks a profit or deposit that has not been computed yet. The wait
            // lasts until there is at least one position and none still carries that marker; the
            // print below shows - for a deposit still unset when the 10 second cap ran out.
            WaitFor(() => open.Count > 0 && Rows(open).All(r => ((OpenPositionDefinition)r.BaseElement).ProfitLoss != decimal.MaxValue && ((OpenPositionDefinition)r.BaseElement).Deposit != decimal.MaxValue));
            foreach (PositionRow row in Rows(open))
            {
                var position = (OpenPositionDefinition)row.BaseElement;
                Console.WriteLine("Position:          " + position.EPIC + " " + position.Direction + " " + position.Quantity + " from " + position.Price + ", now " + position.CurrentPrice + ", P&L " + position.ProfitLoss + ", deposit " + (position.Deposit == decimal.MaxValue ? "-" : position.Deposit.ToString()));
            }

            // Closes the first position; the store loses it once the close is filled.
            int before = open.Count;
            // A close order is placed for the first position, and the wait then lasts until the
            // list has fewer rows than before.
            var first = (OpenPositionDefinition)Rows(open).First().BaseElement;
            Console.WriteLine("Close:             " + first.EPIC + " " + L2OrderManager.Instance.CloseOrder(first).PlaceOrderWithOptionalOrderId());
            WaitFor(() => open.Count < before);
            Console.WriteLine("Positions after:   " + string.Join(", ", Rows(open).Select(r => ((OpenPositionDefinition)r.BaseElement).EPIC)));
            PositionsController.Instance.Unsubscribe(open);
        }

        /// <summary>
        /// A copy of the rows; the list changes on the positions' own thread (the host reads it on
        /// its UI thread), so a copy taken while it changes is taken again.
        /// </summary>
        private static List<PositionRow> Rows(AdaptedPositionList<PositionRow> list)
        {
            // The copy is retried, sleeping 10 ms after each ArgumentException, until it succeeds;
            // there is no retry limit.
            while (true)
            {
                try { return list.ToList(); }
                catch (ArgumentException) { Thread.Sleep(10); }
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // The condition is polled on the calling thread every 20 ms, and the method returns as
            // soon as it holds or 10000 ms have passed. A timeout is not reported, so callers
            // carry on and some of them guard their results with null checks.
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
        }
    }
}
