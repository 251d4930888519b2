// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.Messaging
{
    /// <summary>
    /// Receives one message of an interest group: the text, the group it arrived on, the message's
    /// reference number and the name of the sender.
    /// </summary>
    public delegate void DataMessageDelegate(string strMessageData, string strGroup, int nMsgID, string strFromUser);

    /// <summary>
    /// Names of the interest groups (message channels) the library subscribes to and replies on.
    /// </summary>
    public static class InterestGroupName
    {
        public const string Transactional = "Transactional";
        public const string PositionKeeperAnnounce = "PositionKeeperAnnounce";
        public const string InstrumentData = "InstrumentData";
        public const string InstrumentData2 = "InstrumentData2";
        public const string EventAudit = "EventAudit";
        public const string BlotterOrders = "BlotterOrders";
        public const string AllBlotterOrders = "AllBlotterOrders";
        public const string Blotter = "Blotter";
        public const string Pram = "Pram";
        public const string PramNotification = "PramNotification";
        public const string TradesSnapshotResponse = "TradesSnapshotResponse";
        public const string PricingSnapshotResponse = "PricingSnapshotResponse";
        public const string ExchangeDownloadResponse = "ExchangeDownloadResponse";
        public const string ExposureBroadcast = "ExposureBroadcast";
        public const string ExposureAutohedge = "ExposureAutohedge";
        public const string AccountUpdate = "AccountUpdate";
        public const string Management = "Management";
        public const string ManualOrdersSnapshot = "ManualOrdersSnapshot";
        public const string ManualOrders = "ManualOrders";
    }

    /// <summary>
    /// Kinds of interest group subscription: transactional (point to point replies), default
    /// (broadcast) and exclusive.
    /// </summary>
    public static class InterestGroupType
    {
        public const string TX = "TX";
        public const string Transactional = TX;
        public const string Default = "Default";
        public const string X = "X";
    }
}
