/*
 * Wraps an InstrumentDefinitionClass, exposing it read-only and delegating ToString to it.
 */
namespace CALRIRIX.Business
{
    public class InstrumentDefinitionEx
    {
        private readonly InstrumentDefinitionClass _instrument;

        public InstrumentDefinitionEx(InstrumentDefinitionClass instrument)
        {
            _instrument = instrument;
        }

        public InstrumentDefinitionClass Instrument { get { return _instrument;  } }

        /// <summary>
        /// The text comes entirely from the wrapped instrument, so the wrapper adds nothing to it.
        /// </summary>
        public override string ToString()
        {
            return _instrument.ToString();
        }
    }
}
