/*
 * Tests IndicesManager's stock-index list and constituents, and TaxBucketService's
 * clearing-account replies, all served through the logon fixture. The constructor sets
 * SenderCompID, which requests the index list, and waits for three indices; RequestIndex then asks
 * for one index's constituents and waits for its callback. Some tests broadcast replies carrying
 * another requester's TargetSubID to show they are ignored. Others repeat tax requests to show
 * that only a changed request is sent and only its reply is passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class IndicesAndClearingTests
    {
        private readonly LogonFixture _logon;

        public IndicesAndClearingTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            // As the host: naming the sender asks once for the index list.
            IndicesManager.SenderCompID = UserManager.Instance.UserName;
            // The fixture serves three indices: FTSE100, DJIA and HSI. The count is read under
            // SyncRoot, the same lock the tests take on the dictionary.
            LogonFixture.WaitFor(() => { lock (IndicesManager.SyncRoot) return IndicesManager.Indices.Count == 3; });
        }

        private static IndicesManager.StockIndex RequestIndex(string id)
        {
            // The callback receives the key of the updated index. The test waits up to 10 s for
            // it, checks that it names the requested id, and only then reads the index.
            var updated = new ManualResetEventSlim();
            string key = null;
            IndicesManager.RequestIndex(id, k => { key = k; updated.Set(); });
            Assert.True(updated.Wait(10000));
            Assert.Equal(id, key);
            return IndicesManager.Indices[id];
        }

        /// <summary>
        /// Reply builds a bare message with only a type, a TargetSubID and an XML body. Tests give
        /// it a fresh Guid as TargetSubID, so the message belongs to a requester other than this
        /// one.
        /// </summary>
        private static FixMessage Reply(string msgType, string targetSubId, string text)
        {
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, msgType);
            reply.Set(FixTag.TargetSubID, targetSubId);
            reply.Set(FixTag.Text, text);
            return reply;
        }

        [Fact]
        public void IndexListAndConstituentsComeFromTheInstrumentServer()
        {
            IndicesManager.StockIndex ftse = IndicesManager.Indices["000879"];
            Assert.Equal("FTSE100", ftse.Name);
            Assert.Equal("UK", ftse.Group);
            // The concatenation gives Symbol UKX with suffix L, and OTC symbol FTSE.DFB with
            // suffix OTC.
            Assert.Equal("UKX.L FTSE.DFB.OTC", ftse.Symbol + "." + ftse.SymbolSfx + " " + ftse.OTCSymbol + "." + ftse.OTCSymbolSfx);

            RequestIndex("000879");

            // Constituents keep the server's order, and each keeps its own suffix, for example
            // TSCO with LIOB.
            Assert.Equal(new[] { "VOD.L", "BARC.L", "TSCO.LIOB" }, ftse.Stocks.Select(s => s.Symbol + "." + s.SymbolSfx).ToArray());
        }

        [Fact]
        public void IndexWithoutConstituentsGetsAnEmptyList()
        {
            // An index that was answered with no constituents gets an empty list, not null.
            // Compare 000880 below, whose Stocks stay null because it was never answered.
            Assert.Empty(RequestIndex("000881").StockSymbols);
        }

        [Fact]
        public void RepliesForAnotherRequestersIdAreIgnored()
        {
            string other = Guid.NewGuid().ToString();
            // "Ui" carries an index list, while "UI" carries constituents for the index named in
            // SymbolSfx; only the case of the type differs.
            _logon.Instruments.Broadcast(InterestGroupName.InstrumentData, Reply("Ui", other,
                "<Collections><Collection><Id>999999</Id><DisplayName>Other</DisplayName></Collection></Collections>").ToString());
            FixMessage stocks = Reply("UI", other, "<Stocks><Stock><Symbol>VOD</Symbol><AddInfo1>L</AddInfo1></Stock></Stocks>");
            stocks.Set(FixTag.SymbolSfx, "000880");
            _logon.Instruments.Broadcast(InterestGroupName.InstrumentData, stocks.ToString());
            // The assertions check that nothing changed, so they run only after the Flush.
            SecomConnection.Instance.Flush(5000);

            Assert.False(IndicesManager.Indices.ContainsKey("999999"));
            Assert.Null(IndicesManager.Indices["000880"].Stocks);
        }

        [Fact]
        public void ConstituentCallbacksFireOnceEach()
        {
            int first = 0;
            // This first callback only counts its calls. A later answer for the same index must
            // not call it a second time.
            IndicesManager.RequestIndex("000879", k => Interlocked.Increment(ref first));
            LogonFixture.WaitFor(() => first == 1);

            RequestIndex("000879");
            // The 100 ms pause gives any late second call to the first callback time to show up
            // before the count is checked.
            Thread.Sleep(100);

            Assert.Equal(1, first);
        }

        [Fact]
        public void IndicesSortByGroupThenName()
        {
            // The comparer orders indices by group, then by name.
            var comparer = new IndicesManager.StockIndex.GroupComparer();

            Assert.Equal(new[] { "FTSE100", "DJIA", "HSI" },
                IndicesManager.Indices.Values.OrderBy(i => i, comparer).Select(i => i.Name).ToArray());
            // These two group names compare equal, so the comparer places indices from both groups
            // in one shared group.
            Assert.Equal(0, comparer.Compare("Antarctica", "Rest Of the World"));
        }

        private static List<TaxStatusEventArgs> Replies(TaxBucketService service)
        {
            var replies = new List<TaxStatusEventArgs>();
            // The handler is attached before any request, so no reply is missed, and each reply is
            // added under a lock on the list.
            service.OnUpdateStatus += (sender, e) => { lock (replies) replies.Add(e); };
            return replies;
        }

        private static string[] Accounts(TaxStatusEventArgs reply)
        {
            return reply.ClearingAccounts.Select(a => a.Account + " " + a.Description).ToArray();
        }

        [Fact]
        public void ClearingAccountsComeFromTheTaxService()
        {
            // Each test disposes its own service, so handlers and requests do not carry over into
            // the next test.
            using (var service = new TaxBucketService())
            {
                List<TaxStatusEventArgs> replies = Replies(service);

                service.RequestClearingAccounts("jsmith", "VOD", "L", "SHR56");
                LogonFixture.WaitFor(() => replies.Count == 1);

                // Account SHR56 on VOD in exchange L has two CREST clearing accounts, each shown
                // here as its account and description.
                Assert.Equal(new[] { "CR-SHR56-1 CREST nominee", "CR-SHR56-2 CREST ISA" }, Accounts(replies[0]));
            }
        }

        [Fact]
        public void AccountWithoutClearingAccountsGetsAnEmptyList()
        {
            using (var service = new TaxBucketService())
            {
                List<TaxStatusEventArgs> replies = Replies(service);

                service.RequestClearingAccounts("jsmith", "VOD", "L", "ABC12");
                LogonFixture.WaitFor(() => replies.Count == 1);

                Assert.Empty(replies[0].ClearingAccounts);
            }
        }

        [Fact]
        public void OnlyChangedRequestsAreSentAndOnlyTheirRepliesPassed()
        {
            using (var service = new TaxBucketService())
            {
                List<TaxStatusEventArgs> replies = Replies(service);
                // In FIX, type 8 is an execution report, not a clearing-account reply, so it must
                // never reach OnUpdateStatus.
                var other = new FixMessage();
                other.Set(FixTag.MsgType, "8");
                _logon.Tax.Broadcast(InterestGroupName.Transactional, other.ToString());

                service.RequestClearingAccounts("jsmith", "VOD", "L", "SHR56");
                // This call repeats the previous one exactly, so it is not sent and gets no reply.
                // The next call changes the symbol and exchange, so it is sent.
                service.RequestClearingAccounts("jsmith", "VOD", "L", "SHR56");
                service.RequestClearingAccounts("jsmith", "IBM", "N", "SHR56");
                LogonFixture.WaitFor(() => replies.Count == 2);
                // After the Flush the count is checked again, which would catch a third reply
                // arriving late.
                SecomConnection.Instance.Flush(5000);

                Assert.Equal(2, replies.Count);
                // The second reply belongs to the IBM request on exchange N, and it lists the
                // single DTC account.
                Assert.Equal(new[] { "DTC-SHR56 DTC omnibus" }, Accounts(replies[1]));
            }
        }
    }
}
