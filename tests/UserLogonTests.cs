using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using CALRIRIX.Business.Alerts;
using CALRIRIX.Business.BusinessServiceManager;
using CALRIRIX.Business.InformationMessages;
using CALRIRIX.Business.Pricing;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.InstrumentDatabase;
using CALRIRIX.Messaging;
using CALRIRIX.StandIns;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    /// <summary>
    /// Logs "jsmith" on once, as the host does: sign-in strings from the user-manager stand-in,
    /// the container from DependencyLoader, then a UserManager that asks for the logon; the
    /// instrument-server and tax-service stand-ins answer beside it.
    /// </summary>
    public sealed class LogonFixture : IDisposable
    {
        public LogonFixture()
        {
            Server = new UserManagerServer();
            Instruments = new InstrumentServer();
            Prices = new PricingServer();
            Tax = new TaxServer();
            Trades = new TradeServer();
            Figures = new StreamingFiguresServer();
            Rest = new RestServer(0);
            Positions = new PositionKeeperServer();
            // LogonInfo is filled before the container is configured and the UserManager is built,
            // which is the same order the host uses.
            Assert.True(Server.TrySignIn("jsmith", out string web, out string secom));
            LogonInfo.Instance.WebServiceInfo = web;
            LogonInfo.Instance.SecomInfo = secom;

            // As the host: the environment local instrument data is kept under.
            InstrumentDatabase.Instance.Environment = "Tests";
            DependencyLoader.Configure().Resolve<IUserDefinitionService>();
            AccountManager.Instance.UpdateEvent += update => { };
            // Built before the logon, as the host builds its services: it asks once logged on.
            ExchangeDefinitionService.Instance();
            // Kept as a property so that Dispose can release it first.
            Logon = new UserManager(update => { });
            EnsureLoggedOn();
            // The exchanges (and the order-type requests they start) come in while logged on.
            WaitFor(() => ExchangeDefinitionService.Instance().DownloadComplete);
        }

        public UserManagerServer Server { get; }
        public InstrumentServer Instruments { get; }
        public PricingServer Prices { get; }
        public TaxServer Tax { get; }
        public TradeServer Trades { get; }
        public StreamingFiguresServer Figures { get; }
        public RestServer Rest { get; }
        public PositionKeeperServer Positions { get; }
        public UserManager Logon { get; }

        /// <summary>
        /// Asks the user-definition service again only if an earlier test left the user logged off.
        /// It then waits for both the user name and the master account, so tests that read accounts
        /// start with them present.
        /// </summary>
        public void EnsureLoggedOn()
        {
            if (UserManager.Instance.UserName == null)
                UserDefinitionService.Instance.DoRequest();
            WaitFor(() => UserManager.Instance.UserName != null && AccountManager.Instance.MasterAccount != null);
        }

        /// <summary>
        /// As the host: the instrument service's environment, then its user, once; waits for its download.
        /// </summary>
        public static InstrumentDefinitionService EnsureInstruments()
        {
            InstrumentDefinitionService instruments = InstrumentDefinitionService.Instance;
            // Only the first call sets the environment and user; later calls just wait for the
            // download.
            if (instruments.User == null)
            {
                instruments.Environment = "Tests";
                instruments.User = UserManager.Instance.UserName;
            }
            WaitFor(() => instruments.DownloadComplete);
            return instruments;
        }

        /// <summary>
        /// Polls every 10 ms for up to 10 s. The final Assert evaluates the condition again, so a
        /// timeout fails the test instead of returning quietly, and a condition that turns true
        /// right at the deadline still passes.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>
        /// Runs a session in an application domain of its own, so that its services start cold and
        /// the other tests' stay up; appSettings are what the domain's host config sets.
        /// </summary>
        public static TResult InNewDomain<TSession, TResult>(Func<TSession, TResult> run, string appSettings = "")
            where TSession : MarshalByRefObject
        {
            // Each call gets a uniquely named config file. appSettings is inserted as raw XML, so
            // the default "" gives an empty appSettings element.
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            // Starts from the current domain's setup so the new domain resolves assemblies the
            // same way; only the config file differs.
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain(typeof(TSession).Name, null, setup);
            try
            {
                // TSession is created inside the new domain and comes back as a proxy, so run's
                // calls execute there. The result has to cross back, which a bool[] can.
                return run((TSession)domain.CreateInstanceAndUnwrap(typeof(TSession).Assembly.FullName, typeof(TSession).FullName));
            }
            finally
            {
                // The domain is unloaded before its config file is deleted, and both happen even
                // when run throws.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>
        /// Signs jsmith on through the user-manager stand-in as the host does; the logon is in when
        /// this returns.
        /// </summary>
        public static UserManager SignOn(UserManagerServer users)
        {
            // Uses the same steps as the fixture constructor, minus the exchange wait. It waits
            // only for UserName to read "jsmith", not for accounts.
            Assert.True(users.TrySignIn("jsmith", out string web, out string secom));
            LogonInfo.Instance.WebServiceInfo = web;
            LogonInfo.Instance.SecomInfo = secom;
            DependencyLoader.Configure().Resolve<IUserDefinitionService>();
            var logon = new UserManager(update => { });
            WaitFor(() => UserManager.Instance.UserName == "jsmith");
            return logon;
        }

        public void Dispose()
        {
            Logon.Dispose();
            Tax.Dispose();
            Trades.Dispose();
            Figures.Dispose();
            Rest.Dispose();
            Positions.Dispose();
            Instruments.Dispose();
            Prices.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>
    /// The tests that need a logged-on user share one logon and run one after another.
    /// </summary>
    [CollectionDefinition("Logon")]
    public class LogonCollection : ICollectionFixture<LogonFixture>
    {
    }

    [Collection("Logon")]
    public class UserLogonTests
    {
        private readonly LogonFixture _logon;

        public UserLogonTests(LogonFixture logon)
        {
            _logon = logon;
            // xUnit builds this class once per test, so every test starts logged on again,
            // including the one after LogOffClearsTheUserAndItsAccounts.
            _logon.EnsureLoggedOn();
        }

        [Fact]
        public void LogonGivesUserServersAndPermissions()
        {
            UserManager user = UserManager.Instance;

            Assert.Equal("jsmith", user.UserName);
            Assert.Equal("TradeSvr", user.TradeServerName);
            Assert.Equal("InstrumentSvr", user.InstrumentServerName);
            Assert.True(user.IGUser);
            Assert.True(user.AllowTradeAudit);
            Assert.True(user.IsBetInputUser);
            // Being a bet-input user does not imply the "Bet" feature; the two are checked
            // separately.
            Assert.False(user.HasFeature("Bet"));
            Assert.True(user.PriceInSizeEnabled);
            Assert.Contains("Positions", user.L1_ViewList);
        }

        [Fact]
        public void UserChangeAfterLogonReachesSubscribers()
        {
            IUpdate received = null;
            SingleParamHandler handler = new SingleParamHandler(u => received = u);
            UserManager.Instance.UpdateEvent += handler.Invoke;
            try
            {
                _logon.Server.SetUserField((FixTag)UserManagerUpdateFields.L1ViewNames, "Dealing,Alerts");
                LogonFixture.WaitFor(() => received != null);

                Assert.True(((UserDefinitionUpdate)received).Contains((FixTag)UserManagerUpdateFields.L1ViewNames));
                // The comma list is split into L1_ViewList with its order kept.
                Assert.Equal(new[] { "Dealing", "Alerts" }, UserManager.Instance.L1_ViewList);
            }
            finally
            {
                UserManager.Instance.UpdateEvent -= handler.Invoke;
                // Restores the list that LogonGivesUserServersAndPermissions expects to contain
                // "Positions", and Flush lets that change arrive before the next test.
                _logon.Server.SetUserField((FixTag)UserManagerUpdateFields.L1ViewNames, "Dealing,Positions,Orders");
                SecomConnection.Instance.Flush(5000);
            }
        }

        [Fact]
        public void OrderIdsKeepThePrefixAndCountUp()
        {
            // Client ids and parent ids share one counter and differ only by separator. If first
            // is "JS7-41", parent must be "JS7*42" and next "JS7-43".
            string first = UserManager.Instance.NewClientOrderID;
            string parent = UserManager.Instance.NewParentOrderID;
            string next = UserManager.Instance.NewClientOrderID;

            Assert.StartsWith("JS7-", first);
            // Substring(4) skips the "JS7-" prefix to read the counter.
            int n = int.Parse(first.Substring(4));
            Assert.Equal("JS7*" + (n + 1), parent);
            Assert.Equal("JS7-" + (n + 2), next);
        }

        [Fact]
        public void AccountsComeFromTheDownload()
        {
            AccountManager accounts = AccountManager.Instance;

            Assert.Equal("ABC12", accounts.MasterAccount.Account);
            // The lookup ignores case and returns the very object held as the master account.
            Assert.Same(accounts.MasterAccount, accounts.GetAccount("abc12"));
            Assert.True(accounts.HasAccount("CFD34"));
            Assert.False(accounts.HasAccount("XYZ90"));
            Assert.True(accounts.GetAccount("SHR56").IsPhysicalAccount);
            // SubAccounts leaves out the master account and keeps the download's order.
            Assert.Equal(new[] { "CFD34", "SHR56" }, accounts.SubAccounts.ConvertAll(a => a.Account));
            Assert.Equal("CFD34", Assert.Single(accounts.CFDSubAccounts).Account);
            Assert.True(accounts.IsExchangeTradeable("DE"));
            Assert.False(accounts.IsExchangeTradeable("HK"));
        }

        [Fact]
        public void LogOffClearsTheUserAndItsAccounts()
        {
            IUpdate received = null;
            SingleParamHandler handler = new SingleParamHandler(u => received = u);
            UserManager.Instance.UpdateEvent += handler.Invoke;
            try
            {
                // Logs jsmith off from the server side. The next test's constructor logs back on
                // through EnsureLoggedOn.
                _logon.Server.LogOff("jsmith");
                LogonFixture.WaitFor(() => received != null);
                // Flushes so that the account clearing that follows the first update has arrived
                // before the asserts run.
                SecomConnection.Instance.Flush(5000);

                Assert.Equal(UpdateType.UserDefinition, received.TypeID());
                Assert.False(UserManager.Instance.UserDefinition.IsLoggedOn);
                Assert.Null(UserManager.Instance.UserName);
                Assert.Null(AccountManager.Instance.MasterAccount);
                Assert.False(AccountManager.Instance.HasAccount("CFD34"));
            }
            finally
            {
                UserManager.Instance.UpdateEvent -= handler.Invoke;
            }
        }

        [Fact]
        public void DashboardBroadcastsReachTheListenerAndEmptyOnesDoNot()
        {
            var received = new ConcurrentQueue<string>();
            var listener = new InformationMessageListener();
            listener.OnMessageReceived += received.Enqueue;

            // The empty broadcast is sent first; only the non-empty one may reach the listener.
            _logon.Server.SendDashboardMessage(string.Empty);
            _logon.Server.SendDashboardMessage("Markets open at 08:00");
            SecomConnection.Instance.Flush(5000);

            Assert.Equal(new[] { "Markets open at 08:00" }, received.ToArray());
        }

        [Fact]
        public void CleanUpDisposesTheServicesOfASession()
        {
            // Each false means the service instance changed across CleanUpBusinessServices. The
            // session runs in its own domain so the shared fixture's services stay up.
            Assert.Equal(new[] { false, false, false, false, false },
                LogonFixture.InNewDomain((ShutDownSession session) => session.LogOnAndCleanUp()));
        }

        /// <summary>
        /// Logs on, takes the services as the host does, shuts them down and tells for each whether
        /// it is still the one the session used.
        /// </summary>
        public sealed class ShutDownSession : MarshalByRefObject
        {
            public bool[] LogOnAndCleanUp()
            {
                // The using blocks release the logon before the user-manager server it signed on
                // through.
                using (var users = new UserManagerServer())
                using (LogonFixture.SignOn(users))
                {
                    object[] before = Services();
                    BusinessServiceInstanceManager.CleanUpBusinessServices();
                    object[] after = Services();
                    // Element i is true only when service i is still the same object after
                    // cleanup.
                    return before.Select((service, i) => ReferenceEquals(service, after[i])).ToArray();
                }
            }

            /// <summary>
            /// The fixed order lines up the before and after arrays by index.
            /// </summary>
            private static object[] Services() => new object[]
            {
                UserDefinitionService.Instance, ExchangeDefinitionService.Instance(), AlertsManager.Instance,
                L2OrderManager.Instance, PriceProvider.Instance
            };
        }

        /// <summary>
        /// Both += and -= use handler.Invoke. The two delegates compare equal because they share
        /// the same target and method, so the subscription is really removed.
        /// </summary>
        private sealed class SingleParamHandler
        {
            private readonly Action<IUpdate> _action;
            public SingleParamHandler(Action<IUpdate> action) { _action = action; }
            public void Invoke(IUpdate update) { _action(update); }
        }
    }
}
