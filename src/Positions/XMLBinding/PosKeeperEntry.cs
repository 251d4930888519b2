using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.ScaleFactor;

namespace CALRIRIX.Business.Positions.XMLBinding
{
    /// <summary>
    /// One PositionKeeper record: an "Op" or "Wk" element of a "Pos" message. Its values live in an
    /// attribute store keyed by name. The XML attributes "A&lt;n&gt;" (n a PositionTag) are stored under
    /// the names of the tag table below; values the client works out (prices, deposits, currencies)
    /// are stored under their own names. Every SetAttribute raises PropertyChanged with the name.
    /// </summary>
    public class PosKeeperEntry : INotifyPropertyChanged
    {
        #region Tag names

        /// <summary>
        /// Attribute name of each PositionTag. STOP_LIMIT_STATUS and STOPLIMIT_STATUS are the same
        /// field under two numbers; the first is written back.
        /// </summary>
        private static readonly KeyValuePair<PositionTag, string>[] TagNames =
        {
            new KeyValuePair<PositionTag, string>(PositionTag.DELETED, "Deleted"),
            new KeyValuePair<PositionTag, string>(PositionTag.ACCOUNT_ID, "Account"),
            new KeyValuePair<PositionTag, string>(PositionTag.BASE_CURRENCY, "BaseCurrencyName"),
            new KeyValuePair<PositionTag, string>(PositionTag.BUSINESS_AREA, "BusinessArea"),
            new KeyValuePair<PositionTag, string>(PositionTag.CFD_TYPE, "CfdType"),
            new KeyValuePair<PositionTag, string>(PositionTag.CONTINGENT_LIMIT, "ContingentLimit"),
            new KeyValuePair<PositionTag, string>(PositionTag.CONTINGENT_STOP, "ContingentStop"),
            new KeyValuePair<PositionTag, string>(PositionTag.CREATED_DATE, "CreatedDate"),
            new KeyValuePair<PositionTag, string>(PositionTag.ORDER_TIME, "CreatedTime"),
            new KeyValuePair<PositionTag, string>(PositionTag.CURRENCY_SYMBOL, "CurrencySymbol"),
            new KeyValuePair<PositionTag, string>(PositionTag.DEAL_ID, "DealID"),
            new KeyValuePair<PositionTag, string>(PositionTag.DEAL_OPEN_DATE, "DealOpenDate"),
            new KeyValuePair<PositionTag, string>(PositionTag.DEPOSIT_AMOUNT, "DepositAmount"),
            new KeyValuePair<PositionTag, string>(PositionTag.DIRECTION, "Direction"),
            new KeyValuePair<PositionTag, string>(PositionTag.DISPLAY_ORDER_LEVEL, "DisplayOrderLevel"),
            new KeyValuePair<PositionTag, string>(PositionTag.DISPLAY_ORDER_SIZE, "DisplayOrderSize"),
            new KeyValuePair<PositionTag, string>(PositionTag.DISPLAY_PROMPT, "DisplayPrompt"),
            new KeyValuePair<PositionTag, string>(PositionTag.EPIC, "EPIC"),
            new KeyValuePair<PositionTag, string>(PositionTag.EXCHANGE_RATE_FID, "ExchangeRateFid"),
            new KeyValuePair<PositionTag, string>(PositionTag.GOOD_UNTIL, "GoodUntil"),
            new KeyValuePair<PositionTag, string>(PositionTag.LOT_SIZE, "LotSize"),
            new KeyValuePair<PositionTag, string>(PositionTag.MARKET_CLIENT_MISMATCH, "MarketClientMismatch"),
            new KeyValuePair<PositionTag, string>(PositionTag.MARKET_COMMODITY, "MarketCommodity"),
            new KeyValuePair<PositionTag, string>(PositionTag.MARKET_FLIPPED_FLAG, "MarketFlippedFlag"),
            new KeyValuePair<PositionTag, string>(PositionTag.MARKET_NAME, "MarketName"),
            new KeyValuePair<PositionTag, string>(PositionTag.MARKET_UNITS, "MarketUnits"),
            new KeyValuePair<PositionTag, string>(PositionTag.NAME, "Name"),
            new KeyValuePair<PositionTag, string>(PositionTag.OPEN_LEVEL, "OpenLevel"),
            new KeyValuePair<PositionTag, string>(PositionTag.OPEN_SIZE, "OpenSize"),
            new KeyValuePair<PositionTag, string>(PositionTag.ORDER_CURRENCY, "OrderCurrencyName"),
            new KeyValuePair<PositionTag, string>(PositionTag.ORDER_LEVEL, "OrderLevel"),
            new KeyValuePair<PositionTag, string>(PositionTag.ORDER_SIZE, "OrderSize"),
            new KeyValuePair<PositionTag, string>(PositionTag.ORDER_TYPE, "OrderType"),
            new KeyValuePair<PositionTag, string>(PositionTag.PRESENTATION_CURRENCY_SYMBOL, "PresentationCurrencySymbol"),
            new KeyValuePair<PositionTag, string>(PositionTag.PRESENTATION_PROMPT, "PresentationPrompt"),
            new KeyValuePair<PositionTag, string>(PositionTag.PRESENTATION_SYMBOL, "PresentationSymbol"),
            new KeyValuePair<PositionTag, string>(PositionTag.PRICE_TYPE, "PriceType"),
            new KeyValuePair<PositionTag, string>(PositionTag.PROMPT, "Prompt"),
            new KeyValuePair<PositionTag, string>(PositionTag.REQUEST_TYPE, "RequestType"),
            new KeyValuePair<PositionTag, string>(PositionTag.CHANNEL, "Channel"),
            new KeyValuePair<PositionTag, string>(PositionTag.SITE_MISMATCH, "SiteMismatch"),
            new KeyValuePair<PositionTag, string>(PositionTag.STOP_LIMIT_STATUS, "StopLimitStatus"),
            new KeyValuePair<PositionTag, string>(PositionTag.STOP_LOSS, "StopLoss"),
            new KeyValuePair<PositionTag, string>(PositionTag.TRANSACTION_TYPE, "TransactionType"),
            new KeyValuePair<PositionTag, string>(PositionTag.WORKING_ORDER_ID, "WorkingOrderID"),
            new KeyValuePair<PositionTag, string>(PositionTag.LIMIT, "Limit"),
            new KeyValuePair<PositionTag, string>(PositionTag.MODIFIED_DATE, "ModifiedDate"),
            new KeyValuePair<PositionTag, string>(PositionTag.LOCALE, "Locale"),
            new KeyValuePair<PositionTag, string>(PositionTag.PRESENTATION_NAME, "PresentationName"),
            new KeyValuePair<PositionTag, string>(PositionTag.PRESENTATION_CREATED_DATE, "PresentationCreatedDate"),
            new KeyValuePair<PositionTag, string>(PositionTag.ATTACHED_ORDER_INDICATOR, "AttachedOrderIndicator"),
            new KeyValuePair<PositionTag, string>(PositionTag.TRAILING_STOP_DISTANCE, "TrailingStopDistance"),
            new KeyValuePair<PositionTag, string>(PositionTag.TRAILING_STOP_INCREMENT, "TrailingStopIncrement"),
            new KeyValuePair<PositionTag, string>(PositionTag.TRAILING_TRIGGER_DISTANCENUMBER, "TrailingTriggerDistance"),
            new KeyValuePair<PositionTag, string>(PositionTag.TRAILING_TRIGGER_INCREMENTNUMBER, "TrailingTriggerIncrement"),
            new KeyValuePair<PositionTag, string>(PositionTag.UNIT, "Unit"),
            new KeyValuePair<PositionTag, string>(PositionTag.STOPLIMIT_STATUS, "StopLimitStatus"),
            new KeyValuePair<PositionTag, string>(PositionTag.IS_DMA, "IsDMA"),
            new KeyValuePair<PositionTag, string>(PositionTag.LOCKING_ORDER_ID, "LockingOrderID"),
            new KeyValuePair<PositionTag, string>(PositionTag.BOOK_COST, "BookCost"),
            new KeyValuePair<PositionTag, string>(PositionTag.LAST_MODIFIED_DATE, "LastModifiedDate"),
            new KeyValuePair<PositionTag, string>(PositionTag.ISIN_CODE, "ISIN"),
            new KeyValuePair<PositionTag, string>(PositionTag.LR_PREMIUM_FACTOR, "LRPremiumFactor"),
            new KeyValuePair<PositionTag, string>(PositionTag.STOP_TYPE, "StopType"),
        };

        private static readonly Dictionary<PositionTag, string> NameOfTag = new Dictionary<PositionTag, string>();
        private static readonly Dictionary<string, PositionTag> TagOfName = new Dictionary<string, PositionTag>();

        static PosKeeperEntry()
        {
            foreach (var pair in TagNames)
            {
                NameOfTag[pair.Key] = pair.Value;
                if (!TagOfName.ContainsKey(pair.Value))
                    TagOfName.Add(pair.Value, pair.Key);
            }
        }

        /// <summary>
        /// "A17" gives "EPIC"; a tag number missing from the table, or any other name, is kept as is.
        /// </summary>
        private static string NameFromXml(string xmlName)
        {
            string name;
            if (IsXmlName(xmlName) &&
                NameOfTag.TryGetValue((PositionTag)int.Parse(xmlName.Substring(1), CultureInfo.InvariantCulture), out name))
                return name;
            return xmlName;
        }

        /// <summary>
        /// True for "A" followed by a tag number.
        /// </summary>
        private static bool IsXmlName(string name)
        {
            int number;
            return name.Length > 1 && name[0] == 'A' &&
                   int.TryParse(name.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }

        #endregion Tag names

        private const string OperationAttribute = "PosKeeperOperation";

        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();
        private readonly IScaleFactorService _scaleFactorService;

        /// <summary>
        /// The deal id; kept in step with the DealID attribute.
        /// </summary>
        protected string _primaryKey;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by the XML serializer, which then fills the attributes through XmlAttributes.
        /// </summary>
        public PosKeeperEntry()
        {
        }

        /// <summary>
        /// Copies every attribute of baseData without raising changes, so the new entry stands in
        /// for it. The order size seen first is kept as the original order size.
        /// </summary>
        public PosKeeperEntry(PosKeeperEntry baseData, IScaleFactorService scaleFactorService)
        {
            _scaleFactorService = scaleFactorService;

            if (baseData != null)
            {
                foreach (var pair in baseData.GetAttributes())
                    StoreAttribute(pair.Key, pair.Value);
            }

            if (!HasAttribute("OriginalOrderSize") && HasAttribute("OrderSize"))
                StoreAttribute("OriginalOrderSize", GetAttribute("OrderSize"));
            if (!HasAttribute("OriginalOrderSizeDisplay") && HasAttribute("DisplayOrderSize"))
                StoreAttribute("OriginalOrderSizeDisplay", GetAttribute("DisplayOrderSize"));
        }

        protected IScaleFactorService ScaleFactorService
        {
            get { return _scaleFactorService; }
        }

        #region XML binding

        /// <summary>
        /// The "A&lt;n&gt;" attributes of the element. Reading gives the stored text values that have
        /// a tag; writing stores each value under its name.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] XmlAttributes
        {
            get
            {
                var doc = new XmlDocument();
                var result = new List<XmlAttribute>();
                foreach (var pair in GetAttributes())
                {
                    PositionTag tag;
                    string text = pair.Value as string;
                    string xmlName;
                    if (text == null)
                        continue;
                    if (TagOfName.TryGetValue(pair.Key, out tag))
                        xmlName = "A" + ((int)tag).ToString(CultureInfo.InvariantCulture);
                    else if (IsXmlName(pair.Key))
                        xmlName = pair.Key;
                    else
                        continue;

                    XmlAttribute attribute = doc.CreateAttribute(xmlName);
                    attribute.Value = text;
                    result.Add(attribute);
                }
                return result.ToArray();
            }
            set
            {
                if (value == null)
                    return;

                foreach (XmlAttribute attribute in value)
                    StoreAttribute(NameFromXml(attribute.Name), attribute.Value);
            }
        }

        #endregion XML binding

        #region Attribute store

        /// <summary>
        /// The stored value as text: null when missing, numbers in the invariant culture.
        /// </summary>
        public string GetAttribute(string name)
        {
            object value = ReadAttribute(name);

            if (value == null)
                return null;

            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>
        /// The stored value as T; text is converted in the invariant culture, and any value reads
        /// as text. A missing value, or text that does not convert, gives default(T).
        /// </summary>
        public T GetAttribute<T>(string name)
        {
            object value = ReadAttribute(name);

            if (value is T)
                return (T)value;

            if (value != null && typeof(T) == typeof(string))
                return (T)(object)GetAttribute(name);

            string text = value as string;
            if (string.IsNullOrEmpty(text))
                return default(T);

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum)
                    return (T)Enum.Parse(target, text, true);

                if (target == typeof(bool))
                    return (T)(object)(text == "1" || text == "Y" || bool.Parse(text));

                return (T)Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentException)
            {
            }

            return default(T);
        }

        public bool HasAttribute(string name)
        {
            return ReadAttribute(name) != null;
        }

        /// <summary>
        /// Stores the value and raises the change, whether or not the value differs.
        /// </summary>
        public void SetAttribute<T>(string name, T value)
        {
            StoreAttribute(name, value);
            OnPropertyChanged(name);
        }

        private object ReadAttribute(string name)
        {
            object value;
            lock (_attributes)
            {
                _attributes.TryGetValue(name, out value);
            }
            return value;
        }

        private void StoreAttribute(string name, object value)
        {
            lock (_attributes)
            {
                _attributes[name] = value;
                if (name == "DealID")
                    _primaryKey = value as string;
            }
        }

        private List<KeyValuePair<string, object>> GetAttributes()
        {
            lock (_attributes)
            {
                return new List<KeyValuePair<string, object>>(_attributes);
            }
        }

        #endregion Attribute store

        #region Life cycle

        /// <summary>
        /// Called once the entry is in its collection. Raises the currency names it holds, so
        /// derived types can map them to currencies.
        /// </summary>
        public virtual void Initialise()
        {
            if (HasAttribute("BaseCurrencyName"))
                OnPropertyChanged("BaseCurrencyName");
            if (HasAttribute("OrderCurrencyName"))
                OnPropertyChanged("OrderCurrencyName");
        }

        /// <summary>
        /// Called when the entry leaves its collection; the base entry holds nothing to release.
        /// </summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// Takes every attribute of entry whose value differs from the stored one, raising a change
        /// for each.
        /// </summary>
        public virtual void Update(PosKeeperEntry entry)
        {
            if (entry == null || ReferenceEquals(entry, this))
                return;

            foreach (var pair in entry.GetAttributes())
            {
                if (!Equals(ReadAttribute(pair.Key), pair.Value))
                    SetAttribute(pair.Key, pair.Value);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Life cycle

        #region Properties

        public string PrimaryKey
        {
            get { return _primaryKey; }
        }

        public string DealID
        {
            get { return GetAttribute("DealID"); }
        }

        [XmlIgnore]
        public string Account
        {
            get { return GetAttribute("Account"); }
            set { SetAttribute("Account", value); }
        }

        public string EPIC
        {
            get { return GetAttribute("EPIC"); }
        }

        /// <summary>
        /// The EPIC: a PositionKeeper record names its instrument only by EPIC.
        /// </summary>
        public string Symbol
        {
            get { return EPIC; }
        }

        /// <summary>
        /// One of PosKeeperConstants. A record with the Deleted flag is a DELETE; an open position
        /// carrying a book cost is a physical holding; otherwise the value set by the reader of the
        /// message ("Op" or "Wk").
        /// </summary>
        [XmlIgnore]
        public string PosKeeperOperation
        {
            get
            {
                if (!string.IsNullOrEmpty(GetAttribute("Deleted")))
                    return PosKeeperConstants.DELETE;

                string operation = GetAttribute(OperationAttribute);
                if (operation == PosKeeperConstants.OPENPOSITION && HasAttribute("BookCost"))
                    return PosKeeperConstants.PHYSICALHOLDING;

                return operation;
            }
            set { SetAttribute(OperationAttribute, value); }
        }

        /// <summary>
        /// "+" for buy, "-" for sell (the descriptions of TradeDirectionSymbol).
        /// </summary>
        public string Direction
        {
            get { return GetAttribute("Direction"); }
        }

        [XmlIgnore]
        public string BaseCurrencyName
        {
            get { return GetAttribute("BaseCurrencyName"); }
            set { SetAttribute("BaseCurrencyName", value); }
        }

        public string OrderCurrencyName
        {
            get { return GetAttribute("OrderCurrencyName"); }
        }

        [XmlIgnore]
        public Currency BaseCurrency
        {
            get { return GetAttribute<Currency>("BaseCurrency"); }
            set { SetAttribute("BaseCurrency", value); }
        }

        [XmlIgnore]
        public Currency OrderCurrency
        {
            get { return GetAttribute<Currency>("OrderCurrency"); }
            set { SetAttribute("OrderCurrency", value); }
        }

        public string TrailingStopDistance
        {
            get { return GetAttribute("TrailingStopDistance"); }
        }

        public string TrailingStopIncrement
        {
            get { return GetAttribute("TrailingStopIncrement"); }
        }

        /// <summary>
        /// The attached order indicator: "OTO" or "OCO" when the order is part of such a pair.
        /// </summary>
        public string TALSANIAPartOfOTOOrOCO
        {
            get { return GetAttribute("AttachedOrderIndicator"); }
        }

        /// <summary>
        /// The order size when the entry was first built; OrderSize follows later updates.
        /// </summary>
        public string OriginalOrderSize
        {
            get { return GetAttribute("OriginalOrderSize"); }
        }

        public string OriginalOrderSizeDisplay
        {
            get { return GetAttribute("OriginalOrderSizeDisplay"); }
        }

        /// <summary>
        /// decimal.MaxValue when there is no opening level.
        /// </summary>
        public decimal OpenLevelDecimal
        {
            get
            {
                decimal level;
                if (decimal.TryParse(GetAttribute("OpenLevel"), NumberStyles.Float, CultureInfo.InvariantCulture, out level))
                    return level;
                return decimal.MaxValue;
            }
        }

        /// <summary>
        /// The knockout level as text; no PositionTag carries it, so it is set by the client when known.
        /// </summary>
        public string DisplayKnockoutLevel
        {
            get { return GetAttribute("KnockoutLevel"); }
        }

        #endregion Properties
    }
}
