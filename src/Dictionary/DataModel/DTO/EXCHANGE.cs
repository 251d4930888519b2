using System.Xml.Serialization;

namespace CALRIRIX.Business.Dictionary.DataModel.DTO
{
    /// <summary>
    /// XML form of the hierarchy data version held for one exchange.
    /// </summary>
    public class EXCHANGE
    {
        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public EXCHANGE()
        {
        }

        public EXCHANGE(string id, long version)
        {
            ID = id;
            VERSION = version;
        }

        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("VERSION")]
        public long VERSION { get; set; }
    }
}
