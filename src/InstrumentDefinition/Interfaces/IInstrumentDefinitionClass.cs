/*
 * Instrument contract that exposes EMS and SOR values, a primary instrument lookup and an EMS
 * percentage.
 */
namespace CALRIRIX.Business.InstrumentDefinition.Interfaces
{
    public interface IInstrumentDefinitionClass
    {
        bool HasEMS { get; }
        string EMS { get; set; }
        string SOR_Value { get; set; }
        string Symbol { get; set; }

        InstrumentDefinitionClass GetPrimaryInstrument();
        double GetEmsPercentage();
    }
}
