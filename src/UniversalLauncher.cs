/*
 * Opens other application screens for a symbol, order or instrument through
 * GeneralFunctionLibrary.L2Application. It does this either by sending a named action to its
 * Commands object or by creating a named component from an XML parameter string. Symbols are
 * resolved through an InstrumentDefinition_Handler that is built in the constructor over the
 * shared InstrumentDefinitionService and released on disposal, and the permission checks and the
 * news-fundamental gate read that resolved instrument. ReopenForm closes a form and, after a timer
 * delay, reopens the L2 screen for its symbol.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CALRIRIX.Business.Properties;

namespace CALRIRIX.Business
{
    public sealed class UniversalLauncher:IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// This handler is owned by this instance and disposed by Dispose, and every symbol lookup
        /// goes through it.
        /// </summary>
        private InstrumentDefinition_Handler _instrumentHandler;
        
        public UniversalLauncher()
        {
            _instrumentHandler = new InstrumentDefinition_Handler(InstrumentDefinitionService.Instance);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls no-ops. The disposing argument is not read, so the
        /// finalizer path releases the handler the same way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            _disposed = true;
            
            if (_instrumentHandler != null)
            {
                _instrumentHandler.Dispose();
                _instrumentHandler = null;
            }
        }

        ~UniversalLauncher()
        {
            Dispose(false);
        }

        #region Launch Applications

        public void LaunchL2Audit(string clientOrderId)
        {
            // Commands may be null, and the null-conditional call then makes the launch do nothing
            // without error.
            var obj = GeneralFunctionLibrary.L2Application.Commands;
            obj?.Action("Audit", clientOrderId);
        }

        public bool LaunchL2Amend(Business.TradeBook.DataModel.BaseOrder order)
        {
            var obj = GeneralFunctionLibrary.L2Application.Commands;
            // The result is true whether or not Commands was available, as with the other
            // launchers that return bool after a null-conditional call.
            obj?.Action("amendorder", order);
            return true;
        }

        public bool LaunchL2Screen(string symbol)
        {
            var obj = GeneralFunctionLibrary.L2Application.Commands;
            obj?.Action("L2Screen", symbol);
            return true;
        }

        public bool LaunchAddWaveDealTicket(Business.TradeBook.DataModel.BaseOrder order)
        {
            var obj = GeneralFunctionLibrary.L2Application.Commands;
            obj?.Action("WaveDealTicket", order);
            return true;
        }

        public void LaunchNews(string symbol)
        {
            var obj = GeneralFunctionLibrary.L2Application.Commands;
            obj?.Action("ReutersNews", symbol);
        }

        #endregion

        #region Check Permission Access

        public bool IsInstrumentAccessAllowedL1(string symbol)
        {
            // An unresolved symbol, or an instrument without an exchange, counts as not permitted.
            var exchange = GetSymbolExchangeDefinition(symbol);
            if (exchange == null) 
                return false;

            return exchange.PermissionLevel1;
        }

        public bool IsInstrumentAccessAllowedL2(string symbol)
        {
            var exchange = GetSymbolExchangeDefinition(symbol);
            if (exchange == null) 
                return false;

            return exchange.PermissionLevel2;
        }

        private ExchangeDefinition GetSymbolExchangeDefinition(string symbol)
        {
            var instrument = _instrumentHandler.AddInstrument(symbol);
            return instrument?.Exchange;
        }

        #endregion
        
        #region YADA

        public bool CanLaunchNewsFund(string symbol)
        {
            // AddInstrument may return null, and the private overload treats that as not allowed.
            return CanLaunchNewsFund(_instrumentHandler.AddInstrument(symbol));
        }

        public bool LaunchNewsFund(string symbol)
        {
            if (!CanLaunchNewsFund(symbol)) 
                return false;

            // The symbol is wrapped in a DOC request of type ReutersNewsFundamental and handed to
            // a CHROMIUM_CTRL component.
            string documentXml = $@"<DOC><TYPE>ReutersNewsFundamental</TYPE><SYMBOL>{symbol}</SYMBOL></DOC>";
            GeneralFunctionLibrary.L2Application.CreateComponent("CHROMIUM_CTRL", documentXml);

            return true;
        }

        #endregion

        #region Alert

        public void LaunchNewAlert(string symbol)
        {
            GeneralFunctionLibrary.L2Application.CreateComponent("ALERT_EDITNEW", "<Symbol>" + symbol + "</Symbol>");
        }

        #endregion

        #region Tick Chart

        public bool LaunchTickChart(string symbol)
        {
            var instrument = _instrumentHandler.AddInstrument(symbol);
            var obj = GeneralFunctionLibrary.L2Application.Commands;

            // False is returned only when Commands is unavailable; otherwise the instrument is
            // passed on as resolved.
            if (obj == null) 
                return false;

            obj.Action("TickChart", instrument);
            return true;
        }

        public bool LaunchTickChartAttachedMode(string oldsymbol, string newSymbol, Point point, Size size)
        {
            var instrument = _instrumentHandler.AddInstrument(newSymbol);
            var obj = GeneralFunctionLibrary.L2Application.Commands;

            if (obj == null) 
                return false;

            // The four values go in one object array in this order, and the static overload below
            // sends the same layout.
            obj.Action("TickChartAttached", new object[] { instrument, point, oldsymbol, size });
            return true;
        }

        public static bool LaunchTickChartAttachedMode(string oldsymbol, InstrumentDefinitionClass instrument, Point point, Size size)
        {
            var obj = GeneralFunctionLibrary.L2Application.Commands;

            if (obj == null) 
                return false;

            obj.Action("TickChartAttached", new object[] { instrument, point, oldsymbol, size });
            return true;
        }
        #endregion

        #region Time And Sales

        public bool LaunchTimeAndSales(string symbol)
        {
            var instrument = _instrumentHandler.AddInstrument(symbol);

            // A resolved instrument is required because its SymbolSfx is sent alongside the
            // symbol.
            if (instrument == null)
                return false;

            GeneralFunctionLibrary.L2Application.CreateComponent(
                "TIMESALES",
                "<PARAMS><SYMBOL>" + symbol + "</SYMBOL><SYMBOLSFX>" + instrument.SymbolSfx + "</SYMBOLSFX></PARAMS>");

            return true;
        }
        #endregion

        #region Trigger Page

        public bool LaunchTriggerPage(string[] symbols, string title)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.AppendChild(doc.CreateElement("Stocks"));
                var att = doc.CreateAttribute("Title");
                att.Value = string.IsNullOrEmpty(title) ? Resources.DEFAULT_TRIGGER_PAGE_TITLE : title;
                doc.DocumentElement.SetAttributeNode(att);
                // Null and empty entries are skipped; for example, two entries of which one is
                // empty yield a single Stock element.
                for (int n = 0; n < symbols.Length; n++)
                {
                    if (symbols[n] == null || symbols[n].Length == 0)
                        continue;
                    var el = doc.CreateElement("Stock");
                    el.AppendChild(doc.CreateElement("Symbol"));
                    el.LastChild.InnerText = symbols[n];
                    doc.DocumentElement.AppendChild(el);
                }
                // Title is an attribute, not a child node, so this counts only Stock elements and
                // returns false when every symbol was skipped.
                if (doc.DocumentElement.ChildNodes.Count == 0)
                    return false;            //There are no symbols to be added

                GeneralFunctionLibrary.L2Application.CreateComponent("TRIGGER2", doc.OuterXml);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null symbols array, is logged at trace level and reported
                // as false.
                GeneralFunctionLibrary.Logger.Logger.Log(GeneralFunctionLibrary.Logger.LogLevel.Trace, "Error launching Trigger Page", ex);
                return false;
            }
        }

        #endregion

        private static bool CanLaunchNewsFund(InstrumentDefinitionClass instrumentDefinition)
        {
            return (instrumentDefinition != null && instrumentDefinition.Type == InstrumentDefinitionType.Share);
        }

        private readonly Timer _reopenTimer = new Timer();
        private string _symbolToReopen;

        public void ReopenForm(Form form, string symbol)
        {
            if (form != null)
            {
                form.Close();

                // The screen reopens on the parent instrument's symbol when the lookup finds one,
                // and otherwise on the symbol given.
                var instrument = SORLookupService.SORLookup.Instance.SymbolObjectToParentInstrument(symbol);
                _symbolToReopen = instrument != null ? instrument.Symbol : symbol;
                // The interval is in milliseconds, so the L2 screen opens about 1.5 seconds after
                // the close.
                _reopenTimer.Interval = 1500;
                _reopenTimer.Tick += ReopenTimerTick;
                _reopenTimer.Start();
            }
        }

        private void ReopenTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each start fire only once. The symbol is cleared only after a
            // successful action, so it is kept if Commands was null.
            _reopenTimer.Stop();

            var obj = GeneralFunctionLibrary.L2Application.Commands;
            if (obj != null && !string.IsNullOrEmpty(_symbolToReopen))
            {
                obj.Action("L2Screen", _symbolToReopen);
                _symbolToReopen = null;
            }
        }

        public bool ShowTradeHistory()
        {
            var obj = GeneralFunctionLibrary.L2Application.Commands;
            // An empty string is sent as the argument, and true is returned whether or not
            // Commands exists.
            obj?.Action("TradeHistory", string.Empty);
            return true;
        }
    }
}
