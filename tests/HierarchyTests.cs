/*
 * Tests HierarchyManager's symbol tree against the shared logged-on fixture. Each test loads the
 * tree, then looks nodes up by '#'-separated paths while holding HierarchyUpdateLock. Through the
 * fixture's instrument server, the tests publish exchange permission changes and hierarchy
 * entries, then wait for nodes to be added, updated or dropped. The last test runs the instrument
 * expiry service and checks that the expired future is both removed and reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.Business.Dictionary.Hierarchy;
using CALRIRIX.Messaging;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so these tests share LogonFixture
    /// and its server state one at a time.
    /// </summary>
    [Collection("Logon")]
    public class HierarchyTests
    {
        private readonly LogonFixture _logon;
        private readonly HierarchyManager _hierarchy;

        /// <summary>
        /// xUnit builds a new instance for every test. The constructor therefore logs on and waits
        /// for the exchange definitions each time, before it takes the HierarchyManager singleton.
        /// </summary>
        public HierarchyTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            LogonFixture.WaitFor(() => ExchangeDefinitionService.Instance().DownloadComplete);
            _hierarchy = HierarchyManager.Instance;
        }

        /// <summary>
        /// The node at the '#'-separated path, or null.
        /// </summary>
        private SymbolEntry Find(string path)
        {
            // The first chunk names a root in SymbolDictionary, and each later chunk walks one
            // level down through FindChild. For example, "Shares#UK#Telecoms#VOD" is the root
            // Shares followed by three children.
            string[] chunks = path.Split('#');
            // The whole walk holds the lock, so it reads the tree as one consistent state relative
            // to any other code that takes HierarchyUpdateLock.
            lock (HierarchyManager.HierarchyUpdateLock)
            {
                _hierarchy.SymbolDictionary.TryGetValue(chunks[0], out SymbolEntry node);
                // A missing root or child leaves node null, which ends the loop and makes Find
                // return null.
                for (int i = 1; i < chunks.Length && node != null; i++)
                    node = node.FindChild(chunks[i]);
                return node;
            }
        }

        private void Load()
        {
            _hierarchy.Initialize();
            // Loading is complete only when both a futures leaf and a share leaf can be found,
            // because the two sit under different roots.
            LogonFixture.WaitFor(() => Find("Futures#CME#ES#ESZ5") != null && Find("Shares#US#Technology#IBM.SOR") != null);
            SecomConnection.Instance.Flush(5000);
        }

        [Fact]
        public void HierarchyLoadsFromTheServerWithPermittedExchangesOnly()
        {
            bool loaded = false;
            var roots = new List<string>();
            EventHandler onLoaded = (sender, e) => loaded = true;
            EventHandler<SymbolEntryUpdateEventArgs> onRoot = (sender, e) => roots.Add(e.SymbolEntry?.Name);
            // The handlers are attached before Load so no event is missed, and the finally block
            // detaches them so later tests do not leave them on the singleton.
            _hierarchy.HierarchyDataLoadedEvent += onLoaded;
            _hierarchy.HierarchyDataRequestedEvent += onRoot;
            try
            {
                Load();
                // RequestHierarchyData runs after the load, so onRoot collects the root names it
                // raises.
                _hierarchy.RequestHierarchyData();
            }
            finally
            {
                _hierarchy.HierarchyDataLoadedEvent -= onLoaded;
                _hierarchy.HierarchyDataRequestedEvent -= onRoot;
            }

            Assert.True(loaded);
            Assert.Contains("Shares", roots);
            SymbolEntry vod = Find("Shares#UK#Telecoms#VOD");
            Assert.Equal("VOD", vod.Symbol);
            Assert.True(vod.IsEuropean);
            // The Forex node is absent because that exchange is not permitted for this user.
            Assert.Null(Find("Forex#Rates#GBPUSD"));
        }

        [Fact]
        public void ExchangeDeltaAddsUpdatesAndDeletesNodes()
        {
            Load();
            // ChangeHierarchyEntry returns the entry's version number, and IBM's version is kept
            // for the wait below. A final argument of true turns the call into a delete, as the
            // HPQ call further down shows.
            _logon.Instruments.ChangeHierarchyEntry("N", "Shares#US#Technology#HPQ", "HPQ", false);
            long ibm = _logon.Instruments.ChangeHierarchyEntry("N", "Shares#US#Technology#IBM", "IBM", false);
            try
            {
                // A permission change of a visible exchange asks for its changes since the version held.
                _logon.Instruments.PublishExchangeChange("N", "PermissionLevel", "1");
                // The wait succeeds only once the delta has added HPQ and IBM's node carries the
                // version the server returned for it.
                LogonFixture.WaitFor(() => Find("Shares#US#Technology#HPQ") != null && Find("Shares#US#Technology#IBM").VersionNumber == ibm);

                _logon.Instruments.ChangeHierarchyEntry("N", "Shares#US#Technology#HPQ", "HPQ", true);
            }
            finally
            {
                // Restoring level 2 is itself a permission change, so it requests another delta,
                // and that delta carries HPQ's delete.
                _logon.Instruments.PublishExchangeChange("N", "PermissionLevel", "2");
            }
            LogonFixture.WaitFor(() => Find("Shares#US#Technology#HPQ") == null);

            // Only IBM and IBM.SOR remain, which shows that HPQ is gone and that the IBM update
            // did not add a second node.
            Assert.Equal(new[] { "IBM", "IBM.SOR" }, Find("Shares#US#Technology").Children.Select(c => c.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void ExpirySweepRemovesExpiredInstrumentsAndReportsThem()
        {
            InstrumentDefinitionService instruments = LogonFixture.EnsureInstruments();
            Load();

            SymbolEntryMassUpdateEventArgs expired = null;
            // Empty batches are ignored, so the wait ends only on a sweep that actually removes
            // something.
            EventHandler<SymbolEntryMassUpdateEventArgs> onExpired = (sender, e) => { if (e.SymbolEntries.Count > 0) expired = e; };
            _hierarchy.InstrumentsExpiredEvent += onExpired;
            try
            {
                instruments.StartInstrumentExpiryService();
                LogonFixture.WaitFor(() => expired != null);
            }
            finally
            {
                // The expiry service is stopped in finally so it keeps no sweeps running into the
                // following tests.
                instruments.StopInstrumentExpiryService();
                _hierarchy.InstrumentsExpiredEvent -= onExpired;
            }

            // Exactly one instrument expires: ESZ5 goes from the tree while ESZ6 of the same
            // contract stays.
            Assert.Equal("ESZ5", Assert.Single(expired.SymbolEntries).Symbol);
            Assert.Null(Find("Futures#CME#ES#ESZ5"));
            Assert.NotNull(Find("Futures#CME#ES#ESZ6"));
        }
    }
}
