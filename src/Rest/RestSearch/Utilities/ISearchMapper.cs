using CALRIRIX.Business.Instruments;
using CALRIRIX.Protobuf.Models;
using System.Linq;

namespace CALRIRIX.Business.Rest.RestSearch.Utilities
{
    /// <summary>
    /// Defines the mappings necessary to convert from either <![CDATA[InstrumentSearchResult]]>, <![CDATA[InstrumentProtobufDefinition]]>
    /// or <![CDATA[InstrumentDefinitionClass]]> protobuf definition to <![CDATA[SymbolSearchResultElement]]>
    /// </summary>
    public interface ISearchMapper
    {
        /// <summary>
        /// Converts the from received protobuf <![CDATA[CALRIRIX.Protobuf.Models.InstrumentSearchResult]]> to a SymbolSearchResultElement,
        /// as used in the front end as SearchService Protobuf Message.
        /// </summary>
        /// <param name="protobuf">The protobuf.</param>
        /// <returns>Returns the converters Search result as a SymbolSearchResultElement</returns>
        SymbolSearchResultElement ConvertFromProtobuf(InstrumentSearchResult protobuf);

        /// <summary>
        /// Converts InstrumentDefinitionClass to SymbolSearchResultElement.
        /// This method covers both <![CDATA[InstrumentDefinitionClass]]> and <![CDATA[InstrumentProtobufDefinition]]>
        /// as the intended behaviour of both is the same.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <returns>the mapped SymbolSearchResultElement</returns>
        SymbolSearchResultElement ConvertFromInstrument(InstrumentDefinitionClass instrument);
    }

}
