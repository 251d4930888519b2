/*
 * Adds to the instrument definition fields EMS and SOR values, symbol suffix, base currency, a
 * primary instrument and a decimal EMS percentage.
 */
using CALRIRIX.Business.InstrumentDefinition.InstrumentTypes;

namespace CALRIRIX.Business
{
	public interface IInstrumentDefinitionClass : IInstrumentDefinitionFields
	{
		bool HasEMS { get; }
		string EMS { get; set; }
		string SOR_Value { get; set; }
		string SymbolSfx { get; set; }
		string BaseCurrency { get; }

		InstrumentDefinitionClass GetPrimaryInstrument();
		decimal GetEmsPercentage();
	}
}
