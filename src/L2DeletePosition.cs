/*
 * Builds the text of a request that closes an open position, as tag=value fields separated by
 * \x0001. The constructor copies the position's levels and price, and parses the quantity into
 * VolToUse. Callers may then set Reason, the prices, spreads and VolToUse before reading Order.
 * Order appends stop, limit, trailing, profile and bet-input segments by state, fills the
 * placeholders by string replacement, and ends with heartbeat, account site type and website
 * fields. Unlike the amend class, it sends the side opposite to the position's direction and never
 * clears levels.
 */
using System;
using System.Globalization;
using System.Media;
using System.Windows.Forms;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Order that closes an open position.
    /// </summary>
    public class L2DeletePosition : L2Order, IL2Position
    {
        /// <summary>
        /// Differs from the amend template: it has REASON, ORDER_TYPE and IS_IG_USER placeholders
        /// and no &lt;PRICE&gt; placeholder. USERNAME, TRANSACTION_TIME, SENDING_TIME, CLORDID and
        /// MASTER_ACCOUNT stay unfilled by Order.
        /// </summary>
        private readonly string _templateMessage = ("20043=<L_SPREAD>\x000120042=<L2_CONTROLLED_RISK>\x000120041=0\x000120038=<STRATEGYDESC>\x000130008=<MARKET_COMMODITY>" +
            "\x000177=1\x000176=XCON_TRADING\x0001167=L2_XCON\x000165=POS\x000163=4\x000110038=<USERNAME>\x000160=<TRANSACTION_TIME>\x0001" +
            "59=3\x000158=<REASON>\x000156=XCON_TRADING\x000155=<SYMBOL>\x000154=<SIDE>\x000152=<SENDING_TIME>\x000119999=transactional" +
            "\x000149=<USERNAME>\x000119998=<USERNAME>\x000148=<SYMBOL>\x000144=\x000140=<ORDER_TYPE>\x000138=<ORDER_QUANTITY>\x0001133=<ASK_PRICE>" +
            "\x000137=<ORDER_ID>\x0001132=<BID_PRICE>\x000135=D\x000122=4\x000121=1\x0001207=L2_XCON\x000110085=<IS_IG_USER>\x000115=<ORDER_CURRENCY>" +
            "\x0001109=<USERNAME>\x0001107=<INSTRUMENT_NAME>\x000111=<CLORDID>\x00011=<MASTER_ACCOUNT>\x0001");

        private readonly string _templateStop = "20045=<STOP_LEVEL>\x0001";
        private readonly string _templateLimit = "20044=<LIMIT_LEVEL>\x0001";
        private readonly string _templateTrailingStop = "31000=<TRAILING_STOP_DISTANCE>\x000131001=<TRAILING_STOP_INC>" +
            "\x000131004=<ORDER_LEVEL>\x0001";
        private readonly string _templateProfile = ("78=\x0001\x000280=100\x000179=<SUB_ACCOUNT>\x0001\x0004\x000320017=<SUB_ACCOUNT>\x0001");
        private readonly string _templateBetInputAccountID = ("31006=<BETINPUT_AC>\x0001");

        private readonly string _templateHeartBeat = string.Format("{0}=<HEARTBEAT>\x0001", Convert.ToInt32(FixTag.TwxHeartbeatTimestamp));
        private readonly string _templateAccountSiteType = string.Format("{0}=<ACCOUNT_SITETYPE>\x0001", Convert.ToInt32(FixTag.TwxAccountSiteType));
        private readonly string _templateWebSiteId = string.Format("{0}=<WEBSITE>\x0001", Convert.ToInt32(FixTag.TwxWebsite));
        private OpenPositionDefinition _Position;
        private String _limitLevel;
        private String _stopLevel;
        private bool _guaranteedStop;
        private bool _trailingStop;
        private String _trailingStep;
        private String _trailingDistance;
        private String _bidPx;
        private String _askPx;
        private String _price;
        private String _controlledRiskSpread;
        private String _publishedSpread;

        public FieldChangedDelegate OnBidChanged;
        public FieldChangedDelegate OnAskChanged;

        private String _reason;
        /// <summary>
        /// Starts at 0 until Init sets it from the position quantity; Order writes it as the order
        /// quantity.
        /// </summary>
        private decimal _volToUse = 0;

        private String _accountType;

        private Currency _currency;

        protected L2DeletePosition(IL2OrderManager orderMan, OpenPositionDefinition pos, 
            IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService) 
            : base(orderMan, userManager, instrumentDefinitionService)
        {
            _Position = pos;
            Init();
        }
        /// <summary>
        /// Each call reloads every level and VolToUse from the position, overwriting values a
        /// caller has set.
        /// </summary>
        protected void Init()
        {
            double limitPrice = 0;

            double.TryParse(_Position.LimitPrice, out limitPrice);

            double price = 0;

            double.TryParse(_Position.Price, out price);

            double stopPrice = 0;
            double.TryParse(_Position.StopPrice, out stopPrice);

            LimitLevel = _Position.LimitPrice;
            StopLevel = _Position.StopPrice;
            GuaranteedStop = _Position.StopType == "G";
            TrailingStep = _Position.TrailingStopIncrement;
            TrailingDistance = _Position.TrailingStopDistance;
            Price = _Position.Price;

            // Called here inside Init, after the levels are copied, rather than in the
            // constructor.
            PutInstrumentDefinition(_Position.Symbol);

            decimal deletePositionQty = 0;

            // Parsing uses the current culture. Quantity text that does not parse gives 0, while
            // "2.5" gives 2.5.
            decimal.TryParse(_Position.Quantity, out deletePositionQty);

            VolToUse = deletePositionQty;
        }
        #region L2CommonMethods

        /// <summary>
        /// Returns null unless orderDetails is an OpenPositionDefinition.
        /// </summary>
        internal static L2Order CreateInstance(L2OrderManager orderManager, object orderDetails, IUserManager userManager, 
            IInstrumentDefinitionService instrumentDefinitionService)
        {
            OpenPositionDefinition p = orderDetails as OpenPositionDefinition;
            if (p != null)
                return new L2DeletePosition(orderManager, p, userManager, instrumentDefinitionService);

            return null;
        }

        #endregion

        #region L2Positions Interface Impelmentation

        public PositionType PositionType
        {
            get
            {
                return PositionType.Delete;
            }
        }

        public string Account
        {
            get
            {
                return _Position != null ? _Position.Account : string.Empty;
            }
        }

        public string AccountType
        {
            get { return _accountType; }
            set { _accountType = value; }
        }

        public override string Order
        {
            get
            {
                string messageText = _templateMessage;
                decimal limitLevelValue = 0.0m;
                // Unparseable or empty levels count as 0, so their segments are left out. Unlike
                // the amend message, nothing is marked deleted and no field is cleared.
                Decimal.TryParse(_limitLevel, out limitLevelValue);

                decimal limitValue = limitLevelValue;
                decimal stopValue = 0.0m;
                Decimal.TryParse(_stopLevel, out stopValue);

                if (stopValue > 0.0m)
                {
                    messageText += _templateStop;
                }
                if (limitValue > 0.0m)
                {
                    messageText += _templateLimit;
                }
                if (_trailingStop)
                {
                    messageText += _templateTrailingStop;
                }

                // A null account, or the user's own account, adds no profile segment.
                if (_Position.Account != null && _Position.Account != OrderManager.UserAccount)
                {
                    messageText += _templateProfile;
                }

                if (UserManager.IsBetInputUser)
                {
                    messageText += _templateBetInputAccountID;
                }

                // All conditional segments are already appended, so Replace fills every
                // occurrence, including those inside the segments.
                messageText = messageText.Replace("<ORDER_ID>", _Position.GetPrimaryKey());
                messageText = messageText.Replace("<ORDER_TYPE>", "UX");
                // A null Reason removes the placeholder and leaves an empty field.
                messageText = messageText.Replace("<REASON>", _reason);
                messageText = messageText.Replace("<LIMIT_LEVEL>", LimitLevel);
                messageText = messageText.Replace("<STOP_LEVEL>", StopLevel);
                messageText = messageText.Replace("<INSTRUMENT_NAME>", _Position.Name);
                if (Instrument != null)
                {
                    messageText = messageText.Replace("<STRATEGYDESC>", Instrument.StrategyDescription);
                }
                else
                {
                    messageText = messageText.Replace("<STRATEGYDESC>", "####" +
                        _Position.Prompt.TrimStart(' ') + "#" + _Position.DealType);
                }
                // The side is inverted relative to the amend message: bDirection true sends 2 and
                // false sends 1.
                messageText = messageText.Replace("<SIDE>", (!_Position.bDirection) ? "1" : "2");
                // This reads the position's StopType directly, while the spread two lines below
                // follows the settable GuaranteedStop, so the two can differ once GuaranteedStop
                // is changed.
                messageText = messageText.Replace("<L2_CONTROLLED_RISK>", _Position.StopType == "G" ? "1" : "0");
                messageText = messageText.Replace("<ORDER_CURRENCY>", _Position.OrderCurrencyName);
                messageText = messageText.Replace("<MARKET_COMMODITY>", _Position.MarketCommodity);
                // The invariant culture keeps a dot separator, so 2.5 is written as "2.5".
                messageText = messageText.Replace("<ORDER_QUANTITY>", Convert.ToString(VolToUse, CultureInfo.InvariantCulture));
                messageText = messageText.Replace("<SUB_ACCOUNT>", _Position.Account);
                messageText = messageText.Replace("<L_SPREAD>", GuaranteedStop ? _controlledRiskSpread : _publishedSpread);
                messageText = messageText.Replace("<IS_IG_USER>", OrderManager.IGUser ? "1" : "0");
                messageText = messageText.Replace("<SYMBOL>", _Position.Symbol);


                if (TrailingStop)
                {
                    messageText = messageText.Replace("<TRAILING_STOP_DISTANCE>", TrailingDistance);
                    messageText = messageText.Replace("<TRAILING_STOP_INC>", TrailingStep);
                    messageText = messageText.Replace("<ORDER_LEVEL>", Price);
                }

                decimal positionPrice = 0;
                Decimal.TryParse(Price, out positionPrice);

                // This test uses UserManager.IGUser, not the OrderManager flag used for
                // IS_IG_USER. With a nonzero, parsable Price, that price replaces one side. For
                // example, bDirection true with Price "105.5" and AskPx "106" sends bid 105.5 and
                // ask 106, while bDirection false sends bid BidPx and ask Price. Otherwise both
                // live prices are sent.
                if (UserManager.IGUser && !string.IsNullOrEmpty(Price) && positionPrice != decimal.Zero)
                {
                    messageText = messageText.Replace("<BID_PRICE>", (!_Position.bDirection) ? BidPx : Price);
                    messageText = messageText.Replace("<ASK_PRICE>", (_Position.bDirection) ? AskPx : Price);
                }
                else
                {
                    messageText = messageText.Replace("<BID_PRICE>", BidPx);
                    messageText = messageText.Replace("<ASK_PRICE>", AskPx);
                }

                // Only bet-input users get the account segment, so only they have this
                // placeholder.
                if (UserManager.IsBetInputUser)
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
                    messageText += _templateAccountSiteType;
                    messageText = messageText.Replace("<ACCOUNT_SITETYPE>", _accountType);
                }

                if (WebSiteId != null)
                {
                    messageText += _templateWebSiteId;
                    messageText = messageText.Replace("<WEBSITE>", WebSiteId);
                }

                return messageText;
            }
        }

        internal override string Server
        {
            get
            {
                return UserManager.TradingServerName;
            }
        }

        public decimal Quantity
        {
            get
            {
                return Pricing.Common.Utils.GetDecimal(_Position.Quantity);
            }
        }

        public String Name
        {
            get { return _Position.Name; }
        }

        public string OrderNumber
        {
            get
            {
                return _Position.GetPrimaryKey();
            }
        }

        public override bool IsShare
        {
            get
            {
                return _Position.IsShare;
            }
        }

        #endregion

        #region Vid-Specific Implementation

        /// <summary>
        /// Order sends this value, not Quantity, as the order quantity. Init sets it from the
        /// position, and callers can change it afterwards.
        /// </summary>
        public decimal VolToUse
        {
            get
            {
                return _volToUse;
            }
            set
            {
                _volToUse = value;
            }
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
        /// Text that does not parse leaves TrailingStop as it was. For example, "5" sets it true
        /// and "0" sets it false.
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

                double distance;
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
        /// Filled into REASON by Order. It stays null unless set.
        /// </summary>
        public String Reason
        {
            get
            {
                return _reason;
            }
            set
            {
                _reason = value;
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

        #endregion

        /// <summary>
        /// Builds the message afresh on every read, with a new heartbeat timestamp.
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

        /// <summary>
        /// Does nothing; Init in the constructor already holds the setup.
        /// </summary>
        public override void InitialiseOrder()
        {
        }

        public string WebSiteId { get; set; }

        #region Nested type: FieldChangedDelegate

        public delegate void FieldChangedDelegate(String newValue);

        #endregion
    }
}
