/*
 * Builds and sends a FIX new-order message for an existing open position. The constructor copies
 * the position's levels, stop type, trailing values and price into properties through
 * InitialiseOrder, then loads the instrument by symbol. Reading Order fills a fixed template by
 * text replacement, appends optional segments for stop, limit, trailing stop, sub-account profile,
 * bet-input account, heartbeat time and account site type, and ends with a bet-split group.
 * PlaceOrderWithOptionalOrderId reads Order, runs PrivateProcessOrder on it and sends it through a
 * SplitOrderManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.BetSplits;

namespace CALRIRIX.Business
{
    public class L2Order_Split : L2Order_Fix
    {
        public delegate void FieldChangedDelegate(string newValue);
        
        /// <summary>
        /// The position the order is built from; Order reads many fields from it directly on every
        /// read, so those fields are not frozen at construction.
        /// </summary>
        private readonly OpenPositionDefinition _position;

        private string _limitLevel;
        private string _stopLevel;
        private bool _guaranteedStop;
        private bool _trailingStop;
        private bool _isBetInputUser;
        private string _trailingStep;
        private string _trailingDistance;

        private string _bidPx;
        private string _askPx;
        private string _price;

        private string _controlledRiskSpread;
        private string _publishedSpread;

        private List<BetSplit> _betSplits;
        public FieldChangedDelegate OnBidChanged;
        public FieldChangedDelegate OnAskChanged;             

        private bool _crsOverride;


        /// <summary>
        /// Main template of SOH-delimited tag=value pairs whose angle-bracket placeholders Order
        /// replaces; the stop, limit, trailing, profile and bet-input segments below are appended
        /// before the replacements run, so the same pass fills them.
        /// </summary>
        private readonly string _templateMessage = "20043=<L_SPREAD>\u000120042=<L2_CONTROLLED_RISK>\u000120041=1\u000120038=<STRATEGYDESC>\u000130009=\u000130008=<MARKET_COMMODITY>\u000177=0\u000176=XCON_TRADING\u0001167=L2_XCON\u000165=POS\u000163=4\u000110038=<USERNAME>\u000160=<TRANSACTION_TIME>\u000159=3\u000156=XCON_TRADING\u000155=<SYMBOL>\u000154=<SIDE>\u000152=<SENDING_TIME>\u000119999=transactional\u000149=<USERNAME>\u000119998=<USERNAME>\u000148=<SYMBOL>\u000144=<PRICE>\u000140=2\u000138=<ORDER_QUANTITY>\u0001133=<ASK_PRICE>\u000137=<ORDER_ID>\u0001132=<BID_PRICE>\u000135=D\u000122=4\u000121=1\u0001207=L2_XCON\u000115=<ORDER_CURRENCY>\u0001109=<USERNAME>\u0001107=<INSTRUMENT_NAME>\u000111=<CLORDID>\u00011=<MASTER_ACCOUNT>\u0001";
        private readonly string _templateStop = "20045=<STOP_LEVEL>\u0001";
        private readonly string _templateLimit = "20044=<LIMIT_LEVEL>\u0001";
        private readonly string _templateTrailingStop = "31000=<TRAILING_STOP_DISTANCE>\u000131001=<TRAILING_STOP_INC>\u000131004=<ORDER_LEVEL>\u0001";
        private readonly string _templateProfile = "78=\u0001\u000280=100\u000179=<SUB_ACCOUNT>\u0001\u0004\u000320017=<SUB_ACCOUNT>\u0001";
        private readonly string _templateBetInputAccountID = "31006=<BETINPUT_AC>\u0001";
        /// <summary>
        /// The tag number comes from the numeric value of the FixTag member; the site-type segment
        /// below is built the same way.
        /// </summary>
        private readonly string _templateHeartBeat = string.Format("{0}=<HEARTBEAT>\u0001", Convert.ToInt32(FixTag.HeartBeat).ToString());

        private readonly string _templateAccountSiteType = string.Format("{0}=<ACCOUNT_SITETYPE>\u0001", Convert.ToInt32(FixTag.ISOCountryCode).ToString());

      
        /// <summary>
        /// InitialiseOrder reads only the position and the user manager, so it can run before the
        /// instrument is loaded by symbol.
        /// </summary>
        protected L2Order_Split(L2OrderManager orderManager, OpenPositionDefinition position, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : base(orderManager, position, userManager, instrumentDefinitionService)
        {
            _position = position;
            InitialiseOrder();
            PutInstrumentDefinition(_position.Symbol);
        }

        internal static new L2Order CreateInstance(L2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            var opd = orderDetails as OpenPositionDefinition;
            if (opd != null)
            {                
                return new L2Order_Split(orderManager, opd, userManager, instrumentDefinitionService);
            }

            return null;
        }

        /// <summary>
        /// Copies position values into the editable properties; later edits through the properties
        /// change the message while the position object is left as it was.
        /// </summary>
        public override void InitialiseOrder()
        {
            double limitPrice, price, stopPrice;
            double.TryParse(_position.LimitPrice, out limitPrice);
            double.TryParse(_position.Price, out price);
            double.TryParse(_position.StopPrice, out stopPrice);

            LimitLevel = _position.LimitPrice;
            StopLevel = _position.StopPrice;
            // Only the exact string "G" marks a guaranteed stop; this also decides which spread
            // fills <L_SPREAD>.
            GuaranteedStop = _position.StopType == "G";

            TrailingStep = _position.TrailingStopIncrement;
            // Goes through the TrailingDistance setter, which can switch TrailingStop as a side
            // effect.
            TrailingDistance = _position.TrailingStopDistance;

            Price = _position.Price;
            _isBetInputUser = this.UserManager.IsBetInputUser;
        }

        public override string PlaceOrderWithOptionalOrderId(string orderId = null)
        {
            string strOrderID = string.Empty;
            Business.Pricing.Common.Utils.SetLocaleToGB();

            string strMessage = Order;
            PrivateProcessOrder(ref strMessage);

            // Sending goes only through a SplitOrderManager; with any other manager nothing is
            // sent and the empty string is returned.
            var orderManager = OrderManager as SplitOrderManager;
            if (orderManager != null)
            {
                strOrderID = orderManager.PlaceOrder(strMessage, Server, Parent, null);
            }

            return strOrderID;
        }


        /// <summary>
        /// Writes the factor with invariant formatting, so 1.5 becomes "1.5" whatever the locale; a
        /// null factor leaves the message unchanged.
        /// </summary>
        protected override void SetCRSOverride(FixMessage msg, double? LRPremiumFactor)
        {
            if (LRPremiumFactor != null)
            {
                msg.Set(FixTag.LimitedRiskPremiumFactor, LRPremiumFactor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        void ProcessBetSplits(ref string newMessage)
        {
            FixMessage f = new FixMessage();
            SetCRSOverride(f, LimitedRiskPremiumFactor);
            f.Set(ToFixMessage());

            newMessage += ("" + f.ToString());
        }

        /// <summary>
        /// Builds the bet-split repeating group: a count entry holding the number of splits, then
        /// one entry per split. Returns null when BetSplits is null.
        /// </summary>
        private FixEntry ToFixMessage()
        {
            FixComplexEntry fix = null;
            if (BetSplits != null)
            {
                fix = new FixComplexEntry(FixTag.BetSplits, BetSplits.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
                foreach (var betSplit in BetSplits)
                {
                    var entry = new FixSimpleEntrySortedDictionary();
                    // A fresh client order id is drawn and written back to the split on every
                    // call, so each read of Order or OrderTest replaces the ids of earlier reads.
                    betSplit.ClientOrderId = OrderManager.NewClientOrderID(false); // non parent normal child
                    entry.Set(FixTag.BetSplitSize, betSplit.SplitSize);
                    entry.Set(FixTag.BetSplitClientOrderId, betSplit.ClientOrderId);
                    double stopLevel = 0;
                    // Stop type and level are sent only when the level parses to a positive
                    // number: "12.5" sends both, while "0", "" or "abc" omits both. The limit
                    // level is always sent.
                    if (System.Double.TryParse(betSplit.StopLevel, out stopLevel) && stopLevel > 0)
                    {
                        entry.Set(FixTag.BetSplitStopType, betSplit.StopType);
                        entry.Set(FixTag.BetSplitStopLevel, betSplit.StopLevel);
                    }
                    entry.Set(FixTag.BetSplitLimitLevel, betSplit.LimitLevel);
                    fix.Add(entry);
                }
            }

            return fix;
        }

        /// <summary>
        /// Rebuilt from scratch on every read with nothing cached; each read also performs an
        /// account lookup and assigns new split ids.
        /// </summary>
        public override string Order
        {
            get
            {
                var newMessage = _templateMessage;

                decimal limitLevel;
                decimal.TryParse(_limitLevel, out limitLevel);

                decimal stopLevel;
                decimal.TryParse(_stopLevel, out stopLevel);

                // Levels that fail to parse count as 0, and only values above 0.1 add their
                // segment, so a stop of "0.05" adds nothing while "1" does.
                if (stopLevel > 0.1m)
                {
                    newMessage += _templateStop;
                }

                if (limitLevel > 0.1m)
                {
                    newMessage += _templateLimit;
                }

                if (_trailingStop)
                {
                    newMessage += _templateTrailingStop;
                }

                // The profile segment is added only when the position has an account that differs
                // from the manager's user account.
                if (_position.Account != null && _position.Account != OrderManager.UserAccount)
                {
                    newMessage += _templateProfile;
                }



                if (_isBetInputUser)
                {
                    newMessage += _templateBetInputAccountID;
                }

                // string.Replace replaces every occurrence, so a placeholder that appears more
                // than once, such as <SUB_ACCOUNT> in the profile segment, is filled by one call.
                newMessage = newMessage.Replace("<ORDER_ID>", _position.GetPrimaryKey());
                newMessage = newMessage.Replace("<LIMIT_LEVEL>", LimitLevel);
                newMessage = newMessage.Replace("<STOP_LEVEL>", StopLevel);
                newMessage = newMessage.Replace("<INSTRUMENT_NAME>", _position.Name);
                if (Instrument != null)
                {
                    newMessage = newMessage.Replace("<STRATEGYDESC>", Instrument.StrategyDescription);
                }
                else
                {
                    // without an instrument, the strategy description is built from the prompt and deal type.
                    newMessage = newMessage.Replace("<STRATEGYDESC>", "####" + _position.GetAttribute("Prompt").TrimStart(' ') + "#" + _position.DealType);

                }
                newMessage = newMessage.Replace("<SIDE>", _position.bDirection ? "1" : "2");
                // Uses the same "G" test as initialisation but reads the position directly, so
                // later changes to GuaranteedStop do not affect this field.
                newMessage = newMessage.Replace("<L2_CONTROLLED_RISK>", _position.StopType == "G" ? "1" : "0");
                newMessage = newMessage.Replace("<ORDER_CURRENCY>", _position.OrderCurrencyName);
                newMessage = newMessage.Replace("<MARKET_COMMODITY>", _position.GetAttribute("MarketCommodity"));
                newMessage = newMessage.Replace("<ORDER_QUANTITY>", _position.Quantity);
                newMessage = newMessage.Replace("<SUB_ACCOUNT>", _position.Account);
                // Uses the property, so changing GuaranteedStop switches between the controlled
                // risk spread and the published spread.
                newMessage = newMessage.Replace("<L_SPREAD>", GuaranteedStop ? _controlledRiskSpread : _publishedSpread);
                
                newMessage = newMessage.Replace("<IS_IG_USER>", OrderManager.IGUser ? "1" : "0");
                newMessage = newMessage.Replace("<SYMBOL>", _position.Symbol);
                

                // These placeholders exist only when the trailing segment was appended above,
                // which depends on the same flag.
                if (TrailingStop)
                {
                    newMessage = newMessage.Replace("<TRAILING_STOP_DISTANCE>", TrailingDistance);
                    newMessage = newMessage.Replace("<TRAILING_STOP_INC>", TrailingStep);
                    newMessage = newMessage.Replace("<ORDER_LEVEL>", Price);
                }
                newMessage = newMessage.Replace("<PRICE>", Price);
                newMessage = newMessage.Replace("<BID_PRICE>", BidPx);
                newMessage = newMessage.Replace("<ASK_PRICE>", AskPx);
                if (_isBetInputUser)
                {
                    newMessage = newMessage.Replace("<BETINPUT_AC>", BetInputUser);
                }
                // The heartbeat segment is appended after the main replacements and filled with
                // the current UTC time in Unix seconds.
                var hbtime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (hbtime > 0)
                {
                    newMessage = newMessage + _templateHeartBeat;
                    newMessage = newMessage.Replace("<HEARTBEAT>", hbtime.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                // Account SiteType
                using (var service = new Business.AccountManagement.Accounts.AccountDetailsService())
                {
                    // The service is disposed at the end of the using block; the site-type segment
                    // is added only when the lookup finds the position's account.
                    Business.AccountManagement.IAccountDetails accDetails = service.AccountLookup(_position.Account);
                    if (accDetails != null)
                    {
                        newMessage = newMessage + _templateAccountSiteType;
                        newMessage = newMessage.Replace("<ACCOUNT_SITETYPE>", accDetails.SiteType);
                    }
                }

                // Bet splits and the premium factor come last, after all placeholder replacement.
                ProcessBetSplits(ref newMessage);

                return newMessage;
            }
        }

        internal override string Server
        {
            get
            {
                return this.UserManager.TradingServerName;
            }
        }

        /// <summary>
        /// Returns the built message, with the same side effects as reading Order.
        /// </summary>
        public string OrderTest
        {
            get
            {
                return Order;
            }
        }

        public string Account
        {
            get
            {
                return _position.Account;
            }
        }

        public string LimitLevel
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

        public string StopLevel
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
        /// A parseable distance also sets TrailingStop to whether it is above zero: "5" turns it on
        /// and "0" turns it off. An unparseable or null value leaves TrailingStop as it was.
        /// </summary>
        public string TrailingDistance
        {
            get
            {
                return _trailingDistance;
            }
            set
            {
                _trailingDistance = value;
                double trailingDistance;
                bool needTSValue = Double.TryParse(value, out trailingDistance);
                if (needTSValue)
                {
                    TrailingStop = trailingDistance > 0;
                }
            }
        }

        public string TrailingStep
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

        public string Price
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

        /// <summary>
        /// The callback fires on every assignment, even when the value is unchanged.
        /// </summary>
        public string BidPx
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

        public string AskPx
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

        public string ControlledRiskSpread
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

        public string PublishedSpread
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
        /// Null means no bet-split group is built. The list is held by reference, so the caller
        /// sees the client order ids written during Order in its own split objects.
        /// </summary>
        public List<BetSplit> BetSplits
        {
            get
            {
                return _betSplits;
            }
            set
            {
                _betSplits = value;
            }
        }

        public bool CrsOverride
        {
            get
            {
                return _crsOverride;
            }
            set
            {
                _crsOverride = value;
            }
        }
    }
}
