using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.OrderManager.Public;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business {
  public class L2ClosePosition : L2Order, IL2Position {

    public delegate void FieldChangedDelegate( string newValue );

    
    /// <summary>
    /// Public delegate fields invoked by the BidPx and AskPx setters with the value just stored;
    /// each stays null until a caller assigns a handler.
    /// </summary>
    public FieldChangedDelegate OnBidChanged;
    public FieldChangedDelegate OnAskChanged;

    #region members

    /// <summary>
    /// Set once by Init; because Init reads its members straight away, every constructed instance
    /// holds a non-null position.
    /// </summary>
    OpenPositionDefinition _Position = null;      
    string _limitLevel;
    string _stopLevel;
    bool _guaranteedStop;
    bool _trailingStop;
    string _trailingStep;
    string _trailingDistance ;
    string _bidPx;
    string _askPx;
    string _price;    
    string _controlledRiskSpread;
    string _publishedSpread;
    Currency _currency;
    /// <summary>
    /// Base tag template; each angle-bracket token is swapped for a value in the Order getter, and
    /// tokens that getter never replaces (such as &lt;USERNAME&gt;, &lt;CLORDID&gt;,
    /// &lt;SENDING_TIME&gt;) stay in the returned text.
    /// </summary>
    readonly string _templateMessage =
      "20043=<L_SPREAD>\x000120042=<L2_CONTROLLED_RISK>\x000120041=0\x000120038=<STRATEGYDESC>\x000130008=<MARKET_COMMODITY>\x000177=1\x000176=XCON_TRADING\x0001167=L2_XCON\x000165=POS\x000163=4\x000110038=<USERNAME>\x000160=<TRANSACTION_TIME>\x000159=<TIME_IN_FORCE>\x000156=XCON_TRADING\x000155=<SYMBOL>\x000154=<SIDE>\x000152=<SENDING_TIME>\x000119999=transactional\x000149=<USERNAME>\x000119998=<USERNAME>\x000148=<SYMBOL>\x000144=<PRICE>\x000140=<ORD_TYPE>\x000138=<ORDER_QUANTITY>\x0001133=<ASK_PRICE>\x000137=<ORDER_ID>\x0001132=<BID_PRICE>\x000135=D\x000122=4\x000121=1\x0001207=L2_XCON\x000110085=<IS_IG_USER>\x000115=<ORDER_CURRENCY>\x0001109=<USERNAME>\x0001107=<INSTRUMENT_NAME>\x000111=<CLORDID>\x00011=<MASTER_ACCOUNT>\x0001";
    /// <summary>
    /// Optional segments appended to the base template only when their condition holds in Order, so
    /// their tokens must be appended before the matching Replace calls run.
    /// </summary>
    readonly string _templateStop = "20045=<STOP_LEVEL>\x0001";
    readonly string _templateLimit = "20044=<LIMIT_LEVEL>\x0001";
    readonly string _templateTrailingStop = "31000=<TRAILING_STOP_DISTANCE>\x000131001=<TRAILING_STOP_INC>\x000131004=<ORDER_LEVEL>\x0001";
    readonly string _templateProfile = "78=\x0001\x000280=100\x000179=<SUB_ACCOUNT>\x0001\x0004\x000320017=<SUB_ACCOUNT>\x0001";
    readonly string _templateBetInputAccountID = "31006=<BETINPUT_AC>\x0001";    
    /// <summary>
    /// Tag numbers come from the FixTag enum converted to int once, when the instance is created;
    /// the token is filled right after the segment is appended.
    /// </summary>
    readonly string _templateHeartBeat = string.Format("{0}=<HEARTBEAT>\x0001", Convert.ToInt32(FixTag.HEART_BEAT_VALUE).ToString());
    readonly string _templateAccountType = string.Format("{0}=<ACCOUNT_TYPE>\x0001", Convert.ToInt32(FixTag.ACCOUNT_TYPE).ToString());
    readonly string _templateWebSiteId = string.Format("{0}=<WEBSITE>\x0001", Convert.ToInt32(FixTag.WEBSITE).ToString());
    string accountType;
    /// <summary>
    /// Backing field for VolToUse, which is the quantity written into the order text, as distinct
    /// from the Quantity property read from the position.
    /// </summary>
    decimal volToUse;

    #endregion

    #region Constructors

    L2ClosePosition(IL2OrderManager orderMan, OpenPositionDefinition pos, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
      : base(orderMan, userManager, instrumentDefinitionService)
    {
      this.Init(pos);
    }

    /// <summary>
    /// Copies the position's values through the public setters so that setter side effects run, and
    /// the order of steps matters. TrailingDistance runs after TrailingStep and decides
    /// TrailingStop from the parsed distance.
    /// </summary>
    private void Init( OpenPositionDefinition pos )
    {
      this._Position = pos;
      double limit = 0;
      double price = 0;
      double stopPrice = 0;
      double.TryParse(this._Position.LimitPrice, out limit);
      double.TryParse(this._Position.Price, out price);
      double.TryParse(this._Position.StopPrice, out stopPrice);
      LimitLevel = this._Position.LimitPrice;
      StopLevel = this._Position.StopPrice;
      // Only the exact code "G" marks a guaranteed stop; any other value, null included, gives
      // false.
      GuaranteedStop = this._Position.StopType == "G";
      TrailingStep = this._Position.TrailingStopIncrement;
      TrailingDistance = this._Position.TrailingStopDistance;
      Price = this._Position.Price;
      Currency = this._Position.Currency;
      // Loads the instrument for the position's symbol through the base class; the OTC checks in
      // Order and SizeUnitType depend on it.
      this.PutInstrumentDefinition(this._Position.Symbol);
      // FIGURE OUT THE VOLUME TO USE
      decimal volume = 0;
      // An unparsable or null quantity leaves volume at 0, so the order text then carries a zero
      // quantity.
      decimal.TryParse(this._Position.Quantity, out volume);
      this.VolToUse = volume;
    }

    /// <summary>
    /// Handle files for PositionType.Close
    /// </summary>
    /// <param name="orderManager"></param>
    /// <param name="order_details"></param>
    /// <param name="userManager"></param>
    /// <param name="instrumentDefinitionService"></param>
    /// <returns></returns>
    new public static L2Order CreateInstance(IL2OrderManager orderManager, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
    {
      // Returns null rather than throwing when the details are not an OpenPositionDefinition; the
      // `new` modifier hides the base static factory of the same shape.
      OpenPositionDefinition pos = (order_details as OpenPositionDefinition);
      if (pos != null)
        return new L2ClosePosition(orderManager, pos, userManager, instrumentDefinitionService);
      else
        return null;
    }

    /// <summary>
    /// Factory exposing the private constructor that takes every service explicitly, so each
    /// dependency can be supplied by the caller.
    /// </summary>
    public static L2Order CreateUnitTestInstance(IL2OrderManager orderManager, OpenPositionDefinition pos,
      IUserManager userManager, IInstrumentDefinitionHandler instrumentDefinitionHandler,
      ScaleFactor.IScaleFactorService scaleFactorService, Hedging.IExposureHedgeMsgLayer exposureHedgeMessageLayer, IInstrumentDefinitionService instrumentDefinitionService, SORLookupService.ISorLookup sorLookup)
    {
      return new L2ClosePosition(orderManager, pos, userManager, instrumentDefinitionHandler, scaleFactorService, exposureHedgeMessageLayer, instrumentDefinitionService, sorLookup);
    }

    private L2ClosePosition( IL2OrderManager orderManager, OpenPositionDefinition pos, IUserManager userManager, IInstrumentDefinitionHandler instrumentDefinitionHandler,
      ScaleFactor.IScaleFactorService scaleFactorService, Hedging.IExposureHedgeMsgLayer exposureHedgeMessageLayer, IInstrumentDefinitionService instrumentDefinitionService, SORLookupService.ISorLookup sorLookup)
      : base(orderManager, userManager, instrumentDefinitionHandler, instrumentDefinitionService, sorLookup)
    {
      this.Init(pos);
    }

    #endregion

    #region properties

    public OpenPositionDefinition OpenPosition
    {
      get { return this._Position; }
    }

    public PositionType PositionType
    {
      get
      {
        return PositionType.Close;
      }
    }

    public string Account
    {
      get { return this._Position != null ? this._Position.Account : string.Empty; }
    }

    public string AccountType
    {
      get { return accountType; }
      set { accountType = value; }
    }

    public string PositionId
    {
      get { return this._Position != null ? this._Position.GetPrimaryKey() : string.Empty; }
    }

    public string DealType
    {
      get
      {
        return _Position.DealType;
      }
    }

    public string Prompt
    {
      get
      {
        // Strips leading spaces only; trailing spaces stay.
        return _Position.Prompt.TrimStart(' ');
      }
    }

    public override string Order
    {
      get
      {
        // Works on a local copy of the template each time, so repeated reads never accumulate
        // segments.
        string fixMessage = _templateMessage;

        Decimal dl = 0;
        decimal.TryParse(_limitLevel, out dl);
        decimal _Limit = dl;

        decimal.TryParse(_stopLevel, out dl);
        decimal _Stop = dl;
        // Stop and limit segments are added only for strictly positive parsed levels; a null,
        // empty or unparsable level parses to 0 and the segment is left out.
        if (_Stop > 0.0M)
        {
          fixMessage += _templateStop;
        }
        if (_Limit > 0.0M)
        {
          fixMessage += _templateLimit;
        }
        if (_trailingStop)
        {
          fixMessage += _templateTrailingStop;
        }

        // The profile segment is added only when the position's account is set and differs from
        // the order manager's user account; its <SUB_ACCOUNT> token is then filled with that
        // account.
        if (this._Position.Account != null && this._Position.Account != OrderManager.UserAccount)
        {
          fixMessage += _templateProfile;
        }

        if (UserManager.IsBetInputUser || UserManager.IsBrightpoolUser)
        {
          fixMessage += _templateBetInputAccountID;
        }

        // The OTC check picks the values: an InstrumentDefinitionOTC gives "2" and "4", anything
        // else, including a null Instrument, gives "1" and "3".
        fixMessage = fixMessage.Replace("<ORD_TYPE>", (Instrument is InstrumentDefinitionOTC) ? "2" : "1");
        fixMessage = fixMessage.Replace("<TIME_IN_FORCE>", (Instrument is InstrumentDefinitionOTC) ? "4" : "3");
        fixMessage = fixMessage.Replace("<ORDER_ID>", this._Position.GetPrimaryKey());
        fixMessage = fixMessage.Replace("<LIMIT_LEVEL>", LimitLevel);
        fixMessage = fixMessage.Replace("<STOP_LEVEL>", StopLevel);
        fixMessage = fixMessage.Replace("<INSTRUMENT_NAME>", _Position.Name);
        // Without an instrument the description is built from the position, e.g. Prompt "  ABC"
        // and DealType "X" give "####ABC#X".
        fixMessage = fixMessage.Replace("<STRATEGYDESC>", Instrument != null ? Instrument.StrategyDescription : "####" + _Position.Prompt.TrimStart(' ') + "#" + _Position.DealType);
        // The side value follows bDirection: true writes "2", false writes "1"; the same flag
        // decides which of bid or ask takes Price further down.
        fixMessage = fixMessage.Replace("<SIDE>", this._Position.bDirection ? "2" : "1");
        fixMessage = fixMessage.Replace("<L2_CONTROLLED_RISK>", this._Position.StopType == "G" ? "1" : "0");
        fixMessage = fixMessage.Replace("<ORDER_CURRENCY>", this._Position.OrderCurrencyName);
        fixMessage = fixMessage.Replace("<MARKET_COMMODITY>", this._Position.MarketCommodity);
        // Invariant culture keeps the decimal separator a dot, e.g. 1.5 stays "1.5" whatever the
        // machine culture.
        fixMessage = fixMessage.Replace("<ORDER_QUANTITY>", Convert.ToString(VolToUse, System.Globalization.CultureInfo.InvariantCulture));
        fixMessage = fixMessage.Replace("<SUB_ACCOUNT>", this._Position.Account);
        // The spread follows the GuaranteedStop property, which callers may have changed after
        // Init, while the controlled-risk flag two steps above reads the position's StopType
        // directly.
        fixMessage = fixMessage.Replace("<L_SPREAD>", GuaranteedStop ? this._controlledRiskSpread : this._publishedSpread);

        fixMessage = fixMessage.Replace("<IS_IG_USER>", OrderManager.IGUser ? "1" : "0");

        fixMessage = fixMessage.Replace("<SYMBOL>", this._Position.Symbol);
        fixMessage = fixMessage.Replace("<PRICE>", Price);
        // Trailing tokens exist in the text only when the trailing segment was appended, which
        // used the same flag.
        if (TrailingStop)
        {
          fixMessage = fixMessage.Replace("<TRAILING_STOP_DISTANCE>", TrailingDistance);
          fixMessage = fixMessage.Replace("<TRAILING_STOP_INC>", TrailingStep);
          fixMessage = fixMessage.Replace("<ORDER_LEVEL>", Price);
        }

        decimal d;
        decimal.TryParse(Price, out d);

        // Price replaces one side of the quote only when UserManager.IGUser is set and Price
        // parses to a non-zero value. Example: Price "101.5" with bDirection true writes 101.5 as
        // bid and AskPx as ask; with bDirection false, BidPx as bid and 101.5 as ask.
        if (UserManager.IGUser && !string.IsNullOrEmpty(Price) && d != 0)
        {
          if (this._Position.bDirection)
          {
            fixMessage = fixMessage.Replace("<BID_PRICE>", Price);
            fixMessage = fixMessage.Replace("<ASK_PRICE>", AskPx);
          }
          else
          {
            fixMessage = fixMessage.Replace("<BID_PRICE>", BidPx);
            fixMessage = fixMessage.Replace("<ASK_PRICE>", Price);
          }
        }
        else
        {
          fixMessage = fixMessage.Replace("<BID_PRICE>", BidPx);
          fixMessage = fixMessage.Replace("<ASK_PRICE>", AskPx);
        }

        if (UserManager.IsBetInputUser || UserManager.IsBrightpoolUser)
        {
          fixMessage = fixMessage.Replace("<BETINPUT_AC>", this.BetInputUser);
        }

        // Only add HeartBeat tag if UnixTime is larger than 0
        long unixTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
        if (unixTime > 0)
        {
          fixMessage += this._templateHeartBeat;
          fixMessage = fixMessage.Replace("<HEARTBEAT>", unixTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Account type and website id segments are appended and filled only when their values are
        // non-null; an empty string still adds the tag with no value.
        if (accountType != null)
        {
          fixMessage += this._templateAccountType;
          fixMessage = fixMessage.Replace("<ACCOUNT_TYPE>", accountType);
        }

        if (WebSiteId != null)
        {
          fixMessage += this._templateWebSiteId;
          fixMessage = fixMessage.Replace("<WEBSITE>", WebSiteId);
        }

        // Rewrites the literal tag taken from the base template to the position's symbol suffix;
        // this runs after all token replacement.
        fixMessage = fixMessage.Replace("65=POS", "65=" + this._Position.SymbolSfx);

        FixMessage fixMsg = new FixMessage();
        SetSizeUnitType(fixMsg);
        string contractSizeType = fixMsg[FixTag.CONTRACT_SIZE_TYPE];
        fixMessage += string.Format("{0}={1}\x0001", (int)FixTag.CONTRACT_SIZE_TYPE, contractSizeType);
        
        return fixMessage;
      }
    }

    public override OrderManager.SizeUnitType SizeUnitType
    {
      get
      {
        // OTC instruments get their size unit from a fresh SizeUnitTypeResolver; every other
        // instrument uses the base class value.
        InstrumentDefinitionOTC otcInstrument = Instrument as InstrumentDefinitionOTC;
        if (otcInstrument != null)
        {
          OrderManager.ISizeUnitTypeResolver resolver = new OrderManager.SizeUnitTypeResolver();
          OrderManager.SizeUnitType sizeUnit = resolver.Resolve(otcInstrument);
          return sizeUnit;
        }
        else
          return base.SizeUnitType;
      }
    }

    internal override string Server
    {
      get { return UserManager.TradingServerName; }
    }

    public override decimal Quantity
    {
      get
      {
        // Parses the position's raw quantity on each read, independent of VolToUse, which callers
        // may have changed.
        return Pricing.Common.Utils.GetDecimal(this._Position.Quantity);
      }
    }

    public string Name
    {
      get
      {
        return _Position.Name;
      }
    }

    public string OrderNumber
    {
      get { return this._Position.GetPrimaryKey(); }
    }

    public override bool IsShare
    {
      get
      {
        return this._Position.IsShare;
      }
    }
    /// <summary>
    /// Volume to use when creating the order request
    /// ( note: the volume can be greater than the position volume and converted to two orders as a reverse trade)
    /// </summary>
    public decimal VolToUse
    {
      get
      {
        return this.volToUse;
      }
      set
      {
        this.volToUse = value;
      }
    }

    public bool SideBool
    {
      get
      {
        return this._Position.bDirection;
      }
    }

    public string LimitLevel
    {
      get
      {
        return this._limitLevel;
      }
      set
      {
        this._limitLevel = value;
      }
    }

    public string StopLevel
    {
      get
      {
        return this._stopLevel;
      }
      set
      {
        this._stopLevel = value;
      }
    }

    public bool GuaranteedStop
    {
      get
      {
        return this._guaranteedStop;
      }
      set
      {
        this._guaranteedStop = value;
      }
    }

    public bool TrailingStop
    {
      get
      {
        return this._trailingStop;
      }
      set
      {
        this._trailingStop = value;

      }
    }

    public string TrailingDistance
    {
      get
      {
        return _trailingDistance;
      }
      set
      {
        _trailingDistance = value;
        // Also sets the TrailingStop property
        double trailingDist = 0.0;
        // A parsable distance turns TrailingStop on when above zero and off otherwise; an
        // unparsable value stores the text but leaves TrailingStop as it was, e.g. "2.5" gives
        // true, "0" false, "abc" no change.
        if (double.TryParse(value, out trailingDist))
          TrailingStop = trailingDist > 0.0;
      }
    }

    public string TrailingStep
    {
      get
      {
        return this._trailingStep;
      }
      set
      {
        this._trailingStep = value;

      }
    }

    public string BidPx
    {
      get
      {
        return this._bidPx;
      }
      set
      {
        this._bidPx = value;
        // Handlers are called synchronously after the field is stored, so a handler reading BidPx
        // sees the new value.
        if (OnBidChanged != null)
          OnBidChanged(this._bidPx);
      }
    }

    public string AskPx
    {
      get
      {
        return this._askPx;
      }
      set
      {
        this._askPx = value;
        if (OnAskChanged != null)
          OnAskChanged(this._askPx);
      }
    }

    public string Price
    {
      get
      {
        return this._price;
      }
      set
      {
        _price = value;

      }
    }


    public Currency Currency
    {
      get
      {
        return this._currency;
      }
      set
      {
        this._currency = value;
      }
    }

    public string ControlledRiskSpread
    {
      get
      {
        return this._controlledRiskSpread;
      }
      set
      {
        this._controlledRiskSpread = value;
      }
    }

    public string PublishedSpread
    {
      get
      {
        return this._publishedSpread;
      }
      set
      {
        _publishedSpread = value;
      }
    }

    public decimal ScaleFactor
    {
      get
      {
        // Falls back to a neutral factor of 1 when no position is held.
        if (_Position != null)
          return _Position.ScaleFactor;
        else
          return 1.0M;
      }
    }
    #endregion

    #region L2Order
    public override void InitialiseOrder()
    {
    }

    public string WebSiteId { get; set; }

    /// <summary>
    /// Exposes the same text as Order; each read rebuilds it and takes a fresh heartbeat time.
    /// </summary>
    public string OrderFixMessage => this.Order;
    #endregion

  }

  /// <summary>
  /// Client Trade Booking order type for non-automated trade reporting
  /// </summary>
  public class L2ClientTradeBooking : L2Order
  {
    #region L2Order

    internal string OrderTypeName
    {
      get { return "Client Trade Report"; }
    }
    
    /// <summary>
    /// Accepts only details that are a BaseOrder and keeps the original object; anything else
    /// yields null.
    /// </summary>
    internal static L2Order CreateInstance(L2OrderManager order_man, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
    {
      CALRIRIX.Business.TradeBook.DataModel.BaseOrder pos = (order_details as CALRIRIX.Business.TradeBook.DataModel.BaseOrder);
      if (pos != null)
      {
        return new L2ClientTradeBooking(order_man, order_details, userManager, instrumentDefinitionService );
      }
      else
         return null;
    }

    object _OriginalOrderDetails = null;
    /// <summary>
    /// Starts as a space, which is neither accepted code, so until the setter is called
    /// ClientTradeBooking writes no exec type or order status.
    /// </summary>
    char _tradeBookingType = ' ';

    protected L2ClientTradeBooking(IL2OrderManager order_man,
                                   object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)

      : base(order_man, userManager, instrumentDefinitionService)
    {
      _OriginalOrderDetails = order_details;
    }

    public override void InitialiseOrder()
    {
      return;
    }

    public char TradeBookingType
    {
      get
      {
        return _tradeBookingType;
      }
      set
      {
        // Only 'M' and 'A' are accepted; any other character throws and leaves the previous value
        // in place.
        if (value == 'M' || value == 'A')
          _tradeBookingType = value;
        else
          throw new Exception("Invalid TradeTradeReport BookingType: " + value.ToString());
      }
    }

    public override string Order
    {
      get
      {
        // Builds a fresh message on each read; if the stored details are not a BaseOrder,
        // ClientTradeBooking adds nothing and the empty message is converted.
        FixMessage msg = new FixMessage();

        ClientTradeBooking(ref msg);

        return msg.ToString();
      }
    }

    internal override string Server
    {
      get { return OrderManager.AccountMan.TradeServerName; }
    }

    /// <summary>
    /// The optional id argument is not used; the deal id of the stored BaseOrder becomes the order
    /// id and the return value.
    /// </summary>
    public override string PlaceOrderWithOptionalOrderId(string orderId = null)
    {
      BaseOrder order = this._OriginalOrderDetails as BaseOrder;
      PlaceOrder(order.DealID);
      return order.DealID;
    }

    /// <summary>
    /// Fires the place-order event and runs base pre-processing before the order text is built,
    /// then sends by one of two routes.
    /// </summary>
    protected override void PlaceOrder(string strOrderID)
    {
      FirePlaceOrder(strOrderID);

      PreProcessOrder(strOrderID);

      string orderFixMessage = Order;
      // With the trade-capture flag on, the trade report is approved over REST with the booking
      // type and the built FIX text is not sent; otherwise the text goes to OrderManager for the
      // Server name.
      if (CALRIRIX.Business.TradeCaptureService.TradeCaptureFeatureFlagService.HasFeatureFlag())
      {
        var restService = Rest.Comms.TradeReportServiceFactory.CreateTradeCaptureRestService();

        // Approval runs on a worker thread and PlaceOrder waits for it to complete, so any failure
        // reaches the caller.
        System.Threading.Tasks.Task.Run(async () => await restService.ApproveClientOrderTradeReportAsync(strOrderID, TradeBookingType)).GetAwaiter().GetResult();
      }
      else
      {
        OrderManager.PlaceOrder(orderFixMessage, Server, Parent, strOrderID);
      }
    }


    protected virtual void ClientTradeBooking(ref FixMessage msg)
    {
      BaseOrder order = this._OriginalOrderDetails as BaseOrder;
      if (order != null)
      {
        // Loads the instrument for the order's symbol and suffix, which the populator and the
        // exchange id lookup below read.
        PutInstrumentDefinition(order.Symbol, order.SymbolSfx);
        msg.Set(FixTag.BEGIN_STRING, "FIX.4.2");
        // The populator is disposed as soon as it has filled the message from the instrument.
        using (OrderPopulator orderPopulator = new OrderPopulator())
        {
          IInstrumentDefinitionClass instrument = Instrument;
          orderPopulator.Populate(msg, in instrument);
        }
        msg.Set(FixTag.MESSAGE_TYPE, "8"); // ExecutionReport = 8;
        msg.Set(FixTag.SENDER_COMP_ID, Instrument.Exchange.ExchangeID);
        msg.Set(FixTag.TARGET_COMP_ID, "<USERNAME>");
        msg.Set(FixTag.SENDER_COMP_ID, "<USERNAME>");
        msg.Set(FixTag.USER_NAME, "<USERNAME>");
        msg.Set(FixTag.ORDER_ID, "<CLORDID>");
        msg.Set(FixTag.CLIENT_ORDER_ID, "<CLORDID>");
        msg.Set(FixTag.SENDING_TIME, "<SENDING_TIME>");
        msg.Set(FixTag.TRANSACT_TIME, "<TRANSACTION_TIME>");
        msg.Set(FixTag.EXEC_TRANS_TYPE, "0");

        // The booking type picks the exec type and order status pair: 'M' writes U4 for both, 'A'
        // writes U2.
        if (TradeBookingType == 'M')
        {
          msg.Set(FixTag.EXEC_TYPE, "U4");
          msg.Set(FixTag.ORDER_STATUS, "U4");
        }
        else if (TradeBookingType == 'A')
        {
          msg.Set(FixTag.EXEC_TYPE, "U2");
          msg.Set(FixTag.ORDER_STATUS, "U2");
        }

        msg.Set(FixTag.LEAVES_QUANTITY, "0");

        // Trade date is today's UTC date in yyyyMMdd form, not local time.
        string execDay = System.DateTime.UtcNow.ToString("yyyyMMdd");
        msg.Set(FixTag.TRADE_DATE, execDay);

        if (order != null)
        {

          string orderQty = order.SizeTotal.ToString(System.Globalization.CultureInfo.InvariantCulture);
          string orderAccount = order.OriginalL2Account;

          msg.Set(FixTag.TRADE_DATE, execDay);
          // The original L2 account wins when non-empty; otherwise the order's own account is
          // used.
          msg.Set(FixTag.ACCOUNT, !string.IsNullOrEmpty(orderAccount) ? orderAccount : order.Account);
          msg.Set(FixTag.ORDER_QUANTITY, orderQty);
          msg.Set(FixTag.CUM_QUANTITY, orderQty);
          msg.Set(FixTag.LAST_QUANTITY, orderQty);

          // One invariant-culture price string fills the average, order and last price tags,
          // matching the single quantity used for all three quantity tags above.
          string orderPx = order.Price.ToString(System.Globalization.CultureInfo.InvariantCulture);
          msg.Set(FixTag.AVG_PRICE, orderPx);
          msg.Set(FixTag.PRICE, orderPx);
          msg.Set(FixTag.LAST_PRICE, orderPx);
        }
      }
    }

    #endregion
  }
}
