// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using ProtoBuf;

namespace CALRIRIX.Protobuf.Models
{
    public enum Side
    {
        Unspecified = 0,
        Bought = 1,
        Sold = 2
    }

    public enum BookingType
    {
        Unspecified = 0,
        B2B = 1,
        B2C = 2
    }

    public enum FillType
    {
        Manual = 0,
        Electronic = 1
    }

    public enum CommissionType
    {
        Unspecified = 0,
        No = 1,
        Monetary = 2,
        Bp = 3,
        ElectronicTemplate = 4,
        OverrideCommission = 5,
        OverrideCommissionAndCharges = 6
    }

    /// <summary>
    /// The account a trade report books to.
    /// </summary>
    [ProtoContract]
    public class Account
    {
        [ProtoMember(1)]
        public string AccountNumber { get; set; }

        [ProtoMember(2)]
        public BookingType BookingType { get; set; }
    }

    /// <summary>
    /// The other party of an off-book trade.
    /// </summary>
    [ProtoContract]
    public class Counterparty
    {
        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public string SettlesIn { get; set; }

        [ProtoMember(3)]
        public string SettlementCode { get; set; }
    }

    [ProtoContract]
    public class Commission
    {
        [ProtoMember(1)]
        public CommissionType Type { get; set; }

        [ProtoMember(2)]
        public string Amount { get; set; }

        [ProtoMember(3)]
        public string Comment { get; set; }
    }

    /// <summary>
    /// An internal trade report sent to (and read back from) the trade capture service.
    /// </summary>
    [ProtoContract]
    public class TradeCaptureReport
    {
        [ProtoMember(1)]
        public string TradeReportId { get; set; }

        [ProtoMember(2)]
        public Account AccountDetails { get; set; }

        [ProtoMember(3)]
        public string Symbol { get; set; }

        [ProtoMember(4)]
        public string Price { get; set; }

        [ProtoMember(5)]
        public uint Quantity { get; set; }

        [ProtoMember(6)]
        public Side Side { get; set; }

        [ProtoMember(7)]
        public string TradeDate { get; set; }

        [ProtoMember(8)]
        public int SettlementOffsetDays { get; set; }

        [ProtoMember(9)]
        public string TradeType { get; set; }

        [ProtoMember(10)]
        public Counterparty Counterparty { get; set; }

        [ProtoMember(11)]
        public Commission Commission { get; set; }

        [ProtoMember(12)]
        public bool IsLocal { get; set; }

        [ProtoMember(13)]
        public bool IsSwap { get; set; }

        [ProtoMember(14)]
        public bool IsBedIsa { get; set; }

        [ProtoMember(15)]
        public bool IsMaster { get; set; }

        [ProtoMember(16)]
        public bool NotContributingToPriceDiscovery { get; set; }

        [ProtoMember(17)]
        public string L2Username { get; set; }

        [ProtoMember(18)]
        public string SenderLocationId { get; set; }
    }

    /// <summary>
    /// A client trade report awaiting acceptance.
    /// </summary>
    [ProtoContract]
    public class ClientTradeCaptureReport
    {
        [ProtoMember(1)]
        public string TradeReportId { get; set; }

        [ProtoMember(2)]
        public Account AccountDetails { get; set; }

        [ProtoMember(3)]
        public string Symbol { get; set; }

        [ProtoMember(4)]
        public string Price { get; set; }

        [ProtoMember(5)]
        public string AskPrice { get; set; }

        [ProtoMember(6)]
        public string BidPrice { get; set; }

        [ProtoMember(7)]
        public uint Quantity { get; set; }

        [ProtoMember(8)]
        public Side Side { get; set; }

        [ProtoMember(9)]
        public string TradeDate { get; set; }

        [ProtoMember(10)]
        public int SettlementOffsetDays { get; set; }

        [ProtoMember(11)]
        public string Comment { get; set; }

        [ProtoMember(12)]
        public string L2Username { get; set; }

        [ProtoMember(13)]
        public string SenderLocationId { get; set; }
    }

    [ProtoContract]
    public class ClientTradeCaptureAccept
    {
        [ProtoMember(1)]
        public string TradeReportId { get; set; }

        [ProtoMember(2)]
        public string L2Username { get; set; }

        [ProtoMember(3)]
        public FillType FillType { get; set; }

        [ProtoMember(4)]
        public string senderLocationId { get; set; }
    }

    [ProtoContract]
    public class ClientTradeCaptureReject
    {
        [ProtoMember(1)]
        public string TradeReportId { get; set; }

        [ProtoMember(2)]
        public string RejectTradeReportId { get; set; }

        [ProtoMember(3)]
        public string Reason { get; set; }

        [ProtoMember(4)]
        public string L2Username { get; set; }
    }
}
