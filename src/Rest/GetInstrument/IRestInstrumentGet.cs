using CALRIRIX.Business.Rest.GetInstrument.Utilities;
using CALRIRIX.Protobuf.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.GetInstrument
{
    /// <summary>
    /// Instrument data lookup by identifier. The single-identifier forms default the identifier
    /// type to Unknown, while the list forms carry a type on each InstrumentIdentifier.
    /// </summary>
    public interface IRestInstrumentGet
    {
        /// <summary>
        /// Asynchronous method utilised to Retrieve Instrument data, containing the Asynchronous method to Retrieve Instruments Data
        /// This method only uses the Default Instrument End Point to Retrieve Instrument Data - the Default End Point is what the configuration is set to by default. 
        /// </summary>
        /// <param name="token">Cancellation token utilized e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <param name="identifier">The Instrument ID, e.g RIC of instrument which instrument data is retrieved for (e.g GBPUSD.MI), -a mandatory argument.</param>
        /// <param name="type">The type of identifier you are querying with, with values such as "unknown" and "pricingkey", note supported types are in the InstrumentIdentifier.IdentifierType protobuf file. This is an optional argument and defaulted to 0 (unknown) unless stated otherwise. </param>
        Task<InstrumentProtobufDefinition> GetInstrumentAsync(System.Threading.CancellationToken token, string identifier, InstrumentIdentifier.IdentifierType type = InstrumentIdentifier.IdentifierType.Unknown);

        /// <summary>
        /// Synchronous method utilised to Retrieve Instrument data, containing the Synchronous method to Retrieve Instruments Data
        /// This method only uses the Single Instrument End Point to Retrieve Instrument Data - the Single Instrument End Point chosen is what the rest config is set to by default. 
        /// </summary>
        /// <param name="identifier">The Instrument ID, e.g RIC of instrument which instrument data is retrieved for (e.g GBPUSD.MI), -a mandatory argument.</param>
        /// <param name="type">The type of identifier you are querying with, with values such as "unknown" and "pricingkey", note supported types are in the InstrumentIdentifier.IdentifierType protobuf file. This is an optional argument and defaulted to 0 (unknown) unless stated otherwise. </param>
        /// <returns>Returns the Instrument data of type InstrumentProtobufDefinition </returns>
        InstrumentProtobufDefinition GetInstrument(string identifier, InstrumentIdentifier.IdentifierType type = InstrumentIdentifier.IdentifierType.Unknown);

        /// <summary>
        /// Synchronous method utilised to Retrieve list of instrument data, containing the Synchronous method to Retrieve Instruments Data
        /// This method only uses the Multi Instrument End Point to Retrieve Instruments Data - the Multi Instrument End point necessary to make multiple concurrent requests and is a required argument. 
        /// </summary>
        /// <param name="instrumentToQuery">IEnumerable list of Instrument IDs, e.g RIC of instruments which instrument data needs to be retrieved for (e.g GBPUSD.MI), -a mandatory argument.</param>
        /// <returns>Returns a list of Instrument data of type InstrumentProtobufDefinition</returns>
        IList<InstrumentProtobufDefinition> GetInstruments(IEnumerable<InstrumentIdentifier> instrumentToQuery);

        /// <summary>
        /// Asynchronous method utilised to Retrieve list instrument data, containing the Asynchronous method to Retrieve Instruments Data
        /// This method only uses the Multi Instrument End Point to Retrieve Instruments Data - the Multi Instrument End point necessary to make multiple concurrent requests and is a required argument. 
        /// </summary>
        /// <param name="token">Cancellation token utilized e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <param name="instrumentToQuery">IEnumerable list of Instrument IDs, e.g RIC of instruments which instrument data needs to be retrieved for (e.g GBPUSD.MI), -a mandatory argument.</param>
        /// <returns>Returns a list of Instrument data of type InstrumentProtobufDefinition</returns>
        Task<IList<InstrumentProtobufDefinition>> GetInstrumentsAsync(System.Threading.CancellationToken token, IEnumerable<InstrumentIdentifier> instrumentToQuery);
    }
}
