using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.GetInstrument.Utilities
{
    /// <summary>
    /// Signifies a type of Rest Config for getting single instrument which should:
    /// <list type="bullet">
    /// <item>include the properties to be used as query parameters to the end service</item>
    /// <item>use the Instrument protobuf definition as an object to be populated from end service request</item>
    /// <item>extend the Base Rest Config for all other necessary parameters</item>
    /// </list>
    /// </summary>
    /// <seealso cref="IProtobufRestConfig{InstrumentProtobufDefinition}" />
    public interface IInstrumentRestConfig : IProtobufRestConfig<InstrumentProtobufDefinition>, IRestConfig
    {
        /// <summary>
        /// Name of the query parameter that carries the instrument identifier.
        /// </summary>
        string IdentifierParam { get; }
        /// <summary>
        /// Name of the query parameter that carries the identifier type.
        /// </summary>
        string TypeParam { get; }
    }
}
