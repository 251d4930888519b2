/*
 * Parses an XML string and builds an InstrumentDistanceRule from the attributes of its first
 * dealing_rules element, returning null when the input is null or empty or has no such element.
 * Attribute values pass through as raw strings, and an attribute that is missing becomes a null
 * property on the rule.
 */
using System.Xml;
using System.IO;

namespace CALRIRIX.Business.InstrumentDistanceRules
{
    /// <summary>
    /// Factory Class for building <see cref="InstrumentDistanceRule"/>'s from related XML descriptors
    /// </summary>
    public class InstrumentDistanceRule_Factory
    {
        /// <summary>
        /// Build an Instrument Distance Rule from a description 
        /// </summary>
        /// <param name="detailsXML">XML Description of the rule</param>
        /// <returns><see cref="InstrumentDistanceRule"/> built from 'detailsXml' description</returns>
        public static InstrumentDistanceRule BuildInstrumentDistanceRule(string detailsXML)
        {
            InstrumentDistanceRule rule;

            if (!string.IsNullOrEmpty(detailsXML))
            {
                // Whitespace nodes are skipped and the resolver is cleared, so external entities
                // and DTDs are not fetched while parsing.
                XmlReader r = new XmlTextReader(new StringReader(detailsXML)) {WhitespaceHandling = WhitespaceHandling.None, XmlResolver = null};

                // Reads forward through every node; malformed XML raises an XmlException from Read
                // that is not caught here.
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        // The element name match is exact and case-sensitive, and the element may
                        // appear at any depth.
                        if (r.Name == @"dealing_rules")
                        {
                            // GetAttribute returns null for an absent attribute, so for
                            // <dealing_rules epic="X" minStopDistance="5"/> the rule gets Epic X,
                            // MinStopDistance 5 and null for the other thirteen values.
                            string minStopDistance = r.GetAttribute(@"minStopDistance");
                            string minCrStopDistance = r.GetAttribute(@"minControlledRiskStopDistance");
                            string extraSpreadCRStop = r.GetAttribute(@"extraSpreadCRStop");
                            string minStepDistance = r.GetAttribute(@"minTrailStopIncrement");
                            string epic = r.GetAttribute(@"epic");
                            string account = r.GetAttribute(@"account");
                            string minDealSize = r.GetAttribute(@"minDealSize");
                            string minCrStopDistanceUnit = r.GetAttribute(@"minControlledRiskStopDistanceUnit");
                            string minStopDistanceUnit = r.GetAttribute(@"minStopDistanceUnit");
                            string minDealSizeUnit = r.GetAttribute(@"minDealSizeUnit");
                            string minStepDistanceUnit = r.GetAttribute(@"minTrailStopIncrementUnit");
                            string normaMarketSize = r.GetAttribute(@"normalMarketSize");
                            string normalMarketSizeUnit = r.GetAttribute(@"normalMarketSizeUnit");
                            string crSpacing = r.GetAttribute(@"crSpacing");
                            string crSpacingUnit = r.GetAttribute(@"crSpacingUnit");
                            rule = new InstrumentDistanceRule(minStopDistance, minCrStopDistance, extraSpreadCRStop, minStepDistance, epic, account, minDealSize, minCrStopDistanceUnit,
                                                              minStopDistanceUnit, minDealSizeUnit, minStepDistanceUnit, normaMarketSize, normalMarketSizeUnit, crSpacing, crSpacingUnit);
                            // Returning here means later dealing_rules elements are ignored.
                            return rule;
                        }
                    }
                }
            }

            return null;
        }
    }
}
