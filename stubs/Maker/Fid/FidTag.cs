// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Fid
{
    /// <summary>
    /// Price feed field identifiers (FIDs). A four-character field code is its four ASCII bytes
    /// packed little-endian ('bbid' = 1684628066, as Pricing/PPEdata.cs lists them); a descriptive
    /// name is an alias of the code it stands for; names with no code shown in the callers have
    /// their own numbers below 0x01000000, which never collide with a packed code.
    /// </summary>
    public enum FidTag
    {
        // Four-character field codes.
        adcl = 1818453089,      // adjusted closing price
        bask = 1802723682,      // best ask
        bavl = 1819697506,      // best ask volume
        bbid = 1684628066,      // best bid
        bbvl = 1819697762,      // best bid volume
        bhpx = 2020632674,      // base price
        cprc = 1668444259,      // closing price
        epic = 1667854437,      // epic
        hlow = 2003790952,      // SETS trade low
        hvol = 1819244136,      // SETS volume
        iavl = 1819697513,      // auction volume
        ltde = 1701082220,      // last traded price
        matp = 1886675309,      // match price
        midp = 1885628781,      // mid price
        mkts = 1937009517,      // market status
        mtyp = 1887007853,      // message type
        ntch = 1751348334,      // last price net change on day
        oprc = 1668444271,      // opening price
        shgh = 1751607411,      // SETS trade high
        suvl = 1819702643,      // surplus volume
        tist = 1953720692,      // timestamp
        ttvl = 1819702388,      // total traded volume
        udtm = 1836344437,      // update time
        vwap = 1885435766,      // VWAP
        xauc = 1668637048,      // 'xauc'

        // Descriptive names for the codes above and the other PPEdata codes.
        MsgType = mtyp,
        eMessage_Type = mtyp,
        Epic = epic,
        BestBid = bbid,
        BID = bbid,
        BBC1 = bbid,
        BestAsk = bask,
        ASK = bask,
        BAC1 = bask,
        BestBidVolume = bbvl,
        BestAskVolume = bavl,
        MidPrice = midp,
        TradeHigh = 1751607656,                 // 'high'
        TradeLow = 2003790964,                  // 'tlow'
        TradeTime = 1701669236,                 // 'time'
        TM = TradeTime,
        LastPriceNetChangeOnDay = ntch,
        AdjustedClose = adcl,
        ClosingPrice = cprc,
        Close = cprc,
        DateClosingPrice = 1668309860,          // 'dcpc'
        ClsDt = DateClosingPrice,
        OpeningPrice = oprc,
        DateOpeningPrice = 1668312932,          // 'dopc'
        OpnDt = DateOpeningPrice,
        ImpliedBestBidVolume = 1986159209,      // 'ibbv'
        ImpliedBestAskVolume = 1986093673,      // 'ibav'
        ImpliedBestAsk = 1885430377,            // 'ibap'
        ImpliedBestBid = 1885495913,            // 'ibbp'
        LastTradePrice = ltde,
        TRDPRC_1 = ltde,
        LastTradeVolume = 1819702380,           // 'ltvl'
        TRDVOL_1 = LastTradeVolume,
        UpdateTime = udtm,
        TradeVolume = ttvl,
        PublishedSpread = 1886614896,           // 'pusp'
        NonControlledRiskDealFlag = 1717858926, // 'nrdf'
        NCR = NonControlledRiskDealFlag,
        VWAP = vwap,
        SETSVol = hvol,
        Volume = hvol,
        SETSBase = bhpx,
        MarketState = mkts,
        TradingState = 1936945780,              // 'trss'
        MatchPrice = matp,
        SurplusVolume = suvl,
        AuctionPrice = 1885566305,              // 'aucp'
        AuctionVolume = iavl,
        SellVolume = 1819244129,                // 'avol'
        BuyVolume = 1819244130,                 // 'bvol'
        SETSTradeHigh = shgh,
        SETSTradeLow = hlow,
        ScaleFactor = 1717793647,               // 'oscf'
        InternalScalingFactor = 1717793641,     // 'iscf'
        Timestamp = tist,
        TR = 1684632180,                        // 'trid' trade id
        TD = 1702125924,                        // 'date' trade date
        TP = 1887007860,                        // 'ttyp' trade type

        // Numbered fields.
        e56 = 56,                               // request id of a streaming-figures reply
        MDReqID = 262,                          // market data request id (FIX MDReqID)
        MarketDataRequestID = MDReqID,

        // Fields with no code shown in the callers.
        VN = 1001,
        ADFCOL1 = 1002,
        LiquidityLadder = 1003,
        DEPTH_SIDE = 1004,
        L2_ASK_1_VOLUME = 1005,
        LEVEL_A_PRICE = 1006,
        LEVEL_A_PRICE_ALT = 1007,
        LEVEL_B_PRICE = 1008,
        LEVEL_B_PRICE_ALT = 1009,
        IRI_PRICING_ETF = 1010,
        PhysicalLevelSellingPricesAlt = 1011,

        // Account streaming figures.
        F_AVAILABLE_CASH = 1101,
        F_TOTAL_DEPOSIT = 1102,
        F_EQUITY = 1103,
        F_TOTAL_GAIN_LOSS = 1104,
        F_EQUITY_PERCENTAGE = 1105,
        F_AVAILABLE_TO_WITHDRAW = 1106,
        F_CONTROLLED_PROFIT_LOSS = 1107,
        F_NON_CONTROLLED_PROFIT_LOSS = 1108,
        F_CONTROLLED_DEPOSIT = 1109,
        F_NON_CONTROLLED_DEPOSIT = 1110,
        F_AVAILABLE_TO_DEAL = 1111,
        F_TOTAL_AMOUNT_DUE = 1112,
        F_CASH_IN_TRANSIT = 1113,
        F_UNSETTLED_DEBIT_CASH = 1114,
        F_UNSETTLED_CREDIT_CASH = 1115,
        F_VALUE_OF_HOLDINGS = 1116,
        F_COLLATERAL = 1117,

        // The older names of the same figures (BetInputAccountService).
        FUNDS = F_AVAILABLE_CASH,
        DEPOSIT = F_TOTAL_DEPOSIT,
        EQUITY = F_EQUITY,
        PROFIT_AND_LOSS = F_TOTAL_GAIN_LOSS,
        EQUITY_USED_PERCENTAGE = F_EQUITY_PERCENTAGE,
        CAN_WITHDRAW = F_AVAILABLE_TO_WITHDRAW,
    }
}
