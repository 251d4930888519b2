/*
 * Holds what RestInstrument needs for a lookup: its query parameter names, which CreateRequest
 * fills with the identifier and type, and the protobuf serializer through which ReadItem reads the
 * reply.
 */
using CALRIRIX.Messaging.Protobuf_Services.Interface;
using CALRIRIX.Messaging.Protobuf_Services.Utilities;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.GetInstrument.Utilities
{
    /// <summary>
    /// Config of the instrument lookup service ("instruments" on the instrument REST server),
    /// asked as instruments?identifier=...&amp;type=....
    /// </summary>
    public class InstrumetRestConfig : RestConfigBase, IInstrumentRestConfig
    {
        /// <summary>
        /// Static, so every config instance hands out this same serializer.
        /// </summary>
        private static readonly IMessageSerializer<InstrumentProtobufDefinition> _serializer = new ProtobufSerializer<InstrumentProtobufDefinition>();

        public InstrumetRestConfig() : base("instruments")
        {
        }

        public string IdentifierParam
        {
            get { return "identifier"; }
        }

        /// <summary>
        /// Its value is the IdentifierType name, so a lookup without a type sends type=Unknown.
        /// </summary>
        public string TypeParam
        {
            get { return "type"; }
        }

        public IMessageSerializer<InstrumentProtobufDefinition> GetDefSearchSerializer
        {
            get { return _serializer; }
        }
    }
}
