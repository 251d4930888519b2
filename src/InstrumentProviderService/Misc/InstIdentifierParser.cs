/*
 * Turns a symbol or epic string into protobuf instrument identifiers. The type can be given as
 * text or as an enum value. The list builders skip null or empty strings and keep duplicates.
 * Without an explicit type, each symbol yields both a Symbol and an Epic identifier, so a caller
 * can look it up under either kind.
 */
using CALRIRIX.Protobuf.Models;
using System.Collections.Generic;

namespace CALRIRIX.Business.InstrumentProviderService.Misc
{
    public static class InstIdentifierParser
    {
        public static InstrumentIdentifier CreateInstrumentIdentifier(string symbolOrEpic, string type)
        {
            var returnIdentifier = new InstrumentIdentifier() { Value = symbolOrEpic };

            // Parsing ignores case, so "epic" or "EPIC" both give Epic; a null or unmatched string
            // gives Unknown, while a numeric string parses as that enum value.
            if (System.Enum.TryParse(type, true, out InstrumentIdentifier.IdentifierType fieldType))
                returnIdentifier.Type = fieldType;
            else
                returnIdentifier.Type = InstrumentIdentifier.IdentifierType.Unknown;
            return returnIdentifier;
        }

        public static InstrumentIdentifier CreateInstrumentIdentifier(string symbolOrEpic, InstrumentIdentifier.IdentifierType type)
        {
            return new InstrumentIdentifier()
            {
                Value = symbolOrEpic,
                Type = type
            };
        }

        /// <summary>
        /// Two entries come out per non-empty input, Symbol first and then Epic; for example ["A",
        /// "", "B"] gives four identifiers. A null sequence throws in the foreach.
        /// </summary>
        public static IList<InstrumentIdentifier> CreateListOfIdentifiers(IEnumerable<string> symbols)
        {
            var returnList = new List<InstrumentIdentifier>();
            foreach (var sym in symbols)
            {
                if (!string.IsNullOrEmpty(sym))
                {
                    returnList.Add(new InstrumentIdentifier()
                    {
                        Value = sym,
                        Type = InstrumentIdentifier.IdentifierType.Symbol
                    });

                    returnList.Add(new InstrumentIdentifier()
                    {
                        Value = sym,
                        Type = InstrumentIdentifier.IdentifierType.Epic
                    });
                }
            }
            return returnList;
        }
        /// <summary>
        /// One entry per non-empty input, all with the given type; duplicates are kept and input
        /// order is preserved.
        /// </summary>
        public static IList<InstrumentIdentifier> CreateListOfIdentifiers(IEnumerable<string> symbols, InstrumentIdentifier.IdentifierType type)
        {
            var returnList = new List<InstrumentIdentifier>();
            foreach (var sym in symbols)
            {
                if (!string.IsNullOrEmpty(sym))
                {
                    returnList.Add(new InstrumentIdentifier()
                    {
                        Value = sym,
                        Type = type
                    });
                }
            }
            return returnList;
        }
    }
}
