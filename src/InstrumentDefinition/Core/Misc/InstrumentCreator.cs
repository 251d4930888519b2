/*
 * Builds instrument definitions from incoming messages. A factory supplies a handler, the handler
 * processes the message, and it is kept only if it is an InstrumentDefinitionClass. FIX messages
 * and FIX updates each have their own overload. A protobuf definition yields a main and an
 * alternate listing; they are built separately, cross-linked through AltIdentifier, optionally
 * cached together, and the main one is returned.
 */
using CALRIRIX.Business.CacheService;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;
using System.Runtime.InteropServices;

namespace CALRIRIX.Business.InstrumentDefinition.Core.Misc
{
    public static class InstrumentCreator
    {
        public static InstrumentDefinitionClass CreateInstrument(FixMessage theMsg, IInstrumentFactory<FixMessage> fixInsFactory)
        {
            if (theMsg == null) return null;

            InstrumentDefinitionClass newInst = null;

            var handler = fixInsFactory.CreateInstance(theMsg);

            if (handler != null)
            {
                handler.Process(theMsg);

                // as yields null when the handler is some other type, so the caller gets null even
                // though the message was processed.
                newInst = handler as InstrumentDefinitionClass;
            }

            return newInst;
        }

        public static InstrumentDefinitionClass CreateInstrument(
            InstrumentProtobufDefinition message, IInstrumentFactory<Instrument> protoInsFactory, [Optional] InstrumentCacheService cache)
        {
            // Both listings are required; if either is missing, nothing is built.
            if (message.MainInstrument == null || message.AlternateInstrument == null) return null;
            var main = CreateInstrument(message.MainInstrument, protoInsFactory, false);
            var alt = CreateInstrument(message.AlternateInstrument, protoInsFactory, true);
            if (main == null || alt == null) return null;
            // Each listing points at the other. If either could not be built, nothing is linked
            // or cached.
            main.AltIdentifier = alt.Identifier;
            alt.AltIdentifier = main.Identifier;
            if (cache != null)
            {
                cache.AddOrReplaceMultiple(new[] { main, alt });
            }

            return main;
        }

        public static InstrumentDefinitionClass CreateInstrumentFromUpdate(FixMessage theMsg, Updates.NFRsModelUpdates.InstrumentDefinition_UpdateFactory fixInsFactory)
        {
            if (theMsg == null) return null;

            InstrumentDefinitionClass newInst = null;

            var handler = fixInsFactory.CreateInstance(theMsg);

            if (handler != null)
            {
                // The handler processes the instrument carried by the factory's InstrumentUpdate
                // rather than theMsg itself, so this relies on CreateInstance having filled in
                // that update.
                handler.Process(fixInsFactory.InstrumentUpdate.Instrument);

                newInst = handler as InstrumentDefinitionClass;
            }

            return newInst;
        }

        private static InstrumentDefinitionClass CreateInstrument(Instrument message, IInstrumentFactory<Instrument> protoInsFactory, bool isAltInstrument)
        {
            var handler = protoInsFactory.CreateInstance(message);

            InstrumentDefinitionClass theNewInst = null;

            if (handler != null)
            {
                theNewInst = handler as InstrumentDefinitionClass;
                // The flag is set before Process, so it is already in place while the message is
                // processed.
                theNewInst.IsAltInstrument = isAltInstrument;
                theNewInst.Process(message);
            }

            return theNewInst;
        }
    }
}
