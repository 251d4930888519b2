/*
 * Reads a details XML string forward-only and builds an InstrumentBannerInfo from the attributes
 * of the first unborrowable_status element. It returns null for null or empty input, or when no
 * such element appears.
 */
using System.IO;
using System.Xml;

namespace CALRIRIX.Business.InstrumentBannerInfo
{
	static class InstrumentBannerInfoFactory
	{

		private const string UnborrowableStatus = "unborrowable_status";

		public static InstrumentBannerInfo BuildInstrumentInstrumentBannerInfo(string detailsXml)
		{
			if (!string.IsNullOrEmpty(detailsXml))
			{
				XmlTextReader reader = new XmlTextReader(new StringReader(detailsXml));
				reader.WhitespaceHandling = WhitespaceHandling.None;
				// DTDs are skipped, and with no resolver set, external resources are not loaded.
				reader.DtdProcessing = DtdProcessing.Ignore;
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == UnborrowableStatus)
							{
								// A missing attribute comes back as null and passes straight into
								// the constructor.
								string unborrowableElement = reader.GetAttribute("unborrowable");
								string bannerElement = reader.GetAttribute("messageUniverse");
								string epicElement = reader.GetAttribute("epic");

								var bannerInstrument = new InstrumentBannerInfo(epicElement, unborrowableElement, bannerElement);

								return bannerInstrument;
							}
							break;
					}
				}
			}

			return null;
		}

	}

}
