/*
 * Maps a "Pos" XML element onto an account record. Repeated "Op" and "Wk" children fill the
 * open-position and working-order lists, and attributes A1, A2 and "remain" map to plain strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRIRIX.Business.Positions.XMLBinding
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "Pos")]
    public class PosKeeperAccountBinding
    {
        /// <summary>
        /// XmlElement on a List means the entries appear as repeated sibling elements directly
        /// under Pos, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Op")] public List<PosKeeperEntry> OpenPositions;
        [XmlElement(ElementName = "Wk")] public List<PosKeeperEntry> WorkingOrders;

        [XmlAttribute(AttributeName = "A1")] public string AccountID;

        [XmlAttribute(AttributeName = "A2")] public string BaseCurrency;

        [XmlAttribute(AttributeName = "remain")]
        public string BatchRemaining;
    }
}
