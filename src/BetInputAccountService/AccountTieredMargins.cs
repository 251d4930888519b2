/*
 * Parses an XML string of account margin settings and exposes the values as read-only strings. The
 * constructor hands the XML and a lot size to ParseXMLString, which scans for tiered_margin
 * elements and copies their attributes into the private fields. CalculateMultiplier turns each
 * band multiplier into a per-lot figure scaled by the nes value. All fields are set during
 * construction and only read afterwards through the properties, so an instance does not change
 * once built. Null or empty XML leaves every field null.
 */
#region using
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Globalization;
#endregion

namespace CALRIRIX.Business.BetInputAccountService
{
    /// <summary>
    /// Contains values for account tiered margin values
    /// </summary>
    public sealed class AccountTieredMargins : IAccountTieredMargins
    {
        #region Members
        /// <summary>
        /// Holds the raw nes attribute text, and CalculateMultiplier parses it again for each band,
        /// so it must be set before the band values are computed.
        /// </summary>
        private String _nes;
        /// <summary>
        /// Band multipliers are stored as invariant-culture strings produced by
        /// CalculateMultiplier, not as the raw attribute text.
        /// </summary>
        private String _bandA_Multiplier;
        private String _bandB_Multiplier;
        private String _bandC_Multiplier;
        private String _bandD_Multiplier;
        /// <summary>
        /// Band actions are copied verbatim from the XML attributes, with no parsing or checking.
        /// </summary>
        private String _bandA_Action;
        private String _bandB_Action;
        private String _bandC_Action;
        private String _bandD_Action;
        private String _depositFactor;
        private String _depositFactorType;
        private String _slippageFactor;
        private String _slippageFactorType;
        private String _accountRegCountry;
        private String _CRCorrection;
        private String _account;
        #endregion

        #region Constructors
        /// <summary>
        /// lotSize is only read when a tiered_margin element carries a numeric nes, and it is then
        /// parsed with the invariant culture as the divisor for every band.
        /// </summary>
        public AccountTieredMargins(String detailsXML, String lotSize)
        {
            ParseXMLString(detailsXML, lotSize);
        }
        #endregion

        #region Methods
        private void ParseXMLString(String detailsXML, String lotSize)
        {
            if (string.IsNullOrEmpty(detailsXML) == false)
            {
                // The reader streams the document forward once, and the using block disposes it
                // when parsing ends or an exception escapes.
                using (var reader = new XmlTextReader(new StringReader(detailsXML)))
                {
                    // Dropping whitespace nodes means the loop only sees nodes that carry content.
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read())
                    {   //move through the XML document checking each element name and actioning accordingly.
                        if (reader.NodeType == XmlNodeType.Element)
                        {   // actions should only be attached to element nodes, parent should not (as per working example) 
                            switch (reader.Name)
                            {
                                // If there are several tiered_margin elements, the deposit,
                                // slippage and nes fields follow the last one. The band fields
                                // keep the values from the last element whose nes was numeric.
                                case "tiered_margin":
                                    // fetch values
                                    _depositFactor          = reader.GetAttribute("deposit_factor");
                                    _depositFactorType      = reader.GetAttribute("deposit_factor_type");
                                    _slippageFactor         = reader.GetAttribute("slippage_factor");
                                    _slippageFactorType     = reader.GetAttribute("slippage_factor_type");
                                    _nes                    = reader.GetAttribute("nes");

                                    double resultTest;
                                    // Band values are filled only when nes parses as a number
                                    // under the current culture, and CalculateMultiplier then
                                    // parses it again with the invariant culture. Otherwise the
                                    // band fields keep their previous values, which are null if no
                                    // earlier element set them.
                                    if (double.TryParse(_nes, out resultTest))
                                    {
                                        _bandA_Multiplier   = CalculateMultiplier(reader.GetAttribute("band_a_nes_multiplier"), lotSize);
                                        _bandB_Multiplier   = CalculateMultiplier(reader.GetAttribute("band_b_nes_multiplier"), lotSize);
                                        _bandC_Multiplier   = CalculateMultiplier(reader.GetAttribute("band_c_nes_multiplier"), lotSize);
                                        _bandD_Multiplier   = CalculateMultiplier(reader.GetAttribute("band_d_nes_multiplier"), lotSize);
                                        _bandA_Action       = reader.GetAttribute("band_a_action");
                                        _bandB_Action       = reader.GetAttribute("band_b_action");
                                        _bandC_Action       = reader.GetAttribute("band_c_action");
                                        _bandD_Action       = reader.GetAttribute("band_d_action");
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes multiplier / lotSize * nes and returns it as an invariant-culture string. For
        /// example, multiplier 2, lot size 100 and nes 5000 give 2 / 100 * 5000 = 100, returned as
        /// "100". A missing or non-numeric multiplier skips the calculation and yields "0".
        /// </summary>
        private String CalculateMultiplier(String multiplier, String lotSize)
        {
            double test;
            double result = 0;
            // NumberStyles.Any with the invariant culture accepts signs, thousands separators and
            // exponents, and takes a dot as the decimal point.
            if (double.TryParse(multiplier, NumberStyles.Any, CultureInfo.InvariantCulture, out test) == true)
            {
                result = ((test / double.Parse(lotSize, CultureInfo.InvariantCulture)) * double.Parse(_nes, CultureInfo.InvariantCulture));
            }
            // Formatting with the invariant culture keeps a dot as the decimal separator whatever
            // the machine's locale.
            return result.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Properties
        public enum DepositFactorTypeEnum
        {
            pct
        }

        /// <summary>
        /// Returns the nes text exactly as read from the XML, not the parsed number.
        /// </summary>
        public String Nes
        {
            get
            {
                return _nes;
            }
        }

        public String BandA_Multiplier
        {
            get
            {
                return _bandA_Multiplier;
            }
        }

        public String BandB_Multiplier
        {
            get
            {
                return _bandB_Multiplier;
            }
        }

        public String BandC_Multiplier
        {
            get
            {
                return _bandC_Multiplier;
            }
        }

        public String BandD_Multiplier
        {
            get
            {
                return _bandD_Multiplier;
            }
        }

        public String BandA_Action
        {
            get
            {
                return _bandA_Action;
            }
        }

        public String BandB_Action
        {
            get
            {
                return _bandB_Action;
            }
        }

        public String BandC_Action
        {
            get
            {
                return _bandC_Action;
            }
        }

        public String BandD_Action
        {
            get
            {
                return _bandD_Action;
            }
        }

        /// <summary>
        /// Returned as the raw deposit_factor attribute, unparsed, and null when the attribute is
        /// missing.
        /// </summary>
        public String DepositFactor
        {
            get
            {
                return _depositFactor;
            }
        }

        public String DepositFactorType
        {
            get
            {
                return _depositFactorType;
            }
        }

        public String SlippageFactor
        {
            get
            {
                return _slippageFactor;
            }
        }

        /// <summary>
        /// Like the slippage factor, this is the raw attribute string, or null when the attribute
        /// is absent.
        /// </summary>
        public String SlippageFactorType
        {
            get
            {
                return _slippageFactorType;
            }
        }

        public String AccountRegCountry
        {
            get
            {
                return _accountRegCountry;
            }
        }

        public String CRCorrection
        {
            get
            {
                return _CRCorrection;
            }
        }

        public String Account
        {
            get
            {
                return _account;
            }
        }
        #endregion
    }
}
