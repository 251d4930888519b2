using System.Xml.Serialization;

namespace CALRIRIX.Business.Dictionary.DataModel.DTO
{
    /// <summary>
    /// XML form of the highest hierarchy data version held in the hierarchy file.
    /// </summary>
    public class SUMMARY
    {
        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public SUMMARY()
        {
        }

        public SUMMARY(long version)
        {
            VERSION = version;
        }

        [XmlAttribute("VERSION")]
        public long VERSION { get; set; }
    }
}
