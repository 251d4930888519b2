using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Autofac;
using CALRIRIX.Business;
using CALRIRIX.Business.InformationMessages;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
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
            string userName = args.Length > 0 ? args[0] : "jsmith";

            using (var userManagerServer = new UserManagerServer())
            using (var instrumentServer = new InstrumentServer())
            using (new RestServer())
            {
                // The host's sign-in gives the logon strings it hands the library.
                if (!userManagerServer.TrySignIn(userName, out string webServiceInfo, out string secomInfo))
                {
                    Console.WriteLine("Unknown user " + userName);
                    return 1;
                }
                LogonInfo.Instance.WebServiceInfo = webServiceInfo;
                LogonInfo.Instance.SecomInfo = secomInfo;

                IContainer container = DependencyLoader.Configure();
                container.Resolve<IUserDefinitionService>();
                // Asks for the exchanges once the user is logged on.
                IExchangeDefinitionService exchanges = ExchangeDefinitionService.Instance();

                var messages = new InformationMessageListener();
                messages.OnMessageReceived += text => Console.WriteLine("Dashboard: " + text);

                AccountManager accounts = AccountManager.Instance;
                accounts.UpdateEvent += update => Console.WriteLine("User update: " + update.TypeID());

                // Logs on: this UserManager asks the service for the logon.
                using (var userManager = new UserManager(update => { }))
                {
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

                    ShowExchanges(exchanges);
                    ShowInstruments(instrumentServer);

                    userManagerServer.SendDashboardMessage("Markets open at 08:00");
                    userManagerServer.LogOff(userName);
                    SecomConnection.Instance.Flush(5000);
                    Console.WriteLine("After log off:     user " + (UserManager.Instance.UserName ?? "(none)") + ", master account " + (accounts.MasterAccount?.Account ?? "(none)"));
                }

                // Shuts the services down (BusinessServiceInstanceManager.CleanUpBusinessServices once
                // every service it disposes is built).
                UserDefinitionService.DisposeInstance();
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

            WaitFor(() => exchanges.DownloadComplete);
            foreach (ExchangeDefinition exchange in exchanges.GetExchanges().Values)
                Console.WriteLine("Exchange:          " + exchange.ExchangeID + " " + exchange.DisplayName + (exchange.Tradable ? " (tradable)" : ""));

            var lse = (ExchangeDefinition)exchanges.GetExchange("L");
            // The order types arrive one by one: wait until they stop coming.
            int count = -1;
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
                foreach (DisplayItem<string, string> timeInForce in lse.TimeInForce(orderType.Data).Data)
                    timesInForce.Add(timeInForce.Display);
                Console.WriteLine("LSE order type:    " + orderType.Display + ": " + string.Join(", ", timesInForce));
            }
            Console.WriteLine("LSE default:       " + lse.GetOrderTypeDisplayName(lse.DefaultOrderTypeID) + ", " + lse.GetTimeInForceDisplayName(lse.DefaultOrderTypeID, lse.DefaultTimeInForceID(lse.DefaultOrderTypeID)));

            Currency pence = CurrencyMappingFactory.Instance.GetCurrency("GBX");
            TickMatrixFactory.GetGeneralMatrix("L", "LSE_FTSE100", pence);
            WaitFor(() => TickMatrixDatabase.Instance.GetTickMatrix("LSE_FTSE100") != null);
            ITickMatrix matrix = TickMatrixFactory.GetGeneralMatrix("L", "LSE_FTSE100", pence);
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
            WaitFor(() => instruments.DownloadComplete);

            foreach (string symbol in new[] { "VOD", "EURUSD", "ESZ6", "FTSE.DFB" })
            {
                if (instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument))
                    Console.WriteLine("Instrument:        " + symbol + " " + instrument.GetType().Name + " " + instrument.SecurityDescription + ", 1234.5678 shows as " + instrument.FormatPriceAsString(1234.5678) + ", next tick " + instrument.TickMatrix?.Increment(1234.5678m));
                else
                    Console.WriteLine("Instrument:        " + symbol + " not found");
            }
            foreach (SymbolSearchResultElement found in instruments.SearchForSymbolBegining("IBM"))
                Console.WriteLine("Search IBM:        " + found.Symbol + " " + found.SymSfx + " " + found.Name);

            // The server changes an instrument: the record arrives live, then a version-change batch.
            InstrumentVersionChangedEventArgs changed = null;
            instruments.UpdateEvent1 += (sender, update) => Console.WriteLine("Live update:       " + update.Symbol + " " + update.Operation);
            instruments.InstrumentVersionChanged += (sender, versions) => changed = versions;
            instrumentServer.PublishInstrumentChange("L", "BARC", new Dictionary<FixTag, string> { { FixTag.Name, "Barclays Plc" }, { FixTag.VersionNumber, "5" } });
            WaitFor(() => changed != null);
            instruments.GetInstrument("BARC", out InstrumentDefinitionClass barclays);
            Console.WriteLine("Version change:    " + string.Join(", ", changed?.ChangedSymbols ?? new List<string>()) + ", now " + barclays?.Name);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
        }
    }
}
