// Stand-in for the instrument server (not available here): answers from stubs/data/exchanges.xml,
// tickmatrices.xml, ordertypes.xml and instruments.xml, for the users in stubs/data/users.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using CALRIRIX.Protobuf.Models;
using ProtoBuf;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The instrument server (InstrumentSvr). It answers the exchange download (Ue: one Ue per
    /// exchange with its XML in tag 58, the last one flagged ExchDownloadDone=Y), the tick matrix
    /// request (UM: one Um with the DOC/Matrix XML of the segment or named matrix asked for) and
    /// the order-type request (UO: one Uo per order the exchange offers, then Uo with
    /// DownloadComplete=Y) and the instrument download (c: the exchange's instruments newer than
    /// the version asked for, as d records in bulk messages on InstrumentData2, then a d with the
    /// exchange and DownloadComplete=Y). Only users it knows get an answer. Live instrument
    /// changes go out on the exchange's "Instrument" group.
    /// </summary>
    public partial class InstrumentServer : StandInServer
    {
        public const string Name = "InstrumentSvr";

        private readonly HashSet<string> _users;
        private readonly XElement _exchanges;
        private readonly XElement _tickMatrices;
        private readonly XElement _orderTypes;
        private readonly XElement _instruments;

        public InstrumentServer() : base(Name)
        {
            _users = new HashSet<string>(XElement.Load(DataFile("users.xml")).Elements("User").Select(u => (string)u.Attribute("Name")));
            _exchanges = XElement.Load(DataFile("exchanges.xml"));
            _tickMatrices = XElement.Load(DataFile("tickmatrices.xml"));
            _orderTypes = XElement.Load(DataFile("ordertypes.xml"));
            _instruments = XElement.Load(DataFile("instruments.xml"));
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            // The account services (tiered margins, commission, party details) check their own users.
            if (AccountServicesServer.Answer(this, request, replyGroup))
                return;
            if (!_users.Contains(request.Get(FixTag.SenderCompID) ?? string.Empty))
                return;

            switch (request.Get(FixTag.MsgType))
            {
                case "Ue":
                    SendExchanges(replyGroup);
                    break;
                case "UM":
                    SendTickMatrix(request, replyGroup);
                    break;
                case "UO":
                    SendOrderTypes(request.Get(FixTag.ExchangeSymbol), replyGroup);
                    break;
                case "c":
                    SendInstruments(request);
                    break;
                default:
                    OnOtherRequest(request, replyGroup);
                    break;
            }
        }

        /// <summary>
        /// The requests the other parts of this server answer (InstrumentServer.*.cs).
        /// </summary>
        partial void OnOtherRequest(FixMessage request, string replyGroup);

        #region Exchanges

        /// <summary>
        /// One Ue per exchange: ExchangeSymbol, and in tag 58 an ExchangeID element holding the
        /// exchange's attributes, its aliases and its segments. The last carries ExchDownloadDone=Y.
        /// </summary>
        private void SendExchanges(string replyGroup)
        {
            List<XElement> exchanges = _exchanges.Elements("Exchange").ToList();
            for (int i = 0; i < exchanges.Count; i++)
            {
                XElement exchange = exchanges[i];
                var reply = new FixMessage();
                reply.Set(FixTag.MsgType, "Ue");
                reply.Set(FixTag.ExchangeSymbol, (string)exchange.Attribute("ID"));
                reply.Set(FixTag.Text, ExchangeXml(exchange).ToString(SaveOptions.DisableFormatting));
                if (i == exchanges.Count - 1)
                    reply.Set(FixTag.ExchDownloadDone, "Y");
                Reply(replyGroup, reply);
            }
        }

        private static XElement ExchangeXml(XElement exchange)
        {
            return new XElement("Exchange",
                new XElement("ExchangeID",
                    exchange.Attributes().Where(a => a.Name != "ID").Select(a => new XAttribute(a.Name, a.Value)),
                    new XElement("Alias", exchange.Elements("Alias").Select(a => new XElement("Name", new XAttribute("Value", a.Value)))),
                    exchange.Elements("Segment").Select(s => new XElement("Segment",
                        new XAttribute("Name", s.Value),
                        new XAttribute("Deleted", (string)s.Attribute("Deleted") ?? "N")))));
        }

        #endregion

        #region Tick matrices

        /// <summary>
        /// By segment (tag 65): DOC/Matrix@Segment with a Currency per currency and a LowerBound per
        /// bound. By name (tag 5138): DOC/Matrix@Name with a Minimum per bound. Only bounds newer
        /// than the version asked for (tag 20003) are sent; an unknown segment or name gets no reply.
        /// </summary>
        private void SendTickMatrix(FixMessage request, string replyGroup)
        {
            string asked = request.Get(FixTag.TickMatrixVersion_20003) ?? "0";
            string name = request.Get(FixTag.UnderlyingSymbol_5138);
            string segmentId = request.Get(FixTag.Currency_65);
            XElement matrix;

            if (!string.IsNullOrEmpty(name))
            {
                XElement data = _tickMatrices.Elements("Matrix").FirstOrDefault(m => (string)m.Attribute("Name") == name);
                if (data == null)
                    return;
                matrix = new XElement("Matrix", new XAttribute("Name", name),
                    Bounds(data, asked).Select(b => BoundXml("Minimum", "Increment", b.Item1, b.Item2)));
            }
            else if (!string.IsNullOrEmpty(segmentId))
            {
                XElement data = _tickMatrices.Elements("Segment").FirstOrDefault(s => (string)s.Attribute("Name") == segmentId);
                if (data == null)
                    return;
                matrix = new XElement("Matrix", new XAttribute("Segment", segmentId),
                    data.Elements("Currency").Select(c => new XElement("Currency", new XAttribute("value", (string)c.Attribute("Code")),
                        Bounds(c, asked).Select(b => BoundXml("LowerBound", "TickSize", b.Item1, b.Item2)))));
            }
            else
            {
                return;
            }

            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "Um");
            reply.Set(FixTag.Text, new XElement("DOC", matrix).ToString(SaveOptions.DisableFormatting));
            Reply(replyGroup, reply);
        }

        /// <summary>
        /// The element's bounds newer than the asked version, each with its version.
        /// </summary>
        private static IEnumerable<Tuple<XElement, string>> Bounds(XElement parent, string asked)
        {
            foreach (XElement bound in parent.Elements("Bound"))
            {
                string version = (string)bound.Attribute("Version")
                    ?? (string)bound.Ancestors().FirstOrDefault(a => a.Attribute("Version") != null)?.Attribute("Version")
                    ?? "0";
                if (IsNewer(version, asked))
                    yield return Tuple.Create(bound, version);
            }
        }

        private static bool IsNewer(string version, string asked)
        {
            if (long.TryParse(version, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v)
                && long.TryParse(asked, NumberStyles.Integer, CultureInfo.InvariantCulture, out long a))
                return v > a;
            return string.CompareOrdinal(version, asked) > 0;
        }

        private static XElement BoundXml(string boundName, string tickName, XElement bound, string version)
        {
            return new XElement(boundName, new XAttribute("value", (string)bound.Attribute("Lower")),
                new XElement(tickName, new XAttribute("value", (string)bound.Attribute("Tick"))),
                new XElement("Deleted", new XAttribute("value", (string)bound.Attribute("Deleted") ?? "N")),
                new XElement("Version", new XAttribute("value", version)));
        }

        #endregion

        #region Order types

        /// <summary>
        /// One Uo per order the exchange lists, carrying the order, its global order, order type and
        /// time in force; then the end marker. An exchange without orders gets the end marker only.
        /// </summary>
        private void SendOrderTypes(string exchangeId, string replyGroup)
        {
            if (string.IsNullOrEmpty(exchangeId))
                return;

            XElement exchange = _orderTypes.Elements("Exchange").FirstOrDefault(e => (string)e.Attribute("ID") == exchangeId);
            if (exchange != null)
            {
                foreach (XElement order in exchange.Elements("Order"))
                {
                    XElement global = Find("GlobalOrder", (string)order.Attribute("GlobalOrder"));
                    XElement orderType = Find("OrderType", (string)global?.Attribute("OrderType"));
                    if (orderType == null)
                        continue;
                    XElement tif = Find("TimeInForce", (string)global.Attribute("TimeInForce"));

                    FixMessage reply = OrderTypeReply(exchangeId);
                    reply.Set(FixTag.ExchangeOrderPosition, (string)order.Attribute("Position") ?? "0");
                    reply.Set(FixTag.Delete, Flag(order));
                    reply.Set(FixTag.GlobalOrderID, (string)global.Attribute("ID"));
                    reply.Set(FixTag.GlobalOrderName, (string)global.Attribute("Name"));
                    reply.Set(FixTag.GlobalOrderDeleted, Flag(global));
                    SetIfAny(reply, FixTag.AlgoGroupName, (string)global.Attribute("Group"));
                    SetIfAny(reply, FixTag.AlgoParamsSchema, (string)global.Attribute("Schema"));
                    reply.Set(FixTag.OrdType, (string)orderType.Attribute("ID"));
                    reply.Set(FixTag.OrderTypeName, (string)orderType.Attribute("Name"));
                    reply.Set(FixTag.OrderTypeDeleted, Flag(orderType));
                    if (tif != null)
                    {
                        reply.Set(FixTag.TimeInForce, (string)tif.Attribute("ID"));
                        reply.Set(FixTag.TimeInForceName, (string)tif.Attribute("Name"));
                        reply.Set(FixTag.TimeInForceDeleted, Flag(tif));
                    }
                    Reply(replyGroup, reply);
                }
            }

            FixMessage done = OrderTypeReply(exchangeId);
            done.Set(FixTag.DownloadComplete, "Y");
            Reply(replyGroup, done);
        }

        private XElement Find(string element, string id)
        {
            return id == null ? null : _orderTypes.Elements(element).FirstOrDefault(e => (string)e.Attribute("ID") == id);
        }

        private static FixMessage OrderTypeReply(string exchangeId)
        {
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "Uo");
            reply.Set(FixTag.ExchangeSymbol, exchangeId);
            return reply;
        }

        private static string Flag(XElement element)
        {
            return (string)element.Attribute("Deleted") == "Y" ? "Y" : "N";
        }

        private static void SetIfAny(FixMessage message, FixTag tag, string value)
        {
            if (!string.IsNullOrEmpty(value))
                message.Set(tag, value);
        }

        #endregion

        #region Instruments

        /// <summary>
        /// Bulk messages start with two record separators and a header (the number of records),
        /// then the records, each after a separator.
        /// </summary>
        private const char RecordSeparator = (char)5;

        /// <summary>
        /// The exchange's instruments whose version is above the one asked for, BulkSize records a
        /// message, the last followed by the exchange's end marker.
        /// </summary>
        private void SendInstruments(FixMessage request)
        {
            string exchangeId = request.Get(FixTag.SymbolSfx);
            long.TryParse(request.Get(FixTag.VersionNo), NumberStyles.Integer, CultureInfo.InvariantCulture, out long version);
            if (!int.TryParse(request.Get(FixTag.BulkSize), out int bulkSize) || bulkSize <= 0)
                bulkSize = 1;

            var records = new List<FixMessage>();
            XElement exchange = _instruments.Elements("Exchange").FirstOrDefault(e => (string)e.Attribute("ID") == exchangeId);
            if (exchange != null)
            {
                foreach (XElement instrument in exchange.Elements("Instrument"))
                {
                    if ((long?)instrument.Attribute("VersionNumber") > version)
                        records.Add(InstrumentRecord(instrument));
                }
            }
            string snapshot = request.Get(FixTag.SenderSubID);
            var end = new FixMessage();
            end.Set(FixTag.MsgType, "d");
            end.Set(FixTag.SymbolSfx, exchangeId);
            end.Set(FixTag.DownloadComplete, "Y");
            records.Add(end);
            if (!string.IsNullOrEmpty(snapshot))
                records.ForEach(r => r.Set(FixTag.Snapshot, snapshot));

            for (int i = 0; i < records.Count; i += bulkSize)
                Broadcast(InterestGroupName.InstrumentData2, Bulk(records.Skip(i).Take(bulkSize)));
        }

        /// <summary>
        /// Sends a changed instrument record, as the server does when an instrument changes: the
        /// instrument's data with the given tags set (a tag "Delete"/20037 of Y deletes it).
        /// </summary>
        public void PublishInstrumentChange(string exchangeId, string symbol, IDictionary<FixTag, string> changes)
        {
            XElement instrument = _instruments.Elements("Exchange").Where(e => (string)e.Attribute("ID") == exchangeId)
                .Elements("Instrument").First(i => (string)i.Attribute("Symbol") == symbol);
            FixMessage record = InstrumentRecord(instrument);
            foreach (KeyValuePair<FixTag, string> change in changes)
                record.Set(change.Key, change.Value);
            Broadcast("Instrument" + exchangeId, Bulk(new[] { record }));
        }

        /// <summary>
        /// Sends an instrument update in the protobuf model (35=ISUp, the InstrumentUpdate in
        /// CustomBase64Protobuf) on the exchange's "Instrument" group, built from the instrument's
        /// data, with the hierarchy path it is filed under.
        /// </summary>
        public void PublishInstrumentUpdate(string exchangeId, string symbol, InstrumentUpdate.InstrumentUpdateType type, string hierarchyPath)
        {
            XElement data = _instruments.Elements("Exchange").Where(e => (string)e.Attribute("ID") == exchangeId)
                .Elements("Instrument").First(i => (string)i.Attribute("Symbol") == symbol);
            var update = new InstrumentUpdate
            {
                UpdateType = type,
                HierarchyPath = hierarchyPath,
                Instrument = new Instrument
                {
                    Identifier = new InstrumentIdentifier { Value = symbol, Type = InstrumentIdentifier.IdentifierType.Ticker },
                    SymbolSfx = (string)data.Attribute("SymbolSfx"),
                    SecurityDescription = (string)data.Attribute("Name"),
                    InstrumentType = (string)data.Attribute("InstrumentType"),
                    SecurityId = (string)data.Attribute("SecurityID"),
                    VersionNumber = (long?)data.Attribute("VersionNumber") ?? 0,
                    IgDetails = new IgInstrumentDetails()
                }
            };
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, update);
                bytes = stream.ToArray();
            }
            var message = new FixMessage();
            message.Set(FixTag.MsgType, "ISUp");
            message.Set(FixTag.CustomBase64Protobuf, Convert.ToBase64String(bytes));
            Broadcast("Instrument" + exchangeId, message.ToString());
        }

        /// <summary>
        /// Sends an OTC market's new limited-risk premium (35=Ulrt) on InstrumentData2.
        /// </summary>
        public void PublishLimitedRiskPremium(string symbol, string factor, string unit)
        {
            var message = new FixMessage();
            message.Set(FixTag.MsgType, "Ulrt");
            message.Set(FixTag.Symbol, symbol);
            message.Set(FixTag.MFPercent, factor);
            message.Set(FixTag.MFPercentType, unit);
            Broadcast(InterestGroupName.InstrumentData2, message.ToString());
        }

        /// <summary>
        /// The flags every record carries, N unless the data says otherwise.
        /// </summary>
        private static readonly FixTag[] RecordFlags = { FixTag.IsRSPEnabled, FixTag.IsQuoteBook, FixTag.IsOrderBook, FixTag.TradeSuspended, FixTag.EffectiveTime };

        /// <summary>
        /// A 35=d record: every attribute of the data is a tag by its FixTag name.
        /// </summary>
        private static FixMessage InstrumentRecord(XElement instrument)
        {
            var record = new FixMessage();
            record.Set(FixTag.MsgType, "d");
            foreach (FixTag flag in RecordFlags)
                record.Set(flag, "N");
            foreach (XAttribute attribute in instrument.Attributes())
                record.Set((FixTag)Enum.Parse(typeof(FixTag), attribute.Name.LocalName), attribute.Value);
            return record;
        }

        private static string Bulk(IEnumerable<FixMessage> records)
        {
            List<string> texts = records.Select(r => r.ToString()).ToList();
            return new string(RecordSeparator, 2) + texts.Count.ToString(CultureInfo.InvariantCulture)
                + string.Concat(texts.Select(text => RecordSeparator + text));
        }

        #endregion
    }
}
