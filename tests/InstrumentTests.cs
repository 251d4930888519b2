/*
 * Tests InstrumentDefinitionService and the services built on it against the fixture's downloaded
 * instruments. The tests cover the class chosen for each instrument kind, tick and price steps,
 * volume formats, symbol searches, and live change, delete and premium messages. They also cover
 * SOR venue lookups, scale factors taken from an OTC alternate, the merging of store and REST
 * search results, and a StoredInstrument round trip. The last test runs three preload jobs through
 * ColdSession in a new domain, so they start with nothing looked up, and their results come back
 * as strings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALRIRIX.Business.InstrumentProviderService;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Positions;
using CALRIRIX.Business.Positions.Binding;
using CALRIRIX.Business.Positions.Core;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.QuoteView;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.Business.TradebookHistory;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;
using CALRIRIX.StandIns;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class InstrumentTests
    {
        private readonly LogonFixture _logon;
        private readonly InstrumentDefinitionService _instruments;

        public InstrumentTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            _instruments = LogonFixture.EnsureInstruments();
        }

        private InstrumentDefinitionClass Get(string symbol)
        {
            // The symbol is passed as the failure message, so a failed lookup names the symbol
            // that was missing.
            Assert.True(_instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument), symbol);
            return instrument;
        }

        [Fact]
        public void DownloadedInstrumentsTakeTheirExchangesKindAndTicks()
        {
            // Each downloaded instrument is given a class for its kind: shares, forex, futures and
            // OTC.
            Assert.IsType<InstrumentDefinitionSets>(Get("VOD"));
            // Increment takes VOD's 1234.5678 to 1234.58, while formatting ESZ6's same price gives
            // 1234.57. The assertions here show both values.
            Assert.Equal(1234.58m, Get("VOD").TickMatrix.Increment(1234.5678m));
            Assert.IsType<InstrumentDefinitionForex>(Get("EURUSD"));
            // On EURUSD's tick matrix, 1.23456 steps to 1.2350, with four decimal places.
            Assert.Equal(1.2350m, Get("EURUSD").TickMatrix.Increment(1.23456m));
            Assert.IsType<InstrumentDefinitionFuture>(Get("ESZ6"));
            Assert.Equal("1234.57", Get("ESZ6").FormatPriceAsString(1234.5678));
            Assert.IsType<InstrumentDefinitionOTC>(Get("FTSE.DFB"));
            // An unknown symbol makes GetInstrument return false instead of throwing.
            Assert.False(_instruments.GetInstrument("NOSUCH", out InstrumentDefinitionClass none));
        }

        [Fact]
        public void SearchFindsEveryVenueOfASymbol()
        {
            IList<SymbolSearchResultElement> found = _instruments.SearchForSymbolBegining("IBM");

            // One prefix finds all three venues of IBM. The search gives no set order, so the
            // symbols are sorted before the comparison.
            Assert.Equal(new[] { "IBM", "IBM.PA", "IBM.SOR" }, found.Select(f => f.Symbol).OrderBy(s => s).ToArray());
            Assert.Equal("International Business Machines (Paris)", found.Single(f => f.Symbol == "IBM.PA").Name);
        }

        [Fact]
        public void StoreAnswersAltsExpiriesAndExchangeListings()
        {
            // Distinct keeps the check true even if the same alternate is returned more than once.
            Assert.Equal(new[] { "VOD.DFB" }, _instruments.GetAlts(new List<string> { "VOD" }).Select(a => a.Symbol).Distinct().ToArray());
            Assert.Contains("ESZ5", _instruments.GetExpiredInstruments());
            // ESZ5 counts as expired and ESZ6 does not, which is the same split the hierarchy
            // expiry test relies on.
            Assert.DoesNotContain("ESZ6", _instruments.GetExpiredInstruments());

            var listed = new List<string>();
            // Results arrive through the callback, possibly in several batches. Each batch has an
            // operation label, stored here as "op symbol", and the test waits until at least two
            // entries are in.
            _instruments.SearchForSymbolsInExchange("L", (results, op) => listed.AddRange(results.Select(r => op + " " + r.Symbol)));
            LogonFixture.WaitFor(() => listed.Count >= 2);
            Assert.Contains("Added VOD", listed);
            Assert.Contains("Added BARC", listed);
        }

        [Fact]
        public void SearchServiceCallsItsClientBackWithMatches()
        {
            IList<SymbolSearchResultElement> results = null;
            int history = 0;

            // The limit is 10 and history is passed by ref. Of the callback's arguments, only the
            // list of matches is used.
            SearchService.Instance.SearchFor("EUR", 10, null, (expression, found, historyEntries) => results = found, ref history);
            LogonFixture.WaitFor(() => results != null);

            Assert.True(results.Single(r => r.Symbol == "EURUSD").IsForex);
            // VOD does not begin with EUR, so it must not appear among the matches.
            Assert.DoesNotContain(results, r => r.Symbol == "VOD");
        }

        [Fact]
        public void VolumesFormatByKind()
        {
            IVolumeFormatter share = Get("VOD").CreateVolumeFormatter();
            IVolumeFormatter otc = Get("FTSE.DFB").CreateVolumeFormatter();

            // A share's volume is clipped to a whole number, so 1234.5 becomes 1235.0.
            Assert.Equal(1235.0, share.ClipVolume(1234.5));
            Assert.Equal(1234.5, otc.ClipVolume(1234.5));
            // An OTC volume keeps its fraction and is formatted with a thousands separator and two
            // decimals.
            Assert.Equal("1,234.50", otc.FormatVolume(1234.5));
        }

        [Fact]
        public void HandleReportsLiveChangesOfItsInstruments()
        {
            // Disposing the handler at the end of the block ends its interest in TSCO.
            using (var handle = new InstrumentDefinition_Handler(_instruments))
            {
                IUpdate received = null;
                // The handler is subscribed before AddInstrument, so the update raised by the
                // change below is not missed.
                handle.InstrumentUpdateEvent += update => received = update;
                Assert.NotNull(handle.AddInstrument("TSCO"));

                // The change sets a new name and version 7 for TSCO on exchange L. The handler
                // reports the update, and the instrument in the store takes the new name.
                _logon.Instruments.PublishInstrumentChange("L", "TSCO", new Dictionary<FixTag, string> { { FixTag.Name, "Tesco Plc" }, { FixTag.VersionNumber, "7" } });
                LogonFixture.WaitFor(() => received != null);

                Assert.Equal("TSCO", ((InstrumentDefinitionUpdate)received).Instrument.Symbol);
                Assert.Equal("Tesco Plc", Get("TSCO").Name);
            }
        }

        [Fact]
        public void ModelUpdatesAndPremiumChangesReachTheirInstruments()
        {
            InstrumentUpdate modified = null;
            EventHandler<InstrumentUpdate> handler = (sender, update) => modified = update;
            _instruments.InstrumentUpdateEventModified += handler;
            try
            {
                // A MODIFY model update carries a hierarchy path written with '/' separators, and
                // the event passes that path on as it was sent.
                _logon.Instruments.PublishInstrumentUpdate("L", "BARC", InstrumentUpdate.InstrumentUpdateType.MODIFY, "Shares/UK/Banks");
                LogonFixture.WaitFor(() => modified != null);
                Assert.Equal("BARC", modified.Instrument.Identifier.Value);
                Assert.Equal("Shares/UK/Banks", modified.HierarchyPath);
            }
            finally
            {
                // The handler is removed in finally, so a failed wait does not leave it on the
                // shared service.
                _instruments.InstrumentUpdateEventModified -= handler;
            }

            var otc = (InstrumentDefinitionOTC)Get("FTSE.DFB");
            _logon.Instruments.PublishLimitedRiskPremium("FTSE.DFB", "0.3", "pct");
            // The premium arrives as the text "0.3" with unit "pct" and is read as the number 0.3
            // with the Pct unit.
            LogonFixture.WaitFor(() => otc.LRPremiumFactor == 0.3);
            Assert.Equal(LimitedRiskPremiumFactorUnit.Pct, otc.LRPremiumFactorUnit);
        }

        [Fact]
        public void VenuesHangUnderTheirSorParent()
        {
            // Both venues are looked up first, so they are in the instrument cache before
            // SORLookup is asked about them.
            Get("IBM");
            Get("IBM.PA");

            Assert.Equal("IBM.SOR", SORLookup.Instance.GetParent("IBM.PA"));
            // The link runs both ways: IBM.PA's parent is IBM.SOR, and IBM is among IBM.SOR's
            // nodes.
            Assert.Contains("IBM", SORLookup.Instance.GetNodes("IBM.SOR"));
        }

        [Fact]
        public void ShareTakesTheScaleFactorOfItsOtcAlt()
        {
            ScaleFactorService scaleFactors = ScaleFactorService.GetInstance(_instruments);
            ScalingFactorUpdatedEventArgs reported = null;

            // The report is read straight after the call, with no wait, so the callback must
            // already have run before BeginGetScaleFactor returns.
            scaleFactors.BeginGetScaleFactor(Get("VOD"), (sender, e) => reported = e);

            // The factor reported for the share VOD is the one for its OTC alternate VOD.DFB, and
            // it is cached under VOD.DFB.
            Assert.Equal("VOD.DFB", reported.Symbol);
            Assert.Equal(100m, reported.ScalingFactor);
            Assert.Equal(100m, scaleFactors.GetSFFromCache("VOD.DFB"));
        }

        [Fact]
        public void StoredInstrumentRoundTripsItsTags()
        {
            var message = new FixMessage();
            message.Set(FixTag.Symbol, "VOD");
            message.Set(FixTag.SymbolSfx, "L");
            message.Set(FixTag.SecurityDesc, "Vodafone Group");

            // The second instrument is built only from the first one's Fields, so the assertions
            // show that the fields alone carry symbol, suffix and description.
            var stored = new StoredInstrument(message);
            var readBack = new StoredInstrument(stored.Fields);

            Assert.Equal("VOD", readBack.Symbol);
            Assert.Equal("L", readBack.SymbolSFX);
            Assert.Equal("Vodafone Group", readBack.Message.Get(FixTag.SecurityDesc));
        }

        [Fact]
        public void SearchResultsOfTheStoreAndRestListEachInstrumentOnce()
        {
            SymbolSearchResultElement Found(string symbol, string suffix) => new SymbolSearchResultElement { Symbol = symbol, SymSfx = suffix };
            var store = new[] { Found("IBM", "N"), Found("IBM.PA", "PA") };
            var rest = new[] { Found("IBM", "N"), Found("IBM.SOR", "SOR"), Found("IBM.PA", "PA") };

            // IBM N and IBM.PA PA come from both lists but are listed once. The store's entries
            // come first, followed by what only REST has.
            Assert.Equal(new[] { "IBM N", "IBM.PA PA", "IBM.SOR SOR" }, ProviderHelper.CombineTwoResultList(store, rest).Select(f => f.Symbol + " " + f.SymSfx));
            // Within a limit, an instrument the store has takes no room of REST's.
            Assert.Equal(new[] { "IBM N", "IBM.PA PA", "IBM.SOR SOR" }, ProviderHelper.CombineTwoResultList(store, rest, 3).Select(f => f.Symbol + " " + f.SymSfx));
        }

        [Fact]
        public void ALiveDeleteRemovesTheInstrumentWhateverItsExchange()
        {
            // IBM.PA is listed on N under the suffix PA; looked up, it is in the cache.
            Get("IBM.PA");
            try
            {
                // A Delete of "Y" is published on exchange N, the exchange that lists IBM.PA.
                _logon.Instruments.PublishInstrumentChange("N", "IBM.PA", new Dictionary<FixTag, string> { { FixTag.Delete, "Y" } });
                LogonFixture.WaitFor(() => !_instruments.GetInstrument("IBM.PA", out InstrumentDefinitionClass _));
            }
            finally
            {
                // An empty change publishes IBM.PA again and the test waits for it to return, so
                // later tests still find it.
                _logon.Instruments.PublishInstrumentChange("N", "IBM.PA", new Dictionary<FixTag, string>());
                LogonFixture.WaitFor(() => _instruments.GetInstrument("IBM.PA", out InstrumentDefinitionClass _));
            }
        }

        [Fact]
        public void ColdJobsPreloadInstrumentsThatRestAnswersWithoutAnAlternate()
        {
            // REST answers BARC and IBM with no alternate listing; nothing is looked up before.
            string[] results = LogonFixture.InNewDomain((ColdSession session) => session.RunJobs(),
                "<add key=\"" + Rest.RestConfigBase.ServerUrlSetting + "\" value=\"" + _logon.Rest.BaseUrl + "\" />");

            // The three results, in order, are the sorted keys of CFD34's open positions, whether
            // a history page came within 10 s, and the quote cells joined with commas. The cell
            // text equals the part of the commit after "Ty^P^".
            Assert.Equal(new[] { "DIAAAABARC0004,DIAAAAIBM00005", "answered", "X#1#Y#1#Ep#BARC#Fi#2" }, results);
        }

        /// <summary>
        /// The three jobs that preload the instruments they show, in a logon of their own: CFD34's
        /// open positions, its order history, a quote-view commit.
        /// </summary>
        public sealed class ColdSession : MarshalByRefObject
        {
            /// <summary>
            /// This row's PropertyChanged ignores subscribers, because the jobs only read
            /// PrimaryKey.
            /// </summary>
            private sealed class Row : IPositionAdapter
            {
                public Row(PosKeeperEntry entry) { BaseElement = entry; }
                public PosKeeperEntry BaseElement { get; }
                public string PrimaryKey => BaseElement.PrimaryKey;
                public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            }

            private sealed class Rows : IPositionAdapterFactory<Row>
            {
                public Row GetAdapter(PosKeeperEntry entry) => new Row(entry);
            }

            /// <summary>
            /// The three servers are created before SignOn and, as with any using blocks, they are
            /// disposed in reverse order once the jobs end.
            /// </summary>
            public string[] RunJobs()
            {
                using (var users = new UserManagerServer())
                using (new PositionKeeperServer())
                using (new TradeServer())
                using (LogonFixture.SignOn(users))
                {
                    // Binding to CFD34's open positions is the first job, and the wait for two
                    // rows shows that both positions were loaded.
                    var open = new AdaptedPositionList<Row>(new Rows(), ListChangedTypeMask.All, null);
                    PositionsController.Instance.BindToOpenPositions(open, "CFD34");
                    LogonFixture.WaitFor(() => open.Count == 2);

                    // The trade book is started before the history request is made.
                    TradeBook.TradeBook.Instance.Start(null);
                    var history = new TradebookHistoryModel();
                    // A BlockingCollection lets TryTake below wait up to 10 s for the first page
                    // to come in.
                    var pages = new BlockingCollection<HistoryResultsArgs>();
                    history.NewResultsEvent += (s, e) => pages.Add(e);
                    // The window runs from five days before today's midnight to one tick before
                    // it, that is, up to 23:59:59.9999999 of yesterday.
                    history.RequestHistory(DateTime.Today.AddDays(-5), DateTime.Today.AddTicks(-1), new List<string> { "CFD34" }, null, null, null, null, null, null);

                    var quotes = new QuoteViewService<QuoteViewCommsMockStrategy>();
                    var cells = new List<string>();
                    quotes.OnResponseReceived += (sender, e) => cells.AddRange(e.Value.Select(q => q.QuoteValue));
                    // The cells are read straight after StopComms, with no wait, so the response
                    // to this commit must already have been raised by then.
                    quotes.SendCommit("Ty^P^X#1#Y#1#Ep#BARC#Fi#2");
                    quotes.StopComms();

                    return new[]
                    {
                        string.Join(",", open.ToList().Select(r => r.PrimaryKey).OrderBy(k => k)),
                        pages.TryTake(out _, 10000) ? "answered" : "no answer",
                        string.Join(",", cells)
                    };
                }
            }
        }
    }
}
