/*
 * Request objects that carry an instrument definition into order creation: the base returns the
 * definition it was given, BetInputOrderRequest passes an OTC definition through unchanged, and
 * OTCOrderRequest swaps in another instrument.
 */
namespace CALRIRIX.Business
{
    public class BetInputOrderRequest : OrderRequestRequest_Instrument
    {
        public BetInputOrderRequest(InstrumentDefinitionOTC def)
            : base(def)
        {
        }
    }

    public class OrderRequestRequest_Instrument
    {
        private InstrumentDefinitionClass _def;

        public OrderRequestRequest_Instrument(InstrumentDefinitionClass def)
        {
            _def = def;
        }

        internal virtual InstrumentDefinitionClass Instrument
        {
            get { return _def; }
        }
    }

    

    public class OTCOrderRequest : OrderRequestRequest_Instrument
    {
        
        public OTCOrderRequest(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        internal override InstrumentDefinitionClass Instrument
        {
            get
            {
                // Only an equity definition yields a result, its AltInstrument; any other type, or
                // a null definition, gives null.
                var equityInstr = base.Instrument as InstrumentDefinitionEquity;
                if (equityInstr != null)
                {
                    return equityInstr.AltInstrument;
                }
                return null;
            }
        }

    }
}
