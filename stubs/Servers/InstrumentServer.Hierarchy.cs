// Stand-in for the instrument server (not available here), its instrument hierarchy: answers from
// stubs/data/hierarchy.xml, built from the instruments in stubs/data/instruments.xml.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;

namespace CALRIRIX.StandIns
{
    public partial class InstrumentServer
    {
        /// <summary>
        /// SYMBOL_ENTRY elements a hierarchy reply carries at most.
        /// </summary>
        private const int HierarchyBlockSize = 4;

        private readonly object _hierarchyLock = new object();
        private XElement _hierarchy;

        partial void OnOtherRequest(FixMessage request, string replyGroup)
        {
            if (AnswerIndexRequest(request, replyGroup))
                return;

            if (request.Get(FixTag.MsgType) == "UDBH")
                SendHierarchy(request, replyGroup);
        }

        /// <summary>
        /// The hierarchy data, read on first use. Each Entry is one state of a node at a version
        /// of its exchange (the symbol suffix it carries); the last state of a path counts.
        /// </summary>
        private XElement Hierarchy
        {
            get { return _hierarchy ?? (_hierarchy = XElement.Load(DataFile("hierarchy.xml"))); }
        }

        /// <summary>
        /// UDBH: for each exchange of the NoRelatedSym group (SymbolSfx, Version), the last state of
        /// every node of its suffixes (an exchange ID stands for its segments too) newer than the
        /// version asked for. Version 0 is the full set, without deleted nodes; a higher version
        /// gets the changes since, deletions included (DELETED true). PARENT_ROOT is the path's
        /// first chunk, the root the node is filed under. Replies are UDBH with the
        /// request's ReqId and a DOC of SYMBOL_ENTRY elements in tag 58, HierarchyBlockSize a
        /// reply; the last carries LastFragment=Y (an empty DOC when nothing is newer).
        /// </summary>
        private void SendHierarchy(FixMessage request, string replyGroup)
        {
            var entries = new List<XElement>();
            FixComplexEntry exchanges = request.GetComplexEntry(FixTag.NoRelatedSym);
            lock (_hierarchyLock)
            {
                foreach (FixSimpleEntrySortedDictionary exchange in exchanges?.Entries ?? new List<FixSimpleEntrySortedDictionary>())
                {
                    long.TryParse(exchange.Get(FixTag.Version), NumberStyles.Integer, CultureInfo.InvariantCulture, out long asked);
                    HashSet<string> suffixes = Suffixes(exchange.Get(FixTag.SymbolSfx));
                    entries.AddRange(Hierarchy.Elements("Entry")
                        .Where(e => suffixes.Contains((string)e.Attribute("Exchange")))
                        .GroupBy(e => (string)e.Attribute("Path"))
                        .Select(path => path.OrderBy(e => (long)e.Attribute("Version")).Last())
                        .Where(e => (long)e.Attribute("Version") > asked && (asked > 0 || (string)e.Attribute("Deleted") != "Y"))
                        .Select(SymbolEntryXml));
                }
            }

            int i = 0;
            do
            {
                var reply = new FixMessage();
                reply.Set(FixTag.MsgType, "UDBH");
                reply.Set(FixTag.ReqId, request.Get(FixTag.ReqId));
                reply.Set(FixTag.XMLData, new XElement("DOC", entries.Skip(i).Take(HierarchyBlockSize)).ToString(SaveOptions.DisableFormatting));
                i += HierarchyBlockSize;
                if (i >= entries.Count)
                    reply.Set(FixTag.LastFragment, "Y");
                Reply(replyGroup, reply);
            }
            while (i < entries.Count);
        }

        /// <summary>
        /// The suffixes an exchange ID stands for (itself and its segments); any other suffix
        /// stands for itself.
        /// </summary>
        private HashSet<string> Suffixes(string exchangeId)
        {
            var suffixes = new HashSet<string> { exchangeId ?? string.Empty };
            XElement exchange = _exchanges.Elements("Exchange").FirstOrDefault(e => (string)e.Attribute("ID") == exchangeId);
            if (exchange != null)
                suffixes.UnionWith(exchange.Elements("Segment").Select(s => s.Value));
            return suffixes;
        }

        private static XElement SymbolEntryXml(XElement entry)
        {
            return new XElement("SYMBOL_ENTRY",
                new XElement("PATH", (string)entry.Attribute("Path")),
                new XElement("PARENT_ROOT", ParentRoot((string)entry.Attribute("Path"))),
                new XElement("SYMBOL", (string)entry.Attribute("Symbol") ?? string.Empty),
                new XElement("EXCHANGE", (string)entry.Attribute("Exchange")),
                new XElement("VERSION", (string)entry.Attribute("Version")),
                new XElement("DELETED", (string)entry.Attribute("Deleted") == "Y" ? "true" : "false"),
                new XElement("EUROPEAN", (string)entry.Attribute("European") == "Y" ? "true" : "false"));
        }

        /// <summary>
        /// The root a node hangs under: the first chunk of its path; none for a root itself.
        /// </summary>
        private static string ParentRoot(string path)
        {
            int separator = path.IndexOf('#');
            return separator < 0 ? string.Empty : path.Substring(0, separator);
        }

        /// <summary>
        /// Changes the hierarchy as the server's data changes: a new state of the node at the
        /// next version of its suffix (deleted when asked). Nothing is sent; the library gets it
        /// with its next request for that exchange. Returns the version.
        /// </summary>
        public long ChangeHierarchyEntry(string suffix, string path, string symbol, bool deleted)
        {
            lock (_hierarchyLock)
            {
                long version = Hierarchy.Elements("Entry").Where(e => (string)e.Attribute("Exchange") == suffix)
                    .Select(e => (long)e.Attribute("Version")).DefaultIfEmpty(0).Max() + 1;
                Hierarchy.Add(new XElement("Entry",
                    new XAttribute("Path", path),
                    new XAttribute("Symbol", symbol),
                    new XAttribute("Exchange", suffix),
                    new XAttribute("Version", version),
                    new XAttribute("Deleted", deleted ? "Y" : "N")));
                return version;
            }
        }

        /// <summary>
        /// Sends a changed exchange, as the server does when an exchange changes: its Ue with the
        /// attribute set to the value, on the exchange download group.
        /// </summary>
        public void PublishExchangeChange(string exchangeId, string attribute, string value)
        {
            XElement exchange = _exchanges.Elements("Exchange").First(e => (string)e.Attribute("ID") == exchangeId);
            exchange.SetAttributeValue(attribute, value);
            var message = new FixMessage();
            message.Set(FixTag.MsgType, "Ue");
            message.Set(FixTag.ExchangeSymbol, exchangeId);
            message.Set(FixTag.Text, ExchangeXml(exchange).ToString(SaveOptions.DisableFormatting));
            Broadcast(InterestGroupName.ExchangeDownloadResponse, message.ToString());
        }
    }
}
