/*
 * Describes the XML of a location response: a MelteRixMappings root holding account elements with
 * accountId, melteRixId and error attributes. Parses one response string into it. A parse failure
 * is logged and leaves Data null, after which AccountMappings and FindLocation both return null.
 */
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class MelteRixMap
    {
        [XmlAttribute("accountId")]
        public string Account;

        [XmlAttribute ("melteRixId")]
        public string Company;

        [XmlAttribute("error")]
        public string Error;
    }

    /// <summary>
    /// The class name matches the config section, but this XML root is the location response
    /// message, MelteRixMappings.
    /// </summary>
    [
        XmlRoot("MelteRixMappings", IsNullable = false, Namespace = "")
    ]
    public class CRDepositCorrectionTable
    {
        [XmlElement("account")]
        public List<MelteRixMap> AccountList;
    }

    internal class AccountLocationsParser
    {
        public readonly CRDepositCorrectionTable Data;
        /// <summary>
        /// Built once in the static initializer and reused by every parser instance.
        /// </summary>
        private static readonly XmlSerializer Deserializer = new XmlSerializer(typeof(CRDepositCorrectionTable));

        public AccountLocationsParser(string xml)
        {
            try
            {
                Data = Deserializer.Deserialize(new StringReader(xml)) as CRDepositCorrectionTable;
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to parse Account location message with error " + ex.ToString() + " message is " + xml);
                Data = null;
            }
        }

        /// <summary>
        /// Gets the account to company mappings
        /// </summary>
        public List<MelteRixMap> AccountMappings
        {
            get
            {
                // Null when parsing failed, so callers must check before iterating.
                if (Data == null) return null;
                return Data.AccountList;
            }
        }


        /// <summary>
        /// Returns the Company of the first entry whose Account matches exactly (ordinal,
        /// case-sensitive), or null when there is no match or no data. For example, account "AB1"
        /// with an entry accountId="AB1" melteRixId="LON" gives "LON".
        /// </summary>
        public string FindLocation(string account)
        {
            string location = null;
            if (Data != null && Data.AccountList != null && Data.AccountList.Count > 0)
            {
                foreach(var elem in Data.AccountList )
                {
                    if (elem.Account == account)
                    {
                        location = elem.Company;
                        break;
                    }
                }
            }
            return location;
        }
    }

}
