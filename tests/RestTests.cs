/*
 * Runs the REST session, trade capture, client booking, gateway, dictionary and vanilla-option
 * clients against the server that the shared LogonFixture exposes at logon.Rest. Each test
 * instance logs on and loads the instruments. It starts the trade book if today's data is not
 * ready and waits for it, because Report builds every trade report from an order already in the
 * book's repository. The singleton RestAPI and a new trade capture client are then pointed at the
 * fixture's base URL. Assertions on what the server kept read its Reports and ClientReports maps
 * directly rather than going back through the clients.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.PartyDetailsManagement;
using CALRIRIX.Business.Rest.Comms;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.Rest.TradeCapture;
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient;
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.Business.Rest.VanillaOptions;
using CALRIRIX.Business.Rest.VanillaOptions.Utilities;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Protobuf.Models;
using RestSharp;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    /// <summary>
    /// The REST jobs against the REST stand-in. The test host reads no app settings, so the clients
    /// are given the stand-in's address as a caller can: RestAPI.Initialise, the trade capture
    /// client's InitialiseREST and the vanilla-options config's RESTServerURL.
    /// </summary>
    [Collection("Logon")]
    public class RestTests
    {
        /// <summary>
        /// Static so that it outlives each test instance: xUnit creates a new RestTests for every
        /// test, and each constructor hands RestAPI an action that enqueues into this one queue, so
        /// a failed reply stays visible to the test that caused it.
        /// </summary>
        private static readonly ConcurrentQueue<IRestResponse> SessionFailures = new ConcurrentQueue<IRestResponse>();
        private readonly LogonFixture _logon;
        private readonly RestTradeCapture _capture;
        private readonly TradeCaptureRestService _reports;

        public RestTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            LogonFixture.EnsureInstruments();
            // The trade book is a process-wide singleton, so only the first constructor in the
            // collection starts it; every constructor still waits until today's orders are in,
            // since Report looks orders up in the book.
            if (!TradeBook.TradeBook.Instance.IsTodayDataReady)
                TradeBook.TradeBook.Instance.Start(null);
            LogonFixture.WaitFor(() => TradeBook.TradeBook.Instance.IsTodayDataReady);

            // The singleton RestAPI gets the fixture's base URL here, together with the failure
            // action feeding SessionFailures; LogIn and the session tests depend on this call
            // having run.
            RestAPI.Instance.Initialise(logon.Rest.BaseUrl, response => SessionFailures.Enqueue(response), Config.L2_USER_AGENT);
            _capture = new RestTradeCapture(null, new RestApiGateway(null));
            // The trade capture client gets its server address from this config object; _reports
            // and the dictionaries service both send through this one client.
            _capture.InitialiseREST(new TradeCaptureReportConfig { RESTServerURL = logon.Rest.BaseUrl });
            _reports = new TradeCaptureRestService(new Logger(typeof(RestTests)), _capture);
        }

        /// <summary>
        /// As the login view: the server's key, the password encrypted with it and its time stamp.
        /// </summary>
        private static IRestResponse<LoginResponse> LogIn(string user, string password)
        {
            RestAPI api = RestAPI.Instance;
            EncryptionKey key = api.GenericSend<EncryptionKey>(api.GenerateRequest("session/encryptionKey", Method.GET, DataFormat.Json, null, false)).Data;
            // The server's base64 key builds the Rsa instance, and the plaintext is the password,
            // a pipe and the key's time stamp, so each login's ciphertext belongs to the key
            // fetched just before it; the result is base64 encoded again for the JSON body.
            string encrypted = Convert.ToBase64String(new Rsa(Convert.FromBase64String(key.encryptionKey)).RsaEncrypt(password + "|" + key.timeStamp));
            // The response is returned whether the server accepts or refuses, so callers can
            // assert on the status code, on Data and on the RestAPI login state.
            return api.Login(null, null, api.GenerateRequest("session", Method.POST, DataFormat.Json, new EncryptedLogin(user, encrypted), false), false);
        }

        /// <summary>
        /// A trade report for a trade book order of the day (its deal id is the report id).
        /// </summary>
        private static L2Order_Fix Report<T>(string clientOrderId, Func<InstrumentDefinitionClass, T> type) where T : OrderType
        {
            var order = TradeBook.TradeBook.Instance.Repository.GetOrder(clientOrderId);
            // The order's symbol must resolve to an instrument or the test fails here, before any
            // report is built.
            Assert.True(InstrumentDefinitionService.Instance.GetInstrument(order.Symbol, out InstrumentDefinitionClass instrument));
            // NewOrder is given the existing book order, so the report starts from that order's
            // data; the summary above notes that its deal id becomes the report id used in later
            // calls.
            var report = (L2Order_Fix)L2OrderManager.GetInstance(false).NewOrder(order);
            // The factory receives the resolved instrument so each test chooses the report type
            // and its fields.
            report.Type = type(instrument);
            return report;
        }

        private static OrderType_ClientTradeReport ClientReport(InstrumentDefinitionClass instrument)
        {
            // A sold report of 300 at 101.5, between its 101 bid and 102 ask;
            // ClientTradeBookingIsApprovedOrRejected later checks that the sold side reaches the
            // server.
            return new OrderType_ClientTradeReport(instrument) { Price = 101.5, BidPrice = 101, AskPrice = 102, Size = 300, Side = TradeDirection.sold, TradeDate = DateTime.Today, BookingType = "1", Comments = "Phone" };
        }

        [Fact]
        public void SessionLogsOnWithTheServersKeyAndOff()
        {
            var reply = LogIn("jsmith", "Trade-2026");

            // A successful login moves the singleton's state to LoggedOn; the reply names the
            // current account and lists all three of the user's accounts in order, and Logout
            // returns the state to LoggedOff.
            Assert.Equal(LoginStates.LoggedOn, RestAPI.Instance.LoginState);
            Assert.Equal("ABC12", reply.Data.currentAccountId);
            Assert.Equal(new[] { "ABC12", "CFD34", "SHR56" }, reply.Data.accounts.Select(a => a.accountId).ToArray());
            RestAPI.Instance.Logout(null, null);
            Assert.Equal(LoginStates.LoggedOff, RestAPI.Instance.LoginState);
        }

        [Fact]
        public void WrongPasswordIsRefusedAsInvalidDetails()
        {
            // Same user with a password one character off: the reply is a 401 carrying exactly one
            // global error, the state stays LoggedOff, and the same reply object reaches
            // SessionFailures through the constructor's failure action.
            var reply = LogIn("jsmith", "Trade-2025");

            Assert.Equal(HttpStatusCode.Unauthorized, reply.StatusCode);
            Assert.Equal(new[] { GlobalErrors.AUTHENTICATE_INVALID_DETAILS }, reply.Data.globalErrors);
            Assert.Equal(LoginStates.LoggedOff, RestAPI.Instance.LoginState);
            Assert.Contains(reply, SessionFailures);
        }

        [Fact]
        public void LdapSessionNamesItsUserOnOrdersAndLogsOnInternally()
        {
            var order = Report("JS7-1003", i => new OrderType_InternalTradeReport(i));
            // Two copies of the same message body: ldap is processed while the session view
            // reports an LDAP login, plain only after the finally block has reset it.
            string plain = "35=D\x0001", ldap = plain;
            try
            {
                // MainSessionView is a singleton, so the finally block must clear WasLoginLDAP and
                // the override, or every later test would run as an LDAP session.
                MainSessionView.Instance.WasLoginLDAP = true;
                MainSessionView.Instance.LDAPUsername = "jsmith.ldap";
                order.PrivateProcessOrder(ref ldap);
                Assert.True(RestAPI.Instance.LoginModeLDAP);
                // OverrideInternalLogin(true) turns LoginModeLDAP off even while the session view
                // still says LDAP.
                RestAPI.Instance.OverrideInternalLogin(true);
                Assert.False(RestAPI.Instance.LoginModeLDAP);
            }
            finally
            {
                RestAPI.Instance.OverrideInternalLogin(false);
                MainSessionView.Instance.WasLoginLDAP = false;
            }
            order.PrivateProcessOrder(ref plain);

            // With LDAP on, PrivateProcessOrder appends tag 20207 carrying the LDAP username and a
            // SOH separator; with it off, the message is left unchanged.
            Assert.Equal("35=D\x0001" + "20207=jsmith.ldap\x0001", ldap);
            Assert.Equal("35=D\x0001", plain);
        }

        [Fact]
        public void TradeReportIsCreatedReadAmendedAndDeleted()
        {
            var party = new PartyDetails("T1001", "100234", "NORTHBRK", "CREST", "NBK01");
            var order = Report("JS7-1001", i => new OrderType_InternalTradeReport(i)
            {
                Price = 123.25, Size = 500, Side = TradeDirection.bought, TradeDate = new DateTime(2026, 12, 14),
                TradeType = "OT", PartyDetails = party, BookingType = "0", SettlementOffsetDays = 2
            });

            // Create, then read back by report id T1001, taken from the deal id of order JS7-1001;
            // every field set above must survive the round trip, and the account is the session's
            // current account.
            Assert.True(_reports.CreateOrderTradeReport(order));
            var read = (OrderType_InternalTradeReport)_reports.GetOrderTradeReport("T1001").Type;
            Assert.Equal(new object[] { 123.25, 500, TradeDirection.bought, new DateTime(2026, 12, 14), "OT", "100234", "CREST", "0", 2 },
                new object[] { read.Price, read.Size, read.Side, read.TradeDate, read.TradeType, read.PartyDetails.PartyId, read.PartyDetails.SettlesIn, read.BookingType, read.SettlementOffsetDays });
            Assert.Equal("ABC12", read.Account);

            // The amend stores the report under the new id given last, and afterwards only that id
            // remains among the T1001 keys, so the old id is gone.
            Assert.True(_reports.AmendOrderTradeReport(order, "T1001-D1", "T1001-A"));
            Assert.Equal(new[] { "T1001-A" }, _logon.Rest.Reports.Keys.Where(k => k.StartsWith("T1001")).ToArray());
            Assert.True(_reports.DeleteOrderTradeReport("T1001-A", "T1001-D2"));
            // Deleting the same report a second time answers false, because the server no longer
            // holds it.
            Assert.False(_reports.DeleteOrderTradeReport("T1001-A", "T1001-D3"));
            Assert.DoesNotContain("T1001-A", _logon.Rest.Reports.Keys);
        }

        [Fact]
        public async Task ClientTradeBookingIsApprovedOrRejected()
        {
            // The async and the sync create paths are both used, one for each report, and both
            // must answer true.
            Assert.True(await _reports.CreateClientOrderTradeReportAsync(Report("JS7-1004", ClientReport)));
            Assert.True(_reports.CreateClientOrderTradeReport(Report("JS7-1008", ClientReport)));

            // 'M' is a fill type the server accepts for approval;
            // BookingAnswersFalseWhenRefusedOrNotSent shows that 'X' is refused.
            Assert.True(await _reports.ApproveClientOrderTradeReportAsync("T1004", 'M'));
            Assert.True(_reports.RejectClientOrderTradeReport("T1008", "T1008-R", "Wrong price"));

            // The approved report keeps the sold side from ClientReport and records the logged-on
            // user, while the rejected one is removed from both of the server's maps.
            Assert.Equal(Side.Sold, _logon.Rest.Reports["T1004"].Side);
            Assert.Equal("jsmith", _logon.Rest.Reports["T1004"].L2Username);
            Assert.DoesNotContain("T1008", _logon.Rest.Reports.Keys);
            Assert.DoesNotContain("T1008", _logon.Rest.ClientReports.Keys);
        }

        [Fact]
        public void AClientTradeBookedOverFixIsBookedInTheTradeBook()
        {
            Assert.True(InstrumentDefinitionService.Instance.GetInstrument("TSCO", out InstrumentDefinitionClass tsco));
            var book = TradeBook.TradeBook.Instance.Repository;
            // Each pass books one new client trade report, first with booking type 'M' and then
            // 'A', and expects the matching status code on the book's order.
            foreach (var (bookingType, status) in new[] { ('M', "U4"), ('A', "U2") })
            {
                var report = (L2Order_Fix)L2OrderManager.Instance.NewOrder(tsco);
                report.Side = new OrderSide(TradeDirection.Buy);
                report.Quantity = 10;
                report.Type = new OrderType_ClientTradeReport(tsco) { Price = 298, Size = 10, Side = TradeDirection.Buy };
                // The report is placed over FIX and its id returned; the wait lasts until the book
                // holds the order and the server has given it an OrderId, which ClientTradeBooking
                // needs.
                string id = report.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => book.GetOrder(id)?.OrderId != null);
                Assert.True(book.GetOrder(id).IsClientTradeReport);

                // Without the trade capture feature flag the booking goes to the trade server.
                var booking = (L2ClientTradeBooking)L2OrderManager.Instance.ClientTradeBooking(book.GetOrder(id));
                booking.TradeBookingType = bookingType;
                booking.PlaceOrderWithOptionalOrderId();
                // The wait ends only when the book shows the expected status with all 10 filled
                // and the original report object itself has reached ORDER_FILL.
                LogonFixture.WaitFor(() => book.GetOrder(id).StatusCode == status && book.GetOrder(id).SizeFilled == 10m && report.GetStatusFromOrder() == EOrderState.ORDER_FILL);
            }
        }

        [Fact]
        public void BookingAnswersFalseWhenRefusedOrNotSent()
        {
            // Unknown report (404), fill type neither manual nor electronic, reject without reason.
            Assert.False(_reports.ApproveClientOrderTradeReport("NOSUCH", 'M'));
            Assert.False(_reports.ApproveClientOrderTradeReport("T1004", 'X'));
            Assert.False(_reports.RejectClientOrderTradeReport("T1004", "T1004-R", ""));
        }

        [Fact]
        public void GatewayHandsAFailedReplyToItsFailureAction()
        {
            var failures = new ConcurrentQueue<IRestResponse>();
            var gateway = new RestApiGateway(null);
            // A separate gateway with its own queue, so failures from RestAPI or other tests
            // cannot enter this assertion.
            gateway.Initialise(_logon.Rest.BaseUrl, failures.Enqueue, Config.L2_USER_AGENT);

            // Only the status codes are checked, so the reply type given for the dictionary
            // request does not matter here.
            var missing = gateway.RequestGenericSend<TradeCaptureReport>(new RestRequest("tradecapture/reports/NOSUCH"));
            var found = gateway.RequestGenericSend<TradeCaptureReport>(new RestRequest("tradecapture/dictionaries/trade-types"));

            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal(HttpStatusCode.OK, found.StatusCode);
            // The 404 reply goes to the failure action and the 200 reply does not, so the queue
            // holds exactly the missing report's reply.
            Assert.Equal(new[] { missing }, failures.ToArray());
        }

        [Fact]
        public void DictionariesListTradeTypesAndParticipants()
        {
            // The dictionaries service shares the constructor's capture client, and with it the
            // server address.
            var dictionaries = new TradeCaptureDictionariesRestService(_capture);

            var types = dictionaries.GetTradeCaptureDictionariesTradeType();
            var participants = dictionaries.GetTradeCaptureDictionariesParticipants();

            Assert.Equal("Off-book trade", types["OT"]);
            // Five trade types and four participants, whose keys are sorted so the check does not
            // depend on the order the server returns them in.
            Assert.Equal(5, types.Count);
            Assert.Equal(new[] { "100234", "100871", "204410", "315002" }, participants.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(new[] { "HARBRSEC", "CREST", "HSC22" },
                new[] { participants["100871"].Mnemonic, participants["100871"].SettlesIn, participants["100871"].SettlementCode });
        }

        [Fact]
        public async Task VanillaOptionNamingPatternsComeFromTheServer()
        {
            // Vanilla options take their server address from their own config object and use a new
            // gateway.
            var options = new RestVanillaOptions(new VanillOptionsConfig { RESTServerURL = _logon.Rest.BaseUrl }, new RestApiGateway(null));

            var patterns = options.GetVanillaOptionsNamingPattern();

            Assert.Equal(3, patterns.Count);
            Assert.Equal("{Underlying} {ExpiryMonth:MMMyy} {Strike} {PutCall}", patterns[0]);
            // The async call must return the same three patterns, in the same order, as the sync
            // one.
            Assert.Equal(patterns, await options.GetVanillaOptionsNamingPatternAsync());
        }
    }
}
