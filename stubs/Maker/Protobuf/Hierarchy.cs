// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using ProtoBuf;

namespace CALRIRIX.Protobuf.Models
{
    // The REST services' result messages. The callers only pass these through (their interfaces
    // name them); only the fields read are declared.

    /// <summary>A search hit of the instrument search service: the instrument found.</summary>
    [ProtoContract]
    public class InstrumentSearchResult
    {
        [ProtoMember(1)]
        public Instrument Instrument { get; set; }
    }

    /// <summary>A part of the instrument hierarchy.</summary>
    [ProtoContract]
    public class HierarchyTree
    {
    }

    /// <summary>The hierarchy service's reply to a hierarchy request.</summary>
    [ProtoContract]
    public class HierarchyResponse
    {
    }

    /// <summary>Projections (flattened views) of a hierarchy node.</summary>
    [ProtoContract]
    public class HierarchyProjections
    {
    }

    /// <summary>The hierarchy service's reply to a projection request.</summary>
    [ProtoContract]
    public class HierarchyProjectionResponse
    {
    }
}
