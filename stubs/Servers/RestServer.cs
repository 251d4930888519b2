// Stand-in for the REST servers (the instrument REST service and the trade capture REST service; not
// available here): an HTTP server on 127.0.0.1 that answers from stubs/data/instruments.xml,
// tradecapture.xml, vanillaoptions.xml and users.xml with restlogins.xml, and keeps the trade
// reports it is sent in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CALRIRIX.Protobuf.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The REST servers the library reaches through RestSharp (the app settings
    /// InstrumentRestServerURL and TradeCaptureRestServerURL point at BaseUrl):
    /// <list type="bullet">
    /// <item>GET session/encryptionKey and POST session: the session login (RestServer.Session.cs);</item>
    /// <item>GET instruments?identifier=&amp;type= : one InstrumentProtobufDefinition (the instrument
    /// and its alternate), 404 when no instrument has that identifier;</item>
    /// <item>GET instruments/search?query=&amp;limit=[&amp;exchanges=A,B] and
    /// POST instruments/search/multi[?alts=true] with {"limit":n,"symbols":[...]}: a run of
    /// InstrumentSearchResult messages, each preceded by its length (base-128 varint);</item>
    /// <item>GET instruments/vanilla-options/naming-pattern: a JSON list of strings;</item>
    /// <item>tradecapture/reports (POST a report; GET, PUT (amend) and DELETE one),
    /// tradecapture/client-reports (POST a client report, then POST .../accept or .../reject), each
    /// answered with the protobuf message the request names;</item>
    /// <item>GET tradecapture/dictionaries/participants (JSON list) and .../trade-types (JSON
    /// object of code and description).</item>
    /// </list>
    /// </summary>
    public partial class RestServer : IDisposable
    {
        public const int DefaultPort = 18431;
        public const string DefaultUrl = "http://127.0.0.1:18431/";

        private const string ProtobufType = "application/x-protobuf";
        private const string JsonType = "application/json";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly List<XElement> _instruments;
        private readonly XElement _tradeCapture;
        private readonly XElement _vanillaOptions;

        private readonly object _sync = new object();
        private readonly Dictionary<string, TradeCaptureReport> _reports = new Dictionary<string, TradeCaptureReport>(StringComparer.Ordinal);
        private readonly Dictionary<string, ClientTradeCaptureReport> _clientReports = new Dictionary<string, ClientTradeCaptureReport>(StringComparer.Ordinal);
        private readonly HashSet<string> _deleteIds = new HashSet<string>(StringComparer.Ordinal);

        public RestServer() : this(DefaultUrl)
        {
        }

        /// <summary>
        /// Listens on the port; 0 takes a free one (so runs side by side do not meet).
        /// </summary>
        public RestServer(int port) : this("http://127.0.0.1:" + (port == 0 ? FreePort() : port).ToString(CultureInfo.InvariantCulture) + "/")
        {
        }

        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Listens on baseUrl (for example http://127.0.0.1:18431/); a missing closing '/' is added.
        /// </summary>
        public RestServer(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            _instruments = XElement.Load(StandInServer.DataFile("instruments.xml")).Descendants("Instrument").ToList();
            _tradeCapture = XElement.Load(StandInServer.DataFile("tradecapture.xml"));
            _vanillaOptions = XElement.Load(StandInServer.DataFile("vanillaoptions.xml"));

            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "RestServer" };
            _thread.Start();
        }

        public string BaseUrl { get; }

        /// <summary>
        /// The trade reports held now, by report id (a copy).
        /// </summary>
        public IDictionary<string, TradeCaptureReport> Reports
        {
            get { lock (_sync) return new Dictionary<string, TradeCaptureReport>(_reports); }
        }

        /// <summary>
        /// The client trade reports waiting for an accept or a reject, by report id (a copy).
        /// </summary>
        public IDictionary<string, ClientTradeCaptureReport> ClientReports
        {
            get { lock (_sync) return new Dictionary<string, ClientTradeCaptureReport>(_clientReports); }
        }

        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                // Requests are answered side by side: the library looks several instruments up at once.
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var reply = context.Response;
            try
            {
                Route(context.Request, reply);
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is ProtoException || ex is JsonException || ex is FormatException)
            {
                Send(reply, 400, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
            catch (Exception ex)
            {
                Send(reply, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        /// <summary>
        /// The path below BaseUrl, split at '/' and unescaped, picks the answer.
        /// </summary>
        private void Route(HttpListenerRequest request, HttpListenerResponse reply)
        {
            string basePath = new Uri(BaseUrl).AbsolutePath;
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith(basePath, StringComparison.Ordinal))
            {
                Send(reply, 404, null, null);
                return;
            }
            string[] parts = path.Substring(basePath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod;
            string route = string.Join("/", parts.Take(3)).ToLowerInvariant();

            if (route == "session" && parts.Length == 1 && method == "POST")
                LogIn(request, reply);
            else if (route == "session/encryptionkey" && parts.Length == 2 && method == "GET")
                SendJson(reply, new { encryptionKey = Convert.ToBase64String(PublicKey), timeStamp = _keyTimeStamp });
            else if (parts.Length == 1 && parts[0] == "instruments" && method == "GET")
                GetInstrument(request, reply);
            else if (route == "instruments/search" && parts.Length == 2 && method == "GET")
                Search(request, reply);
            else if (route == "instruments/search/multi" && parts.Length == 3 && method == "POST")
                SearchMulti(request, reply);
            else if (route == "instruments/vanilla-options/naming-pattern" && parts.Length == 3 && method == "GET")
                SendJson(reply, _vanillaOptions.Elements("Pattern").Select(p => p.Value).ToList());
            else if (parts.Length >= 2 && parts[0] == "tradecapture" && parts[1] == "reports")
                TradeReports(request, reply, method, parts.Skip(2).ToArray());
            else if (route == "tradecapture/client-reports" && parts.Length == 2 && method == "POST")
                NewClientReport(request, reply);
            else if (route == "tradecapture/client-reports/accept" && parts.Length == 3 && method == "POST")
                AcceptClientReport(request, reply);
            else if (route == "tradecapture/client-reports/reject" && parts.Length == 3 && method == "POST")
                RejectClientReport(request, reply);
            else if (route == "tradecapture/dictionaries/participants" && parts.Length == 3 && method == "GET")
                SendJson(reply, _tradeCapture.Elements("Participant").Select(p => new
                {
                    Id = (string)p.Attribute("Id"),
                    Details = (string)p.Attribute("Details"),
                    SettlesIn = (string)p.Attribute("SettlesIn"),
                    SettlementCode = (string)p.Attribute("SettlementCode")
                }).ToList());
            else if (route == "tradecapture/dictionaries/trade-types" && parts.Length == 3 && method == "GET")
                SendJson(reply, _tradeCapture.Elements("TradeType").ToDictionary(t => (string)t.Attribute("Code"), t => (string)t.Attribute("Description")));
            else
                Send(reply, 404, null, null);
        }

        #region Instruments

        /// <summary>
        /// The instrument the identifier names (as the given kind of identifier; Unknown tries every
        /// kind), with the instrument its Alt names.
        /// </summary>
        private void GetInstrument(HttpListenerRequest request, HttpListenerResponse reply)
        {
            string identifier = request.QueryString["identifier"];
            if (string.IsNullOrEmpty(identifier))
            {
                Send(reply, 400, "text/plain", Encoding.UTF8.GetBytes("identifier is missing"));
                return;
            }
            InstrumentIdentifier.IdentifierType type;
            if (!Enum.TryParse(request.QueryString["type"] ?? "Unknown", true, out type))
                type = InstrumentIdentifier.IdentifierType.Unknown;

            XElement found = _instruments.FirstOrDefault(i => Names(i, type).Any(n => string.Equals(n, identifier, StringComparison.OrdinalIgnoreCase)));
            if (found == null)
            {
                Send(reply, 404, null, null);
                return;
            }
            XElement alt = AltOf(found);
            SendProtobuf(reply, new InstrumentProtobufDefinition
            {
                MainInstrument = ToInstrument(found),
                AlternateInstrument = alt == null ? null : ToInstrument(alt)
            });
        }

        /// <summary>
        /// Instruments whose symbol (with or without its suffix) starts with the query, then those
        /// whose name holds it; limited to the exchanges asked for (by suffix or exchange).
        /// </summary>
        private void Search(HttpListenerRequest request, HttpListenerResponse reply)
        {
            string query = (request.QueryString["query"] ?? string.Empty).Trim();
            int limit = Limit(request.QueryString["limit"]);
            var exchanges = Exchanges(request);

            var hits = new List<XElement>();
            if (query.Length > 0)
            {
                var candidates = _instruments.Where(i => OnExchanges(i, exchanges)).ToList();
                hits.AddRange(candidates.Where(i => SymbolNames(i).Any(n => string.Equals(n, query, StringComparison.OrdinalIgnoreCase))));
                hits.AddRange(candidates.Where(i => SymbolNames(i).Any(n => n.StartsWith(query, StringComparison.OrdinalIgnoreCase))));
                hits.AddRange(candidates.Where(i => (Attr(i, "Name", "SecurityDesc", "SecurityDescription") ?? string.Empty)
                    .IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            SendSearchResults(reply, hits.Distinct(), limit);
        }

        /// <summary>
        /// The instruments the symbols name or, with alts=true, their alternates: the instrument a
        /// symbol's Alt names and those whose Alt names the symbol.
        /// </summary>
        private void SearchMulti(HttpListenerRequest request, HttpListenerResponse reply)
        {
            JObject body = JObject.Parse(ReadText(request));
            int limit = body.Value<int?>("limit") ?? 0;
            var symbols = (body["symbols"] as JArray ?? new JArray()).Select(s => (string)s).Where(s => !string.IsNullOrEmpty(s)).ToList();
            bool alts = string.Equals(request.QueryString["alts"], "true", StringComparison.OrdinalIgnoreCase);
            var exchanges = Exchanges(request);

            var hits = new List<XElement>();
            foreach (string symbol in symbols)
            {
                var named = _instruments.Where(i => SymbolNames(i).Any(n => string.Equals(n, symbol, StringComparison.OrdinalIgnoreCase))).ToList();
                if (!alts)
                {
                    hits.AddRange(named);
                    continue;
                }
                hits.AddRange(named.Select(AltOf).Where(a => a != null));
                hits.AddRange(_instruments.Where(i => string.Equals(AltName(i), symbol, StringComparison.OrdinalIgnoreCase)));
            }
            SendSearchResults(reply, hits.Distinct().Where(i => OnExchanges(i, exchanges)), limit);
        }

        private void SendSearchResults(HttpListenerResponse reply, IEnumerable<XElement> hits, int limit)
        {
            if (limit > 0)
                hits = hits.Take(limit);
            using (var stream = new MemoryStream())
            {
                foreach (XElement hit in hits)
                    Serializer.SerializeWithLengthPrefix(stream, new InstrumentSearchResult { Instrument = ToInstrument(hit) }, PrefixStyle.Base128, 0);
                Send(reply, 200, ProtobufType, stream.ToArray());
            }
        }

        private static int Limit(string text)
        {
            int limit;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out limit) ? limit : 0;
        }

        private static HashSet<string> Exchanges(HttpListenerRequest request)
        {
            string list = request.QueryString["exchanges"];
            if (string.IsNullOrEmpty(list))
                return null;
            return new HashSet<string>(list.Split(',').Select(e => e.Trim()).Where(e => e.Length > 0), StringComparer.OrdinalIgnoreCase);
        }

        private static bool OnExchanges(XElement instrument, HashSet<string> exchanges)
        {
            return exchanges == null
                || exchanges.Contains(Attr(instrument, "Sfx", "SymbolSfx") ?? string.Empty)
                || exchanges.Contains(ExchangeOf(instrument) ?? string.Empty);
        }

        /// <summary>
        /// The instrument's exchange: its own attribute, or the ID of the Exchange it is listed under.
        /// </summary>
        private static string ExchangeOf(XElement instrument)
        {
            return Attr(instrument, "Exchange", "SecurityExchange")
                ?? (instrument.Parent != null && instrument.Parent.Name == "Exchange" ? (string)instrument.Parent.Attribute("ID") : null);
        }

        /// <summary>
        /// The symbol of the instrument's ALT: its Alt attribute, or its SecurityID (an OTC market
        /// names the instrument it is the ALT of there).
        /// </summary>
        private static string AltName(XElement instrument)
        {
            return Attr(instrument, "Alt", "AltInstrument", "SecurityID");
        }

        /// <summary>
        /// The instrument's ALT: the one its Alt (or SecurityID) names, else the first whose Alt names
        /// it (an equity's OTC market); null when the data has neither.
        /// </summary>
        private XElement AltOf(XElement instrument)
        {
            string alt = AltName(instrument);
            XElement named = string.IsNullOrEmpty(alt) ? null
                : _instruments.FirstOrDefault(i => i != instrument && SymbolNames(i).Any(n => string.Equals(n, alt, StringComparison.OrdinalIgnoreCase)));
            if (named != null)
                return named;
            var names = SymbolNames(instrument).ToList();
            return _instruments.FirstOrDefault(i => i != instrument && names.Any(n => string.Equals(AltName(i), n, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The symbol, and the symbol with its suffix ("VOD", "VOD.L").
        /// </summary>
        private static IEnumerable<string> SymbolNames(XElement instrument)
        {
            string symbol = Attr(instrument, "Symbol");
            if (string.IsNullOrEmpty(symbol))
                yield break;
            yield return symbol;
            string sfx = Attr(instrument, "Sfx", "SymbolSfx");
            if (!string.IsNullOrEmpty(sfx) && !symbol.EndsWith("." + sfx, StringComparison.OrdinalIgnoreCase))
                yield return symbol + "." + sfx;
        }

        /// <summary>
        /// The names an instrument answers to as the given kind of identifier.
        /// </summary>
        private static IEnumerable<string> Names(XElement instrument, InstrumentIdentifier.IdentifierType type)
        {
            bool any = type == InstrumentIdentifier.IdentifierType.Unknown;
            var names = new List<string>();
            if (any || type == InstrumentIdentifier.IdentifierType.Symbol)
                names.AddRange(SymbolNames(instrument));
            if (any || type == InstrumentIdentifier.IdentifierType.SymbolID)
                names.Add(Attr(instrument, "SymbolID", "SecurityID", "Isin", "ISIN"));
            if (any || type == InstrumentIdentifier.IdentifierType.Epic)
                names.Add(Attr(instrument, "Epic", "IgInstrumentId"));
            if (any || type == InstrumentIdentifier.IdentifierType.Ticker)
                names.Add(Attr(instrument, "Ticker"));
            if (any || type == InstrumentIdentifier.IdentifierType.Display)
                names.Add(Attr(instrument, "DisplaySymbol", "Name", "SecurityDesc", "SecurityDescription"));
            return names.Where(n => !string.IsNullOrEmpty(n));
        }

        /// <summary>
        /// The protobuf instrument of a data record. The record's attributes are named as the FIX
        /// tags where one exists (Symbol, SymbolSfx, Name, Currency, ISIN, SecurityID, InstrumentType,
        /// VersionNumber, TickRuleNumerator/TickRuleDivisor, EndDate, FXScalingFactor, RoundLot,
        /// L2_SOR_Exchange, ...; a few short names are read too); other attributes are ignored.
        /// SecurityId carries SecurityID (an OTC market's ALT) or else the ISIN, as the search reads it.
        /// </summary>
        private static Instrument ToInstrument(XElement e)
        {
            string instrumentType = Attr(e, "InstrumentType", "Type");
            var instrument = new Instrument
            {
                Identifier = new InstrumentIdentifier { Value = Attr(e, "Symbol"), Type = InstrumentIdentifier.IdentifierType.Symbol },
                SymbolSfx = Attr(e, "Sfx", "SymbolSfx"),
                SecurityDescription = Attr(e, "Name", "SecurityDesc", "SecurityDescription"),
                SiteType = Attr(e, "SiteType"),
                InstrumentType = instrumentType,
                currencyBase = Attr(e, "Currency", "currencyBase", "BaseCurrency"),
                SecurityId = Attr(e, "SecurityID", "Isin", "ISIN"),
                SecurityExchange = ExchangeOf(e),
                KiidDocAvailable = Flag(e, "Kiid", "KiidDocAvailable"),
                security_type = ParseEnum(Attr(e, "SecurityType"), SecurityTypeOf(instrumentType)),
                instrument_status = ParseEnum(Attr(e, "Status", "InstrumentStatus"), Instrument.InstrumentStatus.Active),
                IgInstrumentId = Attr(e, "Epic", "IgInstrumentId"),
                VersionNumber = (long)Number(e, "Version", "VersionNumber").GetValueOrDefault(),
                Text = Attr(e, "SectorCode", "Text")
            };

            string expiry = DateText(Attr(e, "Expiry", "ExpiryDate", "EndDate", "MaturityDate"));
            var dma = new DmaInstrumentDetails { TradingSymbol = Attr(e, "Sor", "SOR", "TradingSymbol", "L2_SOR_Exchange") };
            bool hasDma = dma.TradingSymbol != null;

            if (Attr(e, "Ems", "AverageDailyTurnover", "MinReserveOrderValue", "HasOrderBook", "HasQuoteBook", "EnabledForRsp") != null)
            {
                dma.StockInstrument = new StockInstrumentDetails
                {
                    HasOrderBook = Flag(e, "HasOrderBook"),
                    HasQuoteBook = Flag(e, "HasQuoteBook"),
                    EnabledForRsp = Flag(e, "EnabledForRsp"),
                    Ems = Attr(e, "Ems"),
                    AverageDailyTurnover = Attr(e, "AverageDailyTurnover"),
                    MinReserveOrderValue = Attr(e, "MinReserveOrderValue")
                };
                hasDma = true;
            }
            if (Attr(e, "LotSize", "RoundLot") != null)
            {
                dma.ForexInstrument = new ForexInstrumentDetails
                {
                    ScalingFactor = Number(e, "ScalingFactor", "FXScalingFactor").GetValueOrDefault(1),
                    LotSize = (long)Number(e, "LotSize", "RoundLot").GetValueOrDefault()
                };
                hasDma = true;
            }
            string ric = Attr(e, "Ric", "RIC");
            Tick tick = Attr(e, "TickRuleNumerator", "TickRuleDivisor", "TickNumerator", "TickDenominator") == null ? null
                : new Tick { Numerator = Attr(e, "TickRuleNumerator", "TickNumerator") ?? "1", Denominator = Attr(e, "TickRuleDivisor", "TickDenominator") ?? "1" };
            bool ticked = instrument.security_type == Instrument.SecurityType.Fut || instrument.security_type == Instrument.SecurityType.Mleg;
            if (ric != null || (tick != null && ticked))
            {
                var details = new TickedInstrumentDetails { Ric = ric, Tick = tick };
                if (instrument.security_type == Instrument.SecurityType.Mleg)
                    dma.MultilegInstrument = details;
                else
                    dma.FutureInstrument = details;
                hasDma = true;
            }
            var ticker = new TickerInstrumentDetails { Ticker = Attr(e, "Ticker"), ExpiryDate = expiry };
            switch (instrument.security_type)
            {
                case Instrument.SecurityType.Opt:
                    dma.OptionInstrument = ticker;
                    hasDma = true;
                    break;
                case Instrument.SecurityType.War:
                    dma.CoveredWarrantInstrument = ticker;
                    hasDma = true;
                    break;
                case Instrument.SecurityType.L2xcon:
                    dma.ConstantLeverageInstrument = ticker;
                    hasDma = true;
                    break;
            }
            if (hasDma)
                instrument.DmaDetails = dma;

            string strategy = Attr(e, "StrategyDescription");
            if (strategy != null || expiry != null || string.Equals(instrumentType, "OTC", StringComparison.OrdinalIgnoreCase)
                || Attr(e, "Country", "CrestOrResidual", "TrailingStopAllowed", "MarketOrderAllowed", "Synthetic", "LimitedRiskPremium", "ScalingFactor", "FXScalingFactor") != null)
            {
                string premium = Attr(e, "LimitedRiskPremium");
                instrument.IgDetails = new IgInstrumentDetails
                {
                    ScalingFactor = Number(e, "ScalingFactor", "FXScalingFactor").GetValueOrDefault(1),
                    Country = Attr(e, "Country"),
                    CrestOrResidual = Attr(e, "CrestOrResidual"),
                    StrategyDescription = strategy == null ? null : new StringValue { Value = strategy },
                    TrailingStopAllowed = Flag(e, "TrailingStopAllowed"),
                    ExpiryDate = expiry,
                    MarketOrderAllowed = Flag(e, "MarketOrderAllowed"),
                    Synthetic = Flag(e, "Synthetic"),
                    // "12.5%" is a percentage, "20" points.
                    LimitedRiskPremium = premium == null ? null : new LimitedRiskPremium
                    {
                        Value = premium.TrimEnd('%'),
                        unit = premium.EndsWith("%") ? LimitedRiskPremium.Unit.Percentage : LimitedRiskPremium.Unit.Points
                    }
                };
            }
            return instrument;
        }

        /// <summary>
        /// The security type an instrument type implies, where SecurityType is not given.
        /// </summary>
        private static Instrument.SecurityType SecurityTypeOf(string instrumentType)
        {
            switch ((instrumentType ?? string.Empty).ToUpperInvariant())
            {
                case "FUTURE": return Instrument.SecurityType.Fut;
                case "FOREX":
                case "CURRENCY": return Instrument.SecurityType.For;
                case "OPTION": return Instrument.SecurityType.Opt;
                case "MULTILEG": return Instrument.SecurityType.Mleg;
                case "WARRANT": return Instrument.SecurityType.War;
                default: return Instrument.SecurityType.Cs;
            }
        }

        /// <summary>
        /// A date as yyyy-MM-dd (the form the library reads), from yyyyMMdd or yyyy-MM-dd.
        /// </summary>
        private static string DateText(string text)
        {
            DateTime date;
            if (text != null && DateTime.TryParseExact(text, new[] { "yyyyMMdd", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return text;
        }

        /// <summary>
        /// The first of the named attributes the element has (names compare without case).
        /// </summary>
        private static string Attr(XElement e, params string[] names)
        {
            foreach (string name in names)
            {
                XAttribute a = e.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
                if (a != null)
                    return a.Value;
            }
            return null;
        }

        private static bool Flag(XElement e, params string[] names)
        {
            string value = Attr(e, names);
            return value != null && (value == "Y" || value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
        }

        private static double? Number(XElement e, params string[] names)
        {
            double value;
            string text = Attr(e, names);
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        private static T ParseEnum<T>(string text, T otherwise) where T : struct
        {
            T value;
            return text != null && Enum.TryParse(text, true, out value) ? value : otherwise;
        }

        #endregion

        #region Trade capture

        /// <summary>
        /// POST reports: a new report (its id not yet used). GET reports/{id}: the report. PUT
        /// reports/{id}/{deleteId}: the report replaced by the body, which carries the new id.
        /// DELETE reports/{id}/{deleteId}: the report removed. A delete id is used once.
        /// </summary>
        private void TradeReports(HttpListenerRequest request, HttpListenerResponse reply, string method, string[] ids)
        {
            TradeCaptureReport report;
            if (method == "POST" && ids.Length == 0)
            {
                report = ReadProtobuf<TradeCaptureReport>(request);
                string problem = Check(report.TradeReportId, report.Symbol, report.Quantity, report.Side);
                lock (_sync)
                {
                    if (problem == null && _reports.ContainsKey(report.TradeReportId))
                        problem = "Trade report " + report.TradeReportId + " exists";
                    if (problem == null)
                        _reports[report.TradeReportId] = report;
                }
                AnswerWith(reply, problem, report);
            }
            else if (method == "GET" && ids.Length == 1)
            {
                lock (_sync)
                    _reports.TryGetValue(ids[0], out report);
                if (report == null)
                    Send(reply, 404, null, null);
                else
                    SendProtobuf(reply, report);
            }
            else if ((method == "PUT" || method == "DELETE") && ids.Length == 2)
            {
                TradeCaptureReport amended = method == "PUT" ? ReadProtobuf<TradeCaptureReport>(request) : null;
                string problem = amended == null ? null : Check(amended.TradeReportId, amended.Symbol, amended.Quantity, amended.Side);
                lock (_sync)
                {
                    if (!_reports.TryGetValue(ids[0], out report))
                    {
                        Send(reply, 404, null, null);
                        return;
                    }
                    if (problem == null && (string.IsNullOrEmpty(ids[1]) || _deleteIds.Contains(ids[1])))
                        problem = "Delete id " + ids[1] + " is empty or used";
                    if (problem == null && amended != null && amended.TradeReportId != ids[0] && _reports.ContainsKey(amended.TradeReportId))
                        problem = "Trade report " + amended.TradeReportId + " exists";
                    if (problem == null)
                    {
                        _deleteIds.Add(ids[1]);
                        _reports.Remove(ids[0]);
                        if (amended != null)
                            _reports[amended.TradeReportId] = amended;
                    }
                }
                AnswerWith(reply, problem, amended ?? report);
            }
            else
            {
                Send(reply, 405, null, null);
            }
        }

        private void NewClientReport(HttpListenerRequest request, HttpListenerResponse reply)
        {
            var report = ReadProtobuf<ClientTradeCaptureReport>(request);
            string problem = Check(report.TradeReportId, report.Symbol, report.Quantity, report.Side);
            lock (_sync)
            {
                if (problem == null && (_clientReports.ContainsKey(report.TradeReportId) || _reports.ContainsKey(report.TradeReportId)))
                    problem = "Trade report " + report.TradeReportId + " exists";
                if (problem == null)
                    _clientReports[report.TradeReportId] = report;
            }
            AnswerWith(reply, problem, report);
        }

        /// <summary>
        /// An accepted client report becomes a trade report under the same id.
        /// </summary>
        private void AcceptClientReport(HttpListenerRequest request, HttpListenerResponse reply)
        {
            var accept = ReadProtobuf<ClientTradeCaptureAccept>(request);
            ClientTradeCaptureReport client;
            lock (_sync)
            {
                if (!_clientReports.TryGetValue(accept.TradeReportId ?? string.Empty, out client))
                {
                    Send(reply, 404, null, null);
                    return;
                }
                _clientReports.Remove(client.TradeReportId);
                _reports[client.TradeReportId] = new TradeCaptureReport
                {
                    TradeReportId = client.TradeReportId,
                    AccountDetails = client.AccountDetails,
                    Symbol = client.Symbol,
                    Price = client.Price,
                    Quantity = client.Quantity,
                    Side = client.Side,
                    TradeDate = client.TradeDate,
                    SettlementOffsetDays = client.SettlementOffsetDays,
                    L2Username = accept.L2Username ?? client.L2Username,
                    SenderLocationId = accept.senderLocationId ?? client.SenderLocationId
                };
            }
            SendProtobuf(reply, accept);
        }

        private void RejectClientReport(HttpListenerRequest request, HttpListenerResponse reply)
        {
            var reject = ReadProtobuf<ClientTradeCaptureReject>(request);
            if (string.IsNullOrEmpty(reject.Reason))
            {
                Send(reply, 400, "text/plain", Encoding.UTF8.GetBytes("A reject needs a reason"));
                return;
            }
            lock (_sync)
            {
                if (!_clientReports.Remove(reject.TradeReportId ?? string.Empty))
                {
                    Send(reply, 404, null, null);
                    return;
                }
            }
            SendProtobuf(reply, reject);
        }

        /// <summary>
        /// What is wrong with a report, or null.
        /// </summary>
        private static string Check(string id, string symbol, uint quantity, Side side)
        {
            if (string.IsNullOrEmpty(id)) return "The report has no id";
            if (string.IsNullOrEmpty(symbol)) return "The report has no symbol";
            if (quantity == 0) return "The report has no quantity";
            if (side == Side.Unspecified) return "The report has no side";
            return null;
        }

        private static void AnswerWith<T>(HttpListenerResponse reply, string problem, T message)
        {
            if (problem == null)
                SendProtobuf(reply, message);
            else
                Send(reply, 400, "text/plain", Encoding.UTF8.GetBytes(problem));
        }

        #endregion

        #region Reading and writing

        private static T ReadProtobuf<T>(HttpListenerRequest request)
        {
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                body.Position = 0;
                return Serializer.Deserialize<T>(body);
            }
        }

        private static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void SendProtobuf<T>(HttpListenerResponse reply, T message)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, message);
                Send(reply, 200, ProtobufType, stream.ToArray());
            }
        }

        private static void SendJson(HttpListenerResponse reply, object value)
        {
            Send(reply, 200, JsonType, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        private static void Send(HttpListenerResponse reply, int status, string contentType, byte[] body)
        {
            try
            {
                reply.StatusCode = status;
                if (contentType != null)
                    reply.ContentType = contentType;
                body = body ?? new byte[0];
                reply.ContentLength64 = body.Length;
                reply.OutputStream.Write(body, 0, body.Length);
                reply.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is IOException)
            {
                // The caller went away.
            }
        }

        #endregion
    }
}
