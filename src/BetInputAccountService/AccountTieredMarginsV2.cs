using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.BetInputAccountService
{
    /// <summary>
    /// The margins for an account/ instrument combination.
    /// </summary>
    public sealed class AccountTieredMarginsV2
    {
        #region Private Members

        private string _epic;
        private string _currency;
        private string _slippageFactor;
        private MarginUnit _slippageFactorType;
        private string _account;
        private readonly List<Band> _bands = new List<Band>();

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public AccountTieredMarginsV2(string account, string detailsXML)
        {
            _account = account;
            ParseXMLString(detailsXML);

        }

        #region Private Methods

        /// <summary>
        /// Parses the data into the relevant properties.
        /// </summary>
        private void ParseXMLString(string detailsXML)
        {
            // Null or empty XML leaves every field unset and the band list empty, so DepositFactor
            // returns an empty string and the unit properties return their enum defaults.
            if (!string.IsNullOrEmpty(detailsXML))
            {
                using (var xmlReader = new XmlTextReader(new StringReader(detailsXML)))
                {
                    // Whitespace nodes are skipped so that only elements reach the switch; other
                    // non-element nodes are dropped by the NodeType check below.
                    xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType != XmlNodeType.Element) continue;

                        switch (xmlReader.Name)
                        {
                            case "tiered_margins": break;
                            // If several margin elements appear, each overwrites the epic,
                            // currency and slippage fields, so the last one wins.
                            case "margin":
                                {
                                    _epic = xmlReader.GetAttribute("epic");
                                    _currency = xmlReader.GetAttribute("currency");
                                    _slippageFactor = xmlReader.GetAttribute("slippage_factor");
                                    var sfTypeString = xmlReader.GetAttribute("slippage_factor_type");
                                    // A missing slippage_factor_type attribute leaves the enum at
                                    // its default value. An unknown name makes Enum.Parse throw
                                    // out of the constructor.
                                    if (sfTypeString != null)
                                    {
                                        // The attribute is upper-cased before parsing, so
                                        // "percentage" and "PERCENTAGE" give the same value,
                                        // provided the MarginUnit members are upper-case.
                                        _slippageFactorType = (MarginUnit)Enum.Parse(typeof(MarginUnit), sfTypeString.ToUpper());
                                    }

                                    break;
                                }
                            case "band":
                                {
                                    // Band limits and the factor are kept as raw attribute
                                    // strings, and any of them may be null when the attribute is
                                    // absent. Callers do their own numeric parsing.
                                    var band = new Band
                                                     {
                                                         MarginFactor = xmlReader.GetAttribute("marginFactor"),
                                                         MaxSize = xmlReader.GetAttribute("maxSize"),
                                                         MinSize = xmlReader.GetAttribute("minSize")
                                                     };
                                    var marginFactorUnit = xmlReader.GetAttribute("marginFactorUnit");
                                    if (marginFactorUnit != null)
                                    {
                                        band.MarginFactorUnit = (MarginUnit)Enum.Parse(typeof(MarginUnit), marginFactorUnit.ToUpper());
                                    }
                                    // Bands stay in document order. DepositFactor and
                                    // DepositFactorType depend on this because they read the first
                                    // band.
                                    _bands.Add(band);
                                    break;
                                }
                            // Unknown elements are logged and parsing carries on, so a message
                            // with extra content still yields whatever margins it does contain.
                            default: Logger.LogError("ParseXMLStringV2 unknown xml element: " + xmlReader.Name); break;
                        }
                    }
                }
            }
        }
        #endregion Private Methods
        #region Public Properties

        /// <summary>
        /// The currency (in ISO form) of the margins, if you pass a size in base units you need to scale this by the Scaling Factor.
        /// </summary>
        public string Currency
        {
            get { return _currency; }
        }

        /// <summary>
        /// The underlying (eg DFB or forwards) epic represented by these margins.
        /// </summary>
        public string Epic
        {
            get { return _epic; }
        }

        /// <summary>
        /// The amount of slippage allowed.
        /// </summary>
        public string SlippageFactor
        {
            get { return _slippageFactor; }
        }

        /// <summary>
        /// The unit for the slippage.
        /// </summary>
        public MarginUnit SlippageFactorType
        {
            get { return _slippageFactorType; }
        }

        /// <summary>
        /// The account to which these margins refer.
        /// </summary>
        public string Account
        {
            get { return _account; }
        }

        /// <summary>
        /// All the margin bands which apply to this instrument.
        /// </summary>
        public List<Band> Bands
        {
            // The live list is returned, so callers that change it change this object's bands and
            // its deposit factor.
            get { return _bands; }
        }

        /// <summary>
        /// Returns the Deposit Factor (more commonly known as 'margin' like on the dealing ticket).
        /// Empty if this data does not exist.
        /// </summary>
        public string DepositFactor
        {
            // The deposit factor is taken from the first band only, e.g. bands (0–100 at 5,
            // 100–500 at 10) give "5".
            get { return _bands.Any() ? _bands[0].MarginFactor : string.Empty; }
        }

        /// <summary>
        /// Returns the Deposit Factor Type.
        /// </summary>
        public MarginUnit DepositFactorType
        {
            get { return _bands.Any() ? _bands[0].MarginFactorUnit : default(MarginUnit); }
        }

        #endregion Public Properties
    }
}
