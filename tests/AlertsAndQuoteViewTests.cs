/*
 * Tests price alerts and the quote view service against the logged-on session's price feed. Adding
 * alerts to AlertsManager.Instance.Alerts subscribes their symbols, so tests wait on the fixture
 * feed's IsSubscribed, tick the feed, and flush the messaging connection before checking what
 * fired. Dispose drops the manager singleton after every test and waits for the VOD subscription
 * to end, so the next test gets a new manager. The quote view tests use a mock communications
 * strategy and check the lists raised through OnResponseReceived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CALRIRIX.Business.Alerts;
using CALRIRIX.Business.QuoteView;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.ToolbarManager;
using CALRIRIX.Messaging;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class AlertsAndQuoteViewTests : IDisposable
    {
        private readonly LogonFixture _logon;

        /// <summary>
        /// Mono's sound player spins for ever when ALSA has no output device, as on a machine with
        /// no sound card; the tests give ALSA a null device, as xvfb gives WinForms a display.
        /// </summary>
        static AlertsAndQuoteViewTests()
        {
            // Acts only under Mono and only when no ALSA config is already set, so a config from
            // the environment is left alone. A static constructor runs once, before the first test
            // of the class.
            if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH") == null)
            {
                string config = Path.Combine(Path.GetTempPath(), "calririx-tests-asound.conf");
                // Makes ALSA's default PCM device a null sink.
                File.WriteAllText(config, "pcm.!default { type null }\n");
                Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", config);
            }
        }

        public AlertsAndQuoteViewTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
        }

        public void Dispose()
        {
            // Disposing the manager empties its list and ends its subscriptions, as
            // TheAlertListIsMirroredIntoTheManagersSubscriptions checks.
            AlertsManager.DisposeInstance();
            // The next test's subscription must not be mistaken for this one's.
            LogonFixture.WaitFor(() => !_logon.Prices.Feed.IsSubscribed("VOD"));
        }

        /// <summary>
        /// Ticks the feed until the bid has been on both of its levels (each tick moves it one
        /// step up or back) and every update has reached the alerts.
        /// </summary>
        private void TickBothWays()
        {
            for (int i = 0; i < 3; i++)
            {
                // Each pass ticks, flushes pending messages for up to 5000 ms, then sleeps 300 ms
                // so the alerts can handle the update. Three ticks put the bid on both levels
                // whichever level it starts on.
                _logon.Prices.Feed.Tick();
                SecomConnection.Instance.Flush(5000);
                Thread.Sleep(300);
            }
        }

        [Fact]
        public void AlertFiresOnAFeedPriceAndRunsItsActions()
        {
            var commands = new L2Commands();
            // The L2Commands instance records issued commands. The Alerts toolbar Tag is cleared
            // so that finding "Y" later shows the firing set it.
            L2Application.Commands = commands;
            ToolbarManager.CommandGroups["Standard"]["Alerts"].Tag = null;
            var alert = new Alert("VOD", "L", AlertableField.Bid, AlertCondition.BigEquals, 72.52);
            alert.Actions.Add(new UniversalLauncherAction(UniversalLauncherAction.LauncherAction.Sound));
            alert.Actions.Add(new UniversalLauncherAction(UniversalLauncherAction.LauncherAction.L2Screen));
            alert.Actions.Add(new UniversalLauncherAction(UniversalLauncherAction.LauncherAction.Flash));
            int fired = 0;
            alert.Triggered += (sender, e) => Interlocked.Increment(ref fired);

            AlertsManager.Instance.Alerts.Add(alert);
            LogonFixture.WaitFor(() => _logon.Prices.Feed.IsSubscribed("VOD"));
            TickBothWays();
            // Triggered is raised once every action has run.
            LogonFixture.WaitFor(() => fired > 0);
            // Removes the recording sink so later code does not issue commands into it.
            L2Application.Commands = null;

            // Exactly one firing is expected after several ticks.
            Assert.Equal(1, fired);
            // Only the L2Screen action is expected to issue a command; Sound and Flash add nothing
            // to Issued.
            Assert.Equal("L2Screen VOD", string.Join(" ", commands.Issued.Select(c => c.Command + " " + c.Argument)));
            Assert.Equal("Y", ToolbarManager.CommandGroups["Standard"]["Alerts"].Tag);
        }

        [Fact]
        public void AConditionThePricesNeverMeetDoesNotFire()
        {
            var below = new Alert("VOD", "L", AlertableField.Bid, AlertCondition.Small, 72.50);
            var above = new Alert("VOD", "L", AlertableField.Bid, AlertCondition.Big, 72.50);
            int belowFired = 0, aboveFired = 0;
            below.Triggered += (sender, e) => belowFired++;
            above.Triggered += (sender, e) => aboveFired++;

            AlertsManager.Instance.Alerts.Add(below);
            AlertsManager.Instance.Alerts.Add(above);
            LogonFixture.WaitFor(() => _logon.Prices.Feed.IsSubscribed("VOD"));
            TickBothWays();
            // Waits for the above alert, so that the below alert has had the same ticks before it
            // is checked.
            LogonFixture.WaitFor(() => aboveFired > 0);

            Assert.Equal(0, belowFired);
            Assert.Equal(1, aboveFired);
        }

        [Fact]
        public void ScaledPricesAreComparedInTheirUnscaledUnits()
        {
            // A scale factor of 0 means none: the raw price is compared.
            Assert.False(new Alert("VOD", "L", AlertableField.Bid, AlertCondition.Small, 73).Check(new SimplePrices(7252, 7258, 7252, 0, 0, 0m)));
            // With scale factor 100 the bid 7252 is read as 72.52, which is below 73.
            Assert.True(new Alert("VOD", "L", AlertableField.Bid, AlertCondition.Small, 73).Check(new SimplePrices(7252, 7258, 7252, 0, 0, 100m)));
        }

        [Fact]
        public void TheAlertListIsMirroredIntoTheManagersSubscriptions()
        {
            AlertCollection alerts = AlertsManager.Instance.Alerts;
            var first = new Alert("BARC", "L", AlertableField.Ask, AlertCondition.Big, 1000);
            var second = new Alert("BARC", "L", AlertableField.Last, AlertCondition.Small, 1);
            var other = new Alert("TSCO", "LIOB", AlertableField.Bid, AlertCondition.Small, 1);
            alerts.Add(first);
            alerts.Add(second);
            alerts.Add(other);
            LogonFixture.WaitFor(() => _logon.Prices.Feed.IsSubscribed("BARC") && _logon.Prices.Feed.IsSubscribed("TSCO"));

            // The symbol stays subscribed while one of its alerts is left.
            Assert.True(alerts.Remove(first));
            // Removing an alert that is already gone returns false.
            Assert.False(alerts.Remove(first));
            // Flushes first, so that an unsubscribe caused by the first removal would already show
            // here.
            SecomConnection.Instance.Flush(5000);
            Assert.True(_logon.Prices.Feed.IsSubscribed("BARC"));
            Assert.True(alerts.Remove(second));
            LogonFixture.WaitFor(() => !_logon.Prices.Feed.IsSubscribed("BARC"));

            // Disposing the manager clears the list and ends the remaining subscriptions.
            AlertsManager.DisposeInstance();
            Assert.Empty(alerts);
            LogonFixture.WaitFor(() => !_logon.Prices.Feed.IsSubscribed("TSCO"));
            // Instance after DisposeInstance is a new manager with a new list.
            Assert.NotSame(alerts, AlertsManager.Instance.Alerts);
        }

        [Fact]
        public void QuoteRequestAndCommitGetTheirResponses()
        {
            var service = new QuoteViewService<QuoteViewCommsMockStrategy>();
            var responses = new List<IList<Quote>>();
            service.OnResponseReceived += (sender, e) => responses.Add(e.Value);

            // The request's reply is the first response and the commit's reply is the second.
            service.SendRequest();
            service.SendCommit("CU^user001^Ty^P^X#1#Y#1#Ep#VOD.L#Fi#2^Ty^Te^X#2#Y#1#Tx#\"Hi\"^Ty^Zz^X#3^Ty^Ti^X#3#Y#1");
            // The test expects both replies to have been raised by the time StopComms returns.
            service.StopComms();

            Assert.Equal(2, responses.Count);
            IList<Quote> grid = responses[0];
            // The grid has 96 cells. Only active cells are expected to carry an epic, which is
            // read from between "#Ep#" and the next '#'.
            Assert.Equal(96, grid.Count);
            Assert.Equal(new[] { "RBS.L", "CS.D.EURUSD.CFD.IP", "IGG.L", "VOD.L" },
                grid.Where(q => q.Active).Select(q => q.QuoteValue.Split(new[] { "#Ep#" }, 0)[1].Split('#')[0]).ToArray());

            // The commit's leading user segment and the unknown Zz cell do not appear in the
            // reply. The quoted text comes back HTML-encoded.
            Assert.Equal(new[] { "P X#1#Y#1#Ep#VOD.L#Fi#2", "Te X#2#Y#1#Tx#&quot;Hi&quot;", "Ti X#3#Y#1" },
                responses[1].Select(q => q.QuoteType + " " + q.QuoteValue).ToArray());
        }

        [Fact]
        public void AReplyWithAPriceCellLackingItsEpicIsDropped()
        {
            var service = new QuoteViewService<QuoteViewCommsMockStrategy>();
            int responses = 0;
            service.OnResponseReceived += (sender, e) => responses++;

            service.SendCommit("Ty^P^X#1#Y#1#Fi#2");
            service.StopComms();

            // A price cell with no Ep field causes the whole reply to be dropped, not just that
            // cell.
            Assert.Equal(0, responses);
        }
    }
}
