/*
 * Exposes a read-only instrument definition to implementing types.
 */
namespace CALRIRIX.Business
{
	public interface IInstrumentGetProperty
	{
		InstrumentDefinitionClass Instrument { get; }
	}
}
