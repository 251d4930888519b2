/*
 * Declares the enumerations for pricing data: instrument kinds with explicit codes, snapshot
 * progress states, update kinds, and a Fields table that gives each named field a fixed integer
 * identifier. These are plain value types with no behaviour. Code that stores, casts or compares
 * them as numbers depends on the numeric values staying the same, so change the numbers with care.
 */
namespace Pricing
{
    /// <summary>
    /// The codes are explicit and not consecutive (101, 201, 400). Casting any other integer still
    /// compiles, but the result has no name.
    /// </summary>
    public enum InstrumentType
    {
        Level1 = 101,
        Level2 = 201,
        Trade = 400
    }

    /// <summary>
    /// The values are implicit, 0 to 2, so a field left at its default reads as No_Snapshot.
    /// </summary>
    public enum SnapshotStatus
    {
        No_Snapshot,
        Requesting_Snapshot,
        Received_Snapshot
    }

    /// <summary>
    /// The values are implicit, so Empty is 0 and the default. Inserting a member anywhere but the
    /// end would renumber every member after it.
    /// </summary>
    public enum UpdateType
    {
        Empty,
        SnapshotStatus,
        SnapshotStatus_Level1,
        SnapshotStatus_Level2,
        Level1,
        Level2,
        Level2_Bid,
        Level2_Ask,
        Trade,
        SecurityStatus,
        /// <summary>
        /// The Alt variants come after SecurityStatus and take the values 10 and 11.
        /// </summary>
        Level2_Bid_Alt,
        Level2_Ask_Alt
    }

    /// <summary>
    /// The identifiers are large decimal integers, and every one of them fits below int.MaxValue,
    /// so the default int backing type holds them. Look them up by name and never rebuild them by
    /// hand.
    /// </summary>
    public enum Fields
    {
        /// <summary>
        /// Written in hex as the single low bit, unlike the large decimal identifiers that follow.
        /// </summary>
        deleted = 0x1,
        snapshot_response = 1886614131,
        level2_update = 846620012,
        level1_update = 829842796,
        trade_snapshot_response = 1920168564,
        sec_stat_msg = 1836279155,
        sec_stat_upd = 1970496883,
        lvl1_snapshot_response = 1886597484,

        best_bid_vol = 1819697762,
        best_ask_vol = 1819697506,

        best_bid = 1684628066,
        best_ask = 1802723682,

        last_price_net_change_on_day = 1751348334,
        adjusted_closing_price = 1818453089,
        mid_price = 1885628781,
        SETS_trade_high = 1751607411,
        SETS_trade_low = 2003790952,
        trade_high = 1751607656,
        trade_low = 2003790964,

        trade_time = 1701669236,

        best_price_indicator = 1852405872,

        SETS_trade_high_diff = 1684567155,
        SETS_trade_low_diff = 1684829299,

        trad_ses_msg = 1836282484,
        trad_ses_stat = 1936945780,

        closing_price = 1668444259,
        opening_price = 1668444271,
        implied_best_bid_vol = 1986159209,
        implied_best_ask_vol = 1986093673,
        non_controlled_risk_deal_flag = 1717858926,
        controlled_risk_deal_flag = 1717858915,
        update_time = 1836344437,
        implied_best_bid = 1885495913,
        implied_best_ask = 1885430377,
        controlled_best_bid = 1684169315,
        controlled_best_ask = 1801544291,
        total_traded_volume = 1819702388,
        controlled_risk_spread = 1886614115,
        published_spread = 1886614896,
        market_maker_ask = 1635019629,
        market_maker_bid = 1651796845,

        //trade 
        trade_id = 1684632180,
        last_traded_price = 1701082220,
        last_trade_volume = 1819702380,

        date_closing_price = 1668309860,
        date_opening_price = 1668312932,

        side = 1701079411,
        price = 1701016176,
        volume = 1970040694,
        position = 1769172848,
        order_id = 1684628591,
        market_maker = 1836346221,

        bid_depth = 1684302178,
        ask_depth = 1684763489,

        VWAP = 1885435766,

        percentage_net_change = 1751346800,
        can_exec = 2019913315,
        price_change_indicator = 1684957552,

        quote_state = 1635021681,
        SETS_volume = 1819244136,

        //security status
        base_price = 2020632674,
        message_type = 1887007853,

        epic = 1667854437,
        trade_today_flg = 1685353076,

        trade_idx1 = 828666484,
        trade_idx2 = 845443700,

        control_id = 1684632675,

        trade_snapshot_request = 1903391348,
        trade_date = 1702125924,
        trade_type = 1887007860,

        trade_list = 1936487028,

        l2_market_status = 1937009517,

        match_price = 1886675309,
        surplus_volume = 1819702643,
        auction_price = 1885566305,
        auction_volume = 1819697513,

        SellVolume = 1819244129,
        BuyVolume = 1819244130,

        scale_factor = 1717793647,
        internal_scaling_factor = 1717793641,

        timestamp = 1953720692
    }
}
