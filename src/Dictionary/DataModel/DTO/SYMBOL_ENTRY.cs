using System.Xml.Serialization;

namespace CALRIRIX.Business.Dictionary.DataModel.DTO
{
    /// <summary>
    /// XML form of one hierarchy node, as the hierarchy server sends it in each block and as the
    /// hierarchy file stores it. PATH is the '#'-separated path from the root, for example
    /// "Equities#UK#VOD.L"; EXCHANGE is the symbol suffix of the exchange the node belongs to.
    /// </summary>
    [XmlRoot("SYMBOL_ENTRY")]
    public class SYMBOL_ENTRY
    {
        [XmlElement("PATH")]
        public string PATH { get; set; }

        /// <summary>
        /// Root the node hangs under, the key of its tree (the first chunk of PATH); empty for a
        /// root itself, whose PATH is that key.
        /// </summary>
        [XmlElement("PARENT_ROOT")]
        public string PARENT_ROOT { get; set; }

        [XmlElement("SYMBOL")]
        public string SYMBOL { get; set; }

        [XmlElement("EXCHANGE")]
        public string EXCHANGE { get; set; }

        [XmlElement("VERSION")]
        public long VERSION { get; set; }

        [XmlElement("DELETED")]
        public bool DELETED { get; set; }

        /// <summary>
        /// True for a UK or Irish instrument.
        /// </summary>
        [XmlElement("EUROPEAN")]
        public bool EUROPEAN { get; set; }
    }
}
