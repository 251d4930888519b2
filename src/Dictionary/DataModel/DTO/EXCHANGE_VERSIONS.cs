using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRIRIX.Business.Dictionary.DataModel.DTO
{
    /// <summary>
    /// XML form of the exchange versions file: the file's highest version and the version held
    /// for each exchange.
    /// </summary>
    [XmlRoot("EXCHANGE_VERSIONS")]
    public class EXCHANGE_VERSIONS
    {
        public EXCHANGE_VERSIONS()
        {
            EXCHANGES = new List<EXCHANGE>();
        }

        [XmlElement("SUMMARY")]
        public SUMMARY SUMMARY { get; set; }

        [XmlArray("EXCHANGES")]
        [XmlArrayItem("EXCHANGE")]
        public List<EXCHANGE> EXCHANGES { get; set; }
    }
}
