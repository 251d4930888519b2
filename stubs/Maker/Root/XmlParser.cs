// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;
using System.Xml;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>Called with the reader positioned on a registered node.</summary>
    public delegate void XmlNodeVisitDelegate(XmlReader reader);

    /// <summary>
    /// Walks an XmlReader from start to end and calls the delegate registered for each node's
    /// type and name. A delegate may read further (for example through an element's children);
    /// the walk carries on from wherever it leaves the reader.
    /// </summary>
    public class XmlParser
    {
        private readonly XmlReader _reader;
        private readonly Dictionary<Tuple<XmlNodeType, string>, XmlNodeVisitDelegate> _visits =
            new Dictionary<Tuple<XmlNodeType, string>, XmlNodeVisitDelegate>();

        public XmlParser(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            _reader = reader;
        }

        /// <summary>Registers (or replaces) the delegate for nodes of this type and name.</summary>
        public void RegisterNodeVisit(XmlNodeType nodeType, string name, XmlNodeVisitDelegate visit)
        {
            _visits[Tuple.Create(nodeType, name ?? string.Empty)] = visit;
        }

        public void Run()
        {
            while (_reader.Read())
            {
                XmlNodeVisitDelegate visit;
                if (_visits.TryGetValue(Tuple.Create(_reader.NodeType, _reader.Name), out visit) && visit != null)
                    visit(_reader);
            }
        }
    }
}
