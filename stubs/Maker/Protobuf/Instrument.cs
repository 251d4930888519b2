// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using ProtoBuf;

namespace CALRIRIX.Protobuf.Models
{
    /// <summary>
    /// An instrument as the instrument service sends it (REST replies and "ISUp" updates).
    /// </summary>
    [ProtoContract]
    public class Instrument
    {
        public enum InstrumentStatus
        {
            Active = 0,
            Suspended = 1,
            Extinguished = 2,
            Deleted = 3
        }

        public enum SecurityType
        {
            Cs = 0,
            Fut = 1,
            For = 2,
            Opt = 3,
            Mleg = 4,
            War = 5,
            L2xcon = 6
        }

        [ProtoMember(1)]
        public InstrumentIdentifier Identifier { get; set; }

        [ProtoMember(2)]
        public string SymbolSfx { get; set; }

        [ProtoMember(3)]
        public string SecurityDescription { get; set; }

        [ProtoMember(4)]
        public string SiteType { get; set; }

        [ProtoMember(5)]
        public string InstrumentType { get; set; }

        [ProtoMember(6)]
        public string currencyBase { get; set; }

        [ProtoMember(7)]
        public string SecurityId { get; set; }

        [ProtoMember(8)]
        public string SecurityExchange { get; set; }

        [ProtoMember(9)]
        public bool KiidDocAvailable { get; set; }

        [ProtoMember(10)]
        public SecurityType security_type { get; set; }

        [ProtoMember(11)]
        public InstrumentStatus instrument_status { get; set; }

        [ProtoMember(12)]
        public string IgInstrumentId { get; set; }

        [ProtoMember(13)]
        public long VersionNumber { get; set; }

        [ProtoMember(14)]
        public string Text { get; set; }

        [ProtoMember(15)]
        public DmaInstrumentDetails DmaDetails { get; set; }

        [ProtoMember(16)]
        public IgInstrumentDetails IgDetails { get; set; }
    }

    /// <summary>
    /// How an instrument is named: its value and the kind of name it is. Ordered by kind, then by
    /// value (ordinal).
    /// </summary>
    [ProtoContract]
    public class InstrumentIdentifier : System.IComparable<InstrumentIdentifier>
    {
        public enum IdentifierType
        {
            Unknown = 0,
            Unspecified = Unknown,
            Symbol = 1,
            SymbolID = 2,
            Epic = 3,
            Ticker = 4,
            Display = 5
        }

        [ProtoMember(1)]
        public string Value { get; set; }

        [ProtoMember(2)]
        public IdentifierType Type { get; set; }

        public int CompareTo(InstrumentIdentifier other)
        {
            if (other == null)
                return 1;
            int byType = Type.CompareTo(other.Type);
            return byType != 0 ? byType : string.CompareOrdinal(Value, other.Value);
        }

        public override string ToString()
        {
            return Type + ":" + Value;
        }
    }

    /// <summary>
    /// A change to an instrument, with where it sits (and sat) in the instrument hierarchy.
    /// Assignment and Cancel are the other version's names: Cancel removes, as REMOVE does.
    /// </summary>
    [ProtoContract]
    public class InstrumentUpdate
    {
        public enum InstrumentUpdateType
        {
            UNKNOWN = 0,
            ADD = 1,
            MODIFY = 2,
            REMOVE = 3,
            Cancel = REMOVE,
            Assignment = 4
        }

        [ProtoMember(1)]
        public Instrument Instrument { get; set; }

        [ProtoMember(2)]
        public string HierarchyPath { get; set; }

        [ProtoMember(3)]
        public string OldHierarchyPath { get; set; }

        [ProtoMember(4)]
        public InstrumentUpdateType UpdateType { get; set; }
    }

    /// <summary>
    /// The instrument service's answer to a lookup: the instrument and its alternate listing.
    /// </summary>
    [ProtoContract]
    public class InstrumentProtobufDefinition
    {
        [ProtoMember(1)]
        public Instrument MainInstrument { get; set; }

        [ProtoMember(2)]
        public Instrument AlternateInstrument { get; set; }
    }
}
