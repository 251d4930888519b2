/*
 * Adapts protobuf Instrument messages to the factory base by mapping its abstract accessors onto
 * Instrument fields. GetFactory builds instances with the parameterless base constructor, so they
 * use ExchangeDefinitionService.Instance(false) and no segment or SOR lookups.
 */
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Protobuf.Models;
using System;

namespace CALRIRIX.Business.InstrumentDefinition
{
    public class InstrumentDefinition_ProtobufFactory : InstrumentDefinition_FactoryBase<Instrument>
    {
        public static IInstrumentFactory<Instrument> GetFactory()
        {
            return new InstrumentDefinition_ProtobufFactory();
        }
        public override string GetExchangeSymbol(Instrument message)
        {
            // A null message yields an empty string, which makes CreateInstance return null.
            return message == null ? string.Empty : message.SymbolSfx;
        }

        public override string GetPrimaryKey(Instrument message)
        {
            return message == null ? string.Empty : message.Identifier.Value;
        }

        public override bool ValidateUpdateMessage(Instrument Message, IInstrumentHandler obj)
        {
            // Update validation is not offered for protobuf instruments; any caller gets
            // NotSupportedException.
            throw new System.NotSupportedException();
        }
        public override bool IsInstrumentActive(Instrument message)
        {
            if (message == null)
                return false;
            else
            {
                // Any exception while reading the status is treated as inactive, so CreateInstance
                // returns null rather than propagating it.
                try
                {
                    return message.instrument_status == Instrument.InstrumentStatus.Active;
                }
                catch (Exception)
                {
                    return false;
                }

            }
        }

        public override string GetInstrumentType(Instrument message)
        {
            return message.InstrumentType;
        }

        public override bool IsInstrumentRemove(Instrument message)
        {
            // Both Extinguished and Deleted count as removal; Active and any other status do not.
            return (message.instrument_status == Instrument.InstrumentStatus.Extinguished) || message.instrument_status == Instrument.InstrumentStatus.Deleted;
        }


    }
}
