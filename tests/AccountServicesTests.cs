/*
 * Exercises the account-level business services against the logged-on session shared by the Logon
 * test collection: account, client and location lookups, identity coordinators and their tokens,
 * streaming account figures, party details, commission and charges, consideration strategies and
 * the trade input event aggregator. Callback-style requesters are made blocking through Wait,
 * which fails the test if no answer comes within ten seconds. Begin/End pairs are called back to
 * back, so End blocks until the result is ready. The expected figures come from the session's
 * prepared data, and the one test that attaches a handler to a shared coordinator detaches it in a
 * finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.AccountManagement.Accounts;
using CALRIRIX.Business.AccountManagement.Clients;
using CALRIRIX.Business.AccountManagement.Coordination;
using CALRIRIX.Business.AccountStreamingFigures;
using CALRIRIX.Business.BetInputAccountService;
using CALRIRIX.Business.PartyDetailsManagement;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.SharesCharges;
using CALRIRIX.Business.TradeInput.EventAggregator;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    /// <summary>
    /// The Logon collection makes xUnit run this class serially with the other classes in that
    /// collection and hand every test the same LogonFixture instance.
    /// </summary>
    [Collection("Logon")]
    public class AccountServicesTests
    {
        private readonly LogonFixture _logon;

        public AccountServicesTests(LogonFixture logon)
        {
            _logon = logon;
            // xUnit builds a new instance of the class for each test, so this runs before every
            // test and not only once.
            logon.EnsureLoggedOn();
        }

        /// <summary>
        /// Turns a callback API into a blocking call. start receives a completion delegate that
        /// stores the value and sets the event, and the test fails unless the event is set within
        /// 10 000 ms. The value may be null, as when a not-found callback passes null, so callers
        /// check it afterwards.
        /// </summary>
        private static T Wait<T>(Action<Action<T>> start) where T : class
        {
            T result = null;
            var done = new ManualResetEventSlim();
            start(value => { result = value; done.Set(); });
            Assert.True(done.Wait(10000));
            return result;
        }

        [Fact]
        public void AccountDetailsComeFromTheUserManagerWithTheExchangesSegments()
        {
            using (var service = new AccountDetailsService())
            {
                // Null callback and state, then End at once: End waits for the lookup and rethrows
                // its failure, which UnknownAccountIsNotFound relies on.
                IAccountDetails details = service.EndAccountLookup(service.BeginAccountLookup("CFD34", null, null));

                Assert.Equal("CFD34", details.Account);
                Assert.Equal(new[] { "MERGER", "RIGHTS" }, details.CorporateActions.ToArray());
                // London Stock Exchange and Xetra, by name: their segments, sorted.
                Assert.Equal(new[] { "DE", "L", "LIOB" }, details.Exchanges.ToArray());
            }
        }

        [Fact]
        public void EmptyCorporateActionsDoNotHideTheElementsAfterThem()
        {
            // The account is asked for in lower case and comes back upper case. The second
            // delegate is the not-found path; it passes null so that Wait still returns instead of
            // timing out.
            AccountDetails details = Wait<AccountDetails>(found => AccountRequester.Instance.GetDetailsForAccount("abc12", d => found(d), a => found(null)));

            Assert.Equal("ABC12", details.Account);
            // Label and SubAccounts are checked after an empty CorporateActions to show that
            // reading carries on past the empty element.
            Assert.Empty(details.CorporateActions);
            Assert.Equal("Retail", details.Label);
            Assert.Equal(new[] { "ABC12", "CFD34", "SHR56" }, details.SubAccounts.ToArray());
        }

        [Fact]
        public void UnknownAccountIsNotFound()
        {
            using (var service = new AccountDetailsService())
            {
                var error = Assert.Throws<IdentifierNotFoundException>(() => service.EndAccountLookup(service.BeginAccountLookup("NOPE1", null, null)));
                Assert.Equal("NOPE1", error.Identifier);
            }
            // The not-found callback is given the identifier upper-cased ("nope2" becomes
            // "NOPE2"). A successful lookup would pass "found" and fail the comparison.
            Assert.Equal("NOPE2", Wait<string>(notFound => AccountRequester.Instance.GetDetailsForAccount("nope2", d => notFound("found"), a => notFound(a))));
        }

        [Fact]
        public void ClientDetailsComeFromTheUserManager()
        {
            var service = new ClientDetailsService();
            IClientDetails client = service.ClientLookup("jsmith");

            Assert.Equal("C1001", client.ClientId);
            // Each account is joined with its funding restriction by a colon, so the order and
            // both values are checked in one comparison.
            Assert.Equal(new[] { "ABC12:DOM", "CFD34:INT" }, client.Accounts.Select(a => a.AccountId + ":" + a.AccountFundingRestrictions).ToArray());
            Assert.Throws<IdentifierNotFoundException>(() => service.ClientLookup("nobody"));
            service.Dispose();
        }

        [Fact]
        public void CoordinatorsHandOutIdentifiersAndOneTokenAtATime()
        {
            var coordinator = TradeInputIdentityCoordinator.Instance;
            AccountIdentifier changed = null;
            // Records the coordinator's current identifier at the moment the event fires, so
            // changed holds the value after the last change.
            EventHandler<AccountIdentifierChangedEventArgs> onChanged = (s, e) => changed = (AccountIdentifier)coordinator.AccountIdentifier;
            coordinator.AccountIdentifierChanged += onChanged;
            try
            {
                var accounts = coordinator.Factory.CreateAccountIdentifierService();
                // The coordinator is a process-wide instance, so the list is emptied before
                // counting.
                accounts.Clear();
                accounts.AddIdentifier(new AccountIdentifier("ABC12"));
                // The same identifier is added twice and then updated. The test expects a single
                // entry whose change event reports CFD34.
                accounts.AddIdentifier(new AccountIdentifier("ABC12"));
                accounts.UpdateIdentifier(new AccountIdentifier("CFD34"));

                Assert.Equal(1, accounts.Count);
                Assert.Equal("CFD34", changed.Identifier);
            }
            finally
            {
                // Detaches the lambda from the singleton so that later changes made by other tests
                // do not write to this test's local.
                coordinator.AccountIdentifierChanged -= onChanged;
            }
        }

        [Fact]
        public void TokenTakenOnOneThreadIsReleasedOnAnother()
        {
            var coordinator = BetInputIdentityCoordinator.Instance;
            // The first token is taken with a 1000 ms timeout and held while the next acquire is
            // tried.
            var token = coordinator.EndAcquireIdentityCoordinationToken(coordinator.BeginAcquireIdentityCoordinationToken(1000, null, null));

            // While the token is held, an acquire with a 50 ms timeout is expected to fail, so
            // only one holder can exist at a time.
            Assert.Throws<TokenAcquisitionException>(() =>
                coordinator.EndAcquireIdentityCoordinationToken(coordinator.BeginAcquireIdentityCoordinationToken(50, null, null)));
            // The token is released on a different thread, and Join makes that release finish
            // before the reacquire below. Success shows the token is not tied to the thread that
            // took it.
            var release = new Thread(token.Release);
            release.Start();
            release.Join();

            // Disposing the reacquired token gives it back, so later users of the coordinator can
            // take it.
            using (coordinator.EndAcquireIdentityCoordinationToken(coordinator.BeginAcquireIdentityCoordinationToken(1000, null, null)))
            {
            }
        }

        [Fact]
        public void StreamingFiguresSnapshotThenUpdates()
        {
            using (var service = new StreamingFiguresService())
            {
                IStreamingFiguresSubscription subscription = service.Subscribe("ABC12");
                IStreamingFigures latest = null;
                int updates = 0;
                // Handlers go on before Subscribe so the first snapshot is not missed. Interlocked
                // is used because updates may be raised on another thread.
                subscription.StreamingFiguresUpdate += (s, e) => { latest = e.StreamingFigures; Interlocked.Increment(ref updates); };
                subscription.Subscribe();

                // VOD 1000 from 70 at mid 72.53 and BARC -200 from 220 at mid 214.15, guaranteed.
                Assert.Equal(2530m, latest.NonControlledProfitLoss);
                Assert.Equal(1170m, latest.ControlledProfitLoss);
                Assert.Equal(28700m, latest.Equity);
                // The expected total deposit is written as the sum of two per-position amounts.
                Assert.Equal(14506m + 8566m, latest.TotalDeposit);

                // Tick moves the fixture's prices one step. The snapshot counted as update 1, so 2
                // means the tick's update has arrived.
                _logon.Figures.Tick();
                LogonFixture.WaitFor(() => updates == 2);
                // Every price a step up: VOD +0.02 x 1000, BARC +0.05 x -200.
                Assert.Equal(28710m, latest.Equity);

                subscription.Unsubscribe();
                // A tick after Unsubscribe, followed by a flush of messages in flight, must leave
                // the count at 2.
                _logon.Figures.Tick();
                SecomConnection.Instance.Flush(5000);
                Assert.Equal(2, updates);
            }
        }

        [Fact]
        public void AccountLocationAndTieredMarginsComeFromTheServers()
        {
            MelteRixMap location = Wait<MelteRixMap>(found => AccountLocationRequesterService.Instance.RequestAccountLocation("SHR56", map => found(map)));
            Assert.Equal("DUB", location.Company);

            AccountTieredMarginsV2 margins = Wait<AccountTieredMarginsV2>(found =>
                AccountTieredMarginsRequesterService.Instance.GetTieredMargin("ABC12", "VOD", "1", (account, epic, m) => found(m)));
            Assert.Equal("VOD", margins.Epic);
            // The bands' margin factors are compared as strings, in the order the bands come back.
            Assert.Equal(new[] { "20", "25", "50" }, margins.Bands.Select(b => b.MarginFactor).ToArray());
            Assert.Equal(MarginUnit.PCT, margins.DepositFactorType);
        }

        [Fact]
        public void TheShippedConfigGivesEachLocationItsDepositCorrection()
        {
            // The table reads its section once from the application's config: a domain whose config is the
            // example's app.config reads the section shipped there.
            AppDomain domain = AppDomain.CreateDomain("CRDepositCorrectionTable", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(AccountServicesTests).Assembly.Location),
                ConfigurationFile = Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "example", "app.config")
            });
            // DoCallBack runs ReadCorrectionFactors inside the new domain. Its result comes back
            // as a string through the domain's data slots, and the domain is unloaded in every
            // case.
            try
            {
                domain.DoCallBack(ReadCorrectionFactors);
                // Configured locations return true with their factor as written in the config, and
                // decimal keeps the scale, so 1.0 prints as "1.0". The unknown XXX returns false
                // with factor 1.
                Assert.Equal("LDN True 1.0, DUB True 1.0, XXX False 1", domain.GetData("factors"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs in the child domain, so it is static and reports only through AppDomain.SetData.
        /// </summary>
        private static void ReadCorrectionFactors()
        {
            AppDomain.CurrentDomain.SetData("factors", string.Join(", ", new[] { "LDN", "DUB", "XXX" }.Select(location =>
                location + " " + AccountLocationDepositTable.GetCorrectionFactor(location, out decimal factor) + " " + factor.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so the config is found
        /// next to the source tree rather than the build output.
        /// </summary>
        private static string SourceFile([CallerFilePath] string path = null) => path;

        [Fact]
        public void PartyDetailsArriveInFragmentsUntilTheLast()
        {
            // The request waits up to 1000 ms and reports a timeout through the out flag. Handlers
            // are attached before Subscribe, and a ConcurrentQueue takes fragments that may arrive
            // on another thread.
            IPartyDetailsSubscription subscription = new PartyDetailsService().GetPartyDetails(1000, out bool timedOut);
            var parties = new System.Collections.Concurrent.ConcurrentQueue<PartyDetails>();
            var completed = new ManualResetEventSlim();
            subscription.PartyDetailsUpdate += (s, e) => parties.Enqueue(e.PartyDetails);
            subscription.PartyDetailsCompleted += (s, e) => completed.Set();
            subscription.Subscribe();

            Assert.False(timedOut);
            // PartyDetailsCompleted is expected once the last fragment has been raised, so the
            // queue is complete once this wait succeeds.
            Assert.True(completed.Wait(10000));
            Assert.Equal(PartyDetailsSubscriptionStatus.Completed, subscription.Status);
            Assert.Equal(new[] { "P1 MKTA MKA CREST ST01", "P2 MKTB MKB CREST ST02" },
                parties.Select(p => string.Join(" ", p.ReportId, p.PartyId, p.Mnemonic, p.SettlesIn, p.SettlementCode)).ToArray());
        }

        [Fact]
        public void CommissionAndChargesForAShareTrade()
        {
            var requester = new CommissonRequester();
            // The same request is made twice. Wait<T> fixes the callback's parameter type, which
            // selects whether commission values or charges are returned.
            CommissionValues commission = Wait<CommissionValues>(found =>
                requester.RequestData("SHR56", "VOD", "10000", TradeDirection.Buy, "72.5", "GBP", "L2", "1", values => found(values)));
            CommissionCharges charges = Wait<CommissionCharges>(found =>
                requester.RequestData("SHR56", "VOD", "10000", TradeDirection.Buy, "72.5", "GBP", "L2", "1", c => found(c)));
            requester.Dispose();

            // 0.1% of 725,000; stamp duty 0.5% and the levy 0.002% on a buy.
            Assert.Equal(725m, commission.Commission);
            Assert.Equal("3:GBP", commission.CommissionType + ":" + commission.Currency);
            // On 10 000 × 72.5 = 725 000, 0.5% is 3625 and 0.002% is 14.5. Each amount is prefixed
            // by its charge type code.
            Assert.Equal(new[] { "5:3625", "4:14.5" }, charges.Charges.Select(c => c.Type + ":" + c.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray());
        }

        [Fact]
        public void ChargesRequestedWhileCommissionIsPendingDoNotDropIt()
        {
            var requester = new CommissonRequester();
            CommissionValues commission = null;
            CommissionCharges charges = null;
            var both = new CountdownEvent(2);
            // Both requests are sent before either answer arrives. The countdown reaches zero only
            // when both callbacks have run, so the first request must survive the second.
            requester.RequestData("SHR56", "VOD", "100", TradeDirection.Buy, "72.5", "GBP", "L2", "1", values => { commission = values; both.Signal(); });
            requester.RequestData("SHR56", "IBM", "100", TradeDirection.Sell, "221.3", "USD", "L2", "1", c => { charges = c; both.Signal(); });

            Assert.True(both.Wait(10000));
            requester.Dispose();
            Assert.Equal(8m, commission.Commission);
            Assert.Equal("IBM", charges.Symbol);
        }

        private static L2Order_Fix NewOrder(string symbol)
        {
            InstrumentDefinitionService instruments = LogonFixture.EnsureInstruments();
            // The symbol is the assertion's message, so a missing instrument names itself in the
            // failure.
            Assert.True(instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument), symbol);
            return Assert.IsAssignableFrom<L2Order_Fix>(L2OrderManager.Instance.NewOrder(instrument));
        }

        [Fact]
        public void ShareConsiderationIsSizeByLotByPriceByScaleFactor()
        {
            L2Order_Fix order = NewOrder("VOD");
            ScaleFactorService scaleFactors = ScaleFactorService.GetInstance(InstrumentDefinitionService.Instance);
            // Starts the scale factor request for the instrument; the handler ignores the result.
            scaleFactors.BeginGetScaleFactor(order.Instrument, (sender, e) => { });

            var strategy = new CalculateBaseConsiderationStrategy(order, InstrumentDefinitionService.Instance, scaleFactors);

            // VOD.DFB, its OTC alternative: lot 1, scale factor 100.
            Assert.Equal(7250000m, strategy.CalculateConsideration(1000m, 72.5));
        }

        [Fact]
        public void OtcConsiderationIsSizeByLotByPriceOverTheFeedsScaleFactor()
        {
            L2Order_Fix order = NewOrder("VOD.DFB");
            var strategy = new CalculateOTCConsiderationStrategy(order, InstrumentDefinitionService.Instance,
                ScaleFactorService.GetInstance(InstrumentDefinitionService.Instance), UserManager.Instance);

            // Lot 1 (RoundLot); a new order's price is taken as given.
            Assert.Equal(725m, strategy.CalculateConsideration(10m, 72.5));
        }

        [Fact]
        public void TradeInputAggregatorRaisesAChangeOnEachSet()
        {
            ITradeInputEventAggregator aggregator = TradeInputEventAggregatorFactory.Instance.CreateEventAggregator();
            int accountChanges = 0, instrumentChanges = 0;
            aggregator.AccountDetailsChanged += (s, e) => accountChanges++;
            aggregator.InstrumentChanged += (s, e) => instrumentChanges++;

            var details = new AccountDetails("<Doc><Account ID=\"ABC12\" /></Doc>");
            aggregator.AccountDetails = details;
            // Setting the same instance twice raises two changes, so the setter does not skip an
            // unchanged value.
            aggregator.AccountDetails = details;

            Assert.Same(details, aggregator.AccountDetails);
            Assert.Equal(2, accountChanges);
            Assert.Equal(0, instrumentChanges);
            // Each CreateEventAggregator call is expected to return a new aggregator.
            Assert.NotSame(aggregator, TradeInputEventAggregatorFactory.Instance.CreateEventAggregator());
        }
    }
}
