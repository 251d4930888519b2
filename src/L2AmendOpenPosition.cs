/*
 * Builds the text of an amend request for an open position, as tag=value fields separated by
 * \x0001. The constructor copies the position's limit, stop, trailing, price and currency values
 * into settable properties. Callers then adjust those properties, the bid and ask prices and the
 * spreads, and read Order. Order starts from a fixed template, appends optional segments according
 * to the current state, and fills the placeholders by string replacement. It then appends
 * heartbeat, account type, website and size unit fields. Reading Order can clear the stop and
 * limit levels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Summary description for L2AmendOpenPosition.
    /// </summary>
    public class L2AmendOpenPosition : L2Order, IL2AmendOpenPosition
    {
        private readonly IOpenPositionDefinition _Position;
        private String _limitLevel;
        private String _stopLevel;
        private bool _guaranteedStop;
        private bool _trailingStop;
        private String _trailingStep;
        private String _trailingDistance;
        private String _bidPx;
        private String _askPx;
        private String _price;
        private MarketStatus _marketStatus;
        private String _controlledRiskSpread;
        private String _publishedSpread;
        private String _accountType;

        /// <summary>
        /// Angle-bracket placeholders are filled by Order, except USERNAME, TRANSACTION_TIME,
        /// SENDING_TIME, CLORDID and MASTER_ACCOUNT, which Order leaves in the returned text.
        /// </summary>
        private readonly string _templateMessage = ("20043=<L_SPREAD>\x000120042=<L2_CONTROLLED_RISK>\x000120041=0" +
            "\x000120038=<STRATEGYDESC>\x000130009=\x000130008=<MARKET_COMMODITY>" +
            "\x000177=0\x000176=XCON_TRADING\x0001167=L2_XCON\x0001" +
            "65=POS\x000163=4\x000110038=<USERNAME>\x000160=<TRANSACTION_TIME>\x000159=3\x000156=XCON_TRADING\x000155=<SYMBOL>" +
            "\x000154=<SIDE>\x000152=<SENDING_TIME>\x000119999=transactional\x000149=<USERNAME>\x000119998=<USERNAME>" +
            "\x000148=<SYMBOL>\x000144=<PRICE>\x000140=SL\x000138=<ORDER_QUANTITY>" +
            "\x0001133=<ASK_PRICE>\x000137=<ORDER_ID>\x0001132=<BID_PRICE>\x000135=D\x000122=4\x000121=1\x0001207=L2_XCON" +
            "\x000115=<ORDER_CURRENCY>\x0001109=<USERNAME>\x0001107=<INSTRUMENT_NAME>\x000111=<CLORDID>" +
            "\x00011=<MASTER_ACCOUNT>\x0001");

        private readonly string _templateStop = "20045=<STOP_LEVEL>\x0001";
        private readonly string _templateLimit = "20044=<LIMIT_LEVEL>\x0001";
        /// <summary>
        /// Order sets both deleted flags to N and switches one to Y only when a level the position
        /// already has is being removed.
        /// </summary>
        private readonly string _templateStopDeleted = "20052=<DELETED>\x0001";
        private readonly string _templateLimitDeleted = "20051=<DELETED>\x0001";
        private readonly string _templateTrailingStop = "31000=<TRAILING_STOP_DISTANCE>\x000131001=<TRAILING_STOP_INC>" +
            "\x000131004=<ORDER_LEVEL>\x0001";
        /// <summary>
        /// Appended only for a position held on an account other than the user's own; both
        /// SUB_ACCOUNT placeholders take the position account.
        /// </summary>
        private readonly string _templateProfile = ("78=\x0001\x000280=100\x000179=<SUB_ACCOUNT>\x0001\x0004\x000320017=<SUB_ACCOUNT>\x0001");
        private readonly string _templateBetInputAccountID = ("31006=<BETINPUT_AC>\x0001");

        /// <summary>
        /// The tag numbers come from the FixTag enum as integers and are fixed when the object is
        /// built.
        /// </summary>
        private readonly string _templateHeartBeat = string.Format("{0}=<HEARTBEAT>\x0001", Convert.ToInt32(FixTag.TwxHeartbeatTimestamp));
        private readonly string _templateAccountType = string.Format("{0}=<ACCOUNT_TYPE>\x0001", Convert.ToInt32(FixTag.TwxAccountSiteType));
        private readonly string _templateWebsiteId = string.Format("{0}=<WEBSITE>\x0001", Convert.ToInt32(FixTag.TwxWebsite));

        /// <summary>
        /// Invoked by the BidPx and AskPx setters with the new value.
        /// </summary>
        public FieldChangedDelegate OnBidChanged;
        public FieldChangedDelegate OnAskChanged;

        private Currency _currency;

        /// <summary>
        /// Init copies the position's levels first. PutInstrumentDefinition then receives the
        /// position symbol, and Order later reads Instrument to choose the strategy description.
        /// </summary>
        protected L2AmendOpenPosition(IL2OrderManager orderManager, IOpenPositionDefinition pos, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService) : base(orderManager, userManager, instrumentDefinitionService)
        {
            _Position = pos;
            Init();
            PutInstrumentDefinition(_Position.Symbol);
        }
        private void Init()
        {
            double limitPrice = 0;

            double.TryParse(_Position.LimitPrice, out limitPrice);

            double price = 0;
            double.TryParse(_Position.Price, out price);

            double stopPrice = 0;
            double.TryParse(_Position.StopPrice, out stopPrice);

            LimitLevel = _Position.LimitPrice;
            StopLevel = _Position.StopPrice;
            // True only when StopType is exactly "G". This drives ControlledRisk and the spread
            // choice in Order.
            GuaranteedStop = _Position.StopType == "G";
            TrailingStep = _Position.TrailingStopIncrement;
            // The TrailingDistance setter also sets TrailingStop when the text parses, so a
            // position distance of "10" turns the trailing segment on.
            TrailingDistance = _Position.TrailingStopDistance;
            Price = _Position.Price;

            Currency = _Position.Currency;
        }

        /// <summary>
        /// Public entry point, because the constructor is protected.
        /// </summary>
        public static IL2AmendOpenPosition CreateInstance(IL2OrderManager orderManager, IOpenPositionDefinition pos, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            return new L2AmendOpenPosition(orderManager, pos, userManager, instrumentDefinitionService);
        }

        /// <summary>
        /// Derived from GuaranteedStop, so setting GuaranteedStop changes both this flag and the
        /// spread that Order sends.
        /// </summary>
        public string ControlledRisk
        {
            get { return GuaranteedStop ? "1" : "0"; }
        }
        public string Prompt
        {
            get { return _Position.Prompt; }
        }

        public string PositionCurrency
        {
            get { return _Position.OrderCurrencyName; }
        }
        public string DealType
        {
            get { return _Position.DealType; }
        }
        public IOpenPositionDefinition Position
        {
            get { return _Position; }
        }
        public override bool IsShare
        {
            get
            {
                return _Position.IsShare;
            }
        }

        public string AllocQty
        {
            get
            {
                return _Position.Quantity.ToString();
            }
        }

        public string ForceOpen
        {
            get
            {
                return "0";
            }
        }
        /// <summary>
        /// Order does not read TimeInForce or OrdType; the template holds its own literal values,
        /// so changing these properties leaves the message unchanged.
        /// </summary>
        public string TimeInForce
        {
            get
            {
                return "3";
            }
        }
        public string OrdType
        {
            get
            {
                return "SL";
            }
        }

        public StopType StopType
        {
            get
            {
                return _Position.StopTypeEx;
            }
        }
        /// <summary>
        /// When the list is non-empty, Order sends these ids as a repeated group instead of the
        /// single position key.
        /// </summary>
        public List<string> TALSANIAPositionIds { get; set; }

        public override string Order
        {
            get
            {
                string messageText = _templateMessage;
                decimal limitValue;
                // A failed parse, including a null or empty level, leaves 0, which counts as no
                // level. Parsing uses the current culture.
                Decimal.TryParse(_limitLevel, out limitValue);
                decimal stopValue;
                Decimal.TryParse(_stopLevel, out stopValue);

                var stopDeleted = _templateStopDeleted.Replace("<DELETED>", "N");
                var limitDeleted = _templateLimitDeleted.Replace("<DELETED>", "N");
                // Example: an unchanged position stop "1.2" parses to 1.2, so the stop segment is
                // added and its deleted flag stays N.
                if (stopValue > 0.0m)
                {
                    messageText += _templateStop;
                }
                else
                {
                    // A level set to 0 or empty while the position still has a stop sends an empty
                    // stop level with the deleted flag Y. _stopLevel is emptied, so StopLevel
                    // returns empty afterwards. The check compares text, so a position stop of
                    // "0.0", or null, also counts as set.
                    if (_Position.StopPrice != "0")
                    {
                        messageText += _templateStop;
                        stopDeleted = _templateStopDeleted.Replace("<DELETED>", "Y");
                        _stopLevel = String.Empty;
                    }
                }
                if (limitValue > 0.0m)
                {
                    messageText += _templateLimit;
                }
                else
                {
                    // Same rule as for the stop, applied to the limit and its deleted flag.
                    if (_Position.LimitPrice != "0")
                    {
                        messageText += _templateLimit;
                        limitDeleted = _templateLimitDeleted.Replace("<DELETED>", "Y");
                        _limitLevel = String.Empty;
                    }
                }

                // Both flags are appended on every read, whether or not a level segment was added.
                messageText += stopDeleted;
                messageText += limitDeleted;

                if (_trailingStop)
                {
                    messageText += _templateTrailingStop;
                }

                // A null account, or one equal to OrderManager.UserAccount, skips this segment, so
                // there is no SUB_ACCOUNT placeholder to fill.
                if (_Position.Account != null && _Position.Account != OrderManager.UserAccount)
                {
                    messageText += _templateProfile;
                }

                if (UserManager.IsBetInputUser)
                {
                    messageText += _templateBetInputAccountID;
                }

                if (TALSANIAPositionIds != null && TALSANIAPositionIds.Count > 0)
                {
                    // The search text includes the leading separator, so the whole field
                    // disappears and its neighbours stay separated by a single \x0001.
                    messageText = messageText.Replace("\x000137=<ORDER_ID>", string.Empty);
                    var orderIdsMessage = new FixMessage();
                    SetTALSANIAPositionsIds(ref orderIdsMessage);
                    // The id group is appended at the end of the text rather than where ORDER_ID
                    // stood.
                    messageText += orderIdsMessage.ToString();
                }
                else
                    messageText = messageText.Replace("<ORDER_ID>", _Position.GetPrimaryKey());
                // All conditional segments are already appended at this point, so string.Replace
                // fills every occurrence, including those inside the segments. A null value
                // removes the placeholder and leaves an empty field.
                messageText = messageText.Replace("<LIMIT_LEVEL>", LimitLevel);
                messageText = messageText.Replace("<STOP_LEVEL>", StopLevel);
                messageText = messageText.Replace("<INSTRUMENT_NAME>", _Position.Name);
                messageText = messageText.Replace("<INSTRUMENT_NAME>", _Position.Name);
                // Without an instrument, the description is built from the position. For example,
                // Prompt " ABC" and DealType "DT" give "####ABC#DT".
                if (Instrument != null)
                {
                    messageText = messageText.Replace("<STRATEGYDESC>", Instrument.StrategyDescription);
                }
                else
                {
                    messageText = messageText.Replace("<STRATEGYDESC>", "####" +
                        Prompt.TrimStart(' ') + "#" + DealType);
                }
                messageText = messageText.Replace("<SIDE>", _Position.bDirection ? "1" : "2");
                messageText = messageText.Replace("<L2_CONTROLLED_RISK>", ControlledRisk);
                messageText = messageText.Replace("<ORDER_CURRENCY>", PositionCurrency);
                messageText = messageText.Replace("<MARKET_COMMODITY>", _Position.MarketCommodity);
                messageText = messageText.Replace("<ORDER_QUANTITY>", _Position.Quantity);
                messageText = messageText.Replace("<SUB_ACCOUNT>", _Position.Account);
                // The controlled-risk spread is used only with a guaranteed stop, and the
                // published spread otherwise. Either one may be null, which empties the field.
                messageText = messageText.Replace("<L_SPREAD>", GuaranteedStop ? _controlledRiskSpread : _publishedSpread);
                messageText = messageText.Replace("<IS_IG_USER>", OrderManager.IGUser ? "1" : "0");
                messageText = messageText.Replace("<SYMBOL>", _Position.Symbol);


                // These placeholders exist only when the trailing segment was appended above,
                // since both places test the same flag.
                if (TrailingStop)
                {
                    messageText = messageText.Replace("<TRAILING_STOP_DISTANCE>", TrailingDistance);
                    messageText = messageText.Replace("<TRAILING_STOP_INC>", TrailingStep);
                    messageText = messageText.Replace("<ORDER_LEVEL>", Price);
                }
                // Price fills <PRICE> whether or not a trailing stop is set.
                messageText = messageText.Replace("<PRICE>", Price);



                if (_Position.IsShare)
                {
                    messageText = messageText.Replace("<BID_PRICE>", BidPx);
                    messageText = messageText.Replace("<ASK_PRICE>", AskPx);
                }
                else
                {
                    messageText = messageText.Replace("<BID_PRICE>", BidPx);
                    messageText = messageText.Replace("<ASK_PRICE>", AskPx);
                }

                // Dordalix users are checked here as well, but the account segment is only
                // appended for bet-input users. Otherwise the placeholder isn't present and this
                // Replace has no effect.
                if (UserManager.IsBetInputUser || UserManager.IsBrightpoolUser)
                {
                    messageText = messageText.Replace("<BETINPUT_AC>", BetInputUser);
                }


                // Whole seconds since the Unix epoch in UTC, written with the invariant culture.
                var epoch = (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

                if (epoch > 0)
                {
                    messageText += _templateHeartBeat;
                    messageText = messageText.Replace("<HEARTBEAT>", epoch.ToString(CultureInfo.InvariantCulture));
                }

                // This segment and the website segment come after the main replacement pass, so
                // each is appended and filled at once, and only when its value is not null.
                if (_accountType != null)
                {
                    messageText += _templateAccountType;
                    messageText = messageText.Replace("<ACCOUNT_TYPE>", _accountType);
                }

                if (WebSiteId != null)
                {
                    messageText += _templateWebsiteId;
                    messageText = messageText.Replace("<WEBSITE>", WebSiteId);
                }

                var sizeUnitTypeMessage = new FixMessage();

                SetSizeUnitType(sizeUnitTypeMessage);

                var sizeUnitType = sizeUnitTypeMessage[FixTag.SizeUnitType];

                messageText +=
                    $"{(int) FixTag.SizeUnitType}={sizeUnitType}\x0001";

                return messageText;
            }
        }

        /// <summary>
        /// Builds one entry per id, in list order, each holding a single OrderID field, all under
        /// one OrdID group. Order calls it only after checking that the list is non-null and not
        /// empty.
        /// </summary>
        private void SetTALSANIAPositionsIds(ref FixMessage msg)
        {
            var orderIdsFixEntry = new FixComplexEntry(FixTag.OrdID);
            TALSANIAPositionIds.ForEach(p =>
                {
                    var fixSimpleEntry = new FixSimpleEntrySortedDictionary();
                    fixSimpleEntry.Set(FixTag.OrderID, p);
                    orderIdsFixEntry.Add(fixSimpleEntry);
                }
            );

            msg.Set(orderIdsFixEntry);
        }

        /// <summary>
        /// OTC instrument definitions get their unit type from SizeUnitTypeResolver; any other
        /// instrument, or none, uses the base value.
        /// </summary>
        public override SizeUnitType SizeUnitType
        {
            get
            {
                if (Instrument is InstrumentDefinitionOTC instrument)
                {
                    var sizeUnitTypeResolver = new SizeUnitTypeResolver();

                    var sizeUnitType = sizeUnitTypeResolver.Resolve(instrument);

                    return sizeUnitType;
                }

                return base.SizeUnitType;
            }
        }
        #region L2CommonMethods
        internal override string Server
        {
            get
            {
                return UserManager.TradingServerName;
            }
        }
        #endregion

        public PositionType PositionType
        {
            get { return PositionType.Amend; }
        }

        public string Account
        {
            get { return _Position.Account; }
        }

        //SideToUse
        public bool SideBool
        {
            get
            {
                return _Position.bDirection;
            }
        }

        public String LimitLevel
        {
            get
            {
                return _limitLevel;
            }
            set
            {
                _limitLevel = value;
            }
        }

        public String StopLevel
        {
            get
            {
                return _stopLevel;
            }
            set
            {
                _stopLevel = value;
            }
        }

        public bool GuaranteedStop
        {
            get
            {
                return _guaranteedStop;
            }
            set
            {
                _guaranteedStop = value;
            }
        }

        public bool TrailingStop
        {
            get
            {
                return _trailingStop;
            }
            set
            {
                _trailingStop = value;
            }
        }

        /// <summary>
        /// Text that does not parse leaves TrailingStop as it was. For example, "5" sets it true,
        /// "0" sets it false and "" keeps the old value.
        /// </summary>
        public String TrailingDistance
        {
            get
            {
                return _trailingDistance;
            }
            set
            {
                _trailingDistance = value;

                double distance = 0d;
                if (Double.TryParse(value, out distance))
                {
                    TrailingStop = distance > 0;
                }
            }
        }

        public String TrailingStep
        {
            get
            {
                return _trailingStep;
            }
            set
            {
                _trailingStep = value;
            }
        }

        /// <summary>
        /// Subscribers are notified on every set, even when the value is unchanged.
        /// </summary>
        public String BidPx
        {
            get
            {
                return _bidPx;
            }
            set
            {
                _bidPx = value;
                if (OnBidChanged != null)
                {
                    OnBidChanged(_bidPx);
                }
            }
        }

        public String AskPx
        {
            get
            {
                return _askPx;
            }
            set
            {
                _askPx = value;
                if (OnAskChanged != null)
                {
                    OnAskChanged(_askPx);
                }
            }
        }

        public MarketStatus MarketStatus
        {
            get
            {
                return _marketStatus;
            }
            set
            {
                _marketStatus = value;
            }
        }

        public String Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        public Currency Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }

        public String ControlledRiskSpread
        {
            get
            {
                return _controlledRiskSpread;
            }
            set
            {
                _controlledRiskSpread = value;
            }
        }

        public String PublishedSpread
        {
            get
            {
                return _publishedSpread;
            }
            set
            {
                _publishedSpread = value;
            }
        }

        /// <summary>
        /// Falls back to 1 when there is no position.
        /// </summary>
        public decimal ScaleFactor
        {
            get
            {
                if (_Position != null)
                {
                    return _Position.ScaleFactor;
                }

                return 1.0M;
            }
        }

        /// <summary>
        /// Builds the message afresh on every read, with a new heartbeat timestamp and the stop and
        /// limit clearing that Order performs.
        /// </summary>
        public string OrderFixMessage
        {
            get { return Order; }
        }
        public string PositionId
        {
            get
            {
                return _Position != null ? _Position.GetPrimaryKey() : string.Empty;
            }
        }

        #region Nested type: FieldChangedDelegate

        public delegate void FieldChangedDelegate(String newValue);

        #endregion

        public string AccountType
        {
            get { return _accountType; }
            set { _accountType = value; }
        }
        public string WebSiteId { get; set; }

        public override decimal Quantity
        {
            get
            {
                return Pricing.Common.Utils.GetDecimal(_Position.Quantity);
            }
        }

        /// <summary>
        /// Does nothing; the state is already copied from the position in the constructor.
        /// </summary>
        public override void InitialiseOrder()
        {
        }

        /// <summary>
        /// Equals Quantity. The amend message itself takes its quantity from the position's text,
        /// not from this value.
        /// </summary>
        public decimal VolToUse
        {
            get
            {
                var volToUse = Convert.ToDecimal(Quantity);

                return volToUse;
            }
        }
    }
}
