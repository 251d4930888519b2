using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.InstrumentProviderService;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;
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
            _instruments = InstrumentDefinitionService.Instance;
            if (_instruments.User == null)
            {
                // As the host: the environment, then the user.
                _instruments.Environment = "Tests";
                _instruments.User = UserManager.Instance.UserName;
            }
            LogonFixture.WaitFor(() => _instruments.DownloadComplete);
        }

        private InstrumentDefinitionClass Get(string symbol)
        {
            Assert.True(_instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument), symbol);
            return instrument;
        }

        [Fact]
        public void DownloadedInstrumentsTakeTheirExchangesKindAndTicks()
        {
            Assert.IsType<InstrumentDefinitionSets>(Get("VOD"));
            Assert.Equal(1234.58m, Get("VOD").TickMatrix.Increment(1234.5678m));
            Assert.IsType<InstrumentDefinitionForex>(Get("EURUSD"));
            Assert.Equal(1.2350m, Get("EURUSD").TickMatrix.Increment(1.23456m));
            Assert.IsType<InstrumentDefinitionFuture>(Get("ESZ6"));
            Assert.Equal("1234.57", Get("ESZ6").FormatPriceAsString(1234.5678));
            Assert.IsType<InstrumentDefinitionOTC>(Get("FTSE.DFB"));
            Assert.False(_instruments.GetInstrument("NOSUCH", out InstrumentDefinitionClass none));
        }

        [Fact]
        public void SearchFindsEveryVenueOfASymbol()
        {
            IList<SymbolSearchResultElement> found = _instruments.SearchForSymbolBegining("IBM");

            Assert.Equal(new[] { "IBM", "IBM.PA", "IBM.SOR" }, found.Select(f => f.Symbol).OrderBy(s => s).ToArray());
            Assert.Equal("International Business Machines (Paris)", found.Single(f => f.Symbol == "IBM.PA").Name);
        }

        [Fact]
        public void StoreAnswersAltsExpiriesAndExchangeListings()
        {
            Assert.Equal(new[] { "VOD.DFB" }, _instruments.GetAlts(new List<string> { "VOD" }).Select(a => a.Symbol).Distinct().ToArray());
            Assert.Contains("ESZ5", _instruments.GetExpiredInstruments());
            Assert.DoesNotContain("ESZ6", _instruments.GetExpiredInstruments());

            var listed = new List<string>();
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

            SearchService.Instance.SearchFor("EUR", 10, null, (expression, found, historyEntries) => results = found, ref history);
            LogonFixture.WaitFor(() => results != null);

            Assert.True(results.Single(r => r.Symbol == "EURUSD").IsForex);
            Assert.DoesNotContain(results, r => r.Symbol == "VOD");
        }

        [Fact]
        public void VolumesFormatByKind()
        {
            IVolumeFormatter share = Get("VOD").CreateVolumeFormatter();
            IVolumeFormatter otc = Get("FTSE.DFB").CreateVolumeFormatter();

            Assert.Equal(1235.0, share.ClipVolume(1234.5));
            Assert.Equal(1234.5, otc.ClipVolume(1234.5));
            Assert.Equal("1,234.50", otc.FormatVolume(1234.5));
        }

        [Fact]
        public void HandleReportsLiveChangesOfItsInstruments()
        {
            using (var handle = new InstrumentDefinition_Handler(_instruments))
            {
                IUpdate received = null;
                handle.InstrumentUpdateEvent += update => received = update;
                Assert.NotNull(handle.AddInstrument("TSCO"));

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
                _logon.Instruments.PublishInstrumentUpdate("L", "BARC", InstrumentUpdate.InstrumentUpdateType.MODIFY, "Shares/UK/Banks");
                LogonFixture.WaitFor(() => modified != null);
                Assert.Equal("BARC", modified.Instrument.Identifier.Value);
                Assert.Equal("Shares/UK/Banks", modified.HierarchyPath);
            }
            finally
            {
                _instruments.InstrumentUpdateEventModified -= handler;
            }

            var otc = (InstrumentDefinitionOTC)Get("FTSE.DFB");
            _logon.Instruments.PublishLimitedRiskPremium("FTSE.DFB", "0.3", "pct");
            LogonFixture.WaitFor(() => otc.LRPremiumFactor == 0.3);
            Assert.Equal(LimitedRiskPremiumFactorUnit.Pct, otc.LRPremiumFactorUnit);
        }

        [Fact]
        public void VenuesHangUnderTheirSorParent()
        {
            Get("IBM");
            Get("IBM.PA");

            Assert.Equal("IBM.SOR", SORLookup.Instance.GetParent("IBM.PA"));
            Assert.Contains("IBM", SORLookup.Instance.GetNodes("IBM.SOR"));
        }

        [Fact]
        public void ShareTakesTheScaleFactorOfItsOtcAlt()
        {
            ScaleFactorService scaleFactors = ScaleFactorService.GetInstance(_instruments);
            ScalingFactorUpdatedEventArgs reported = null;

            scaleFactors.BeginGetScaleFactor(Get("VOD"), (sender, e) => reported = e);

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

            var stored = new StoredInstrument(message);
            var readBack = new StoredInstrument(stored.Fields);

            Assert.Equal("VOD", readBack.Symbol);
            Assert.Equal("L", readBack.SymbolSFX);
            Assert.Equal("Vodafone Group", readBack.Message.Get(FixTag.SecurityDesc));
        }
    }
}
