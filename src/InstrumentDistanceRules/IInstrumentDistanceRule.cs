/*
 * Read-only distance rules for an account and Epic. Stop, step, deal size, market size and spacing
 * values are strings, most paired with a unit string. ExtraSpreadCRStop has no unit, and
 * MinStopDistancePiSCalculated is the only decimal.
 */
namespace CALRIRIX.Business.InstrumentDistanceRules
{
    public interface IInstrumentDistanceRule
    {
        string MinStopDistance { get; }
        decimal MinStopDistancePiSCalculated { get; }
        string MinStopDistanceUnit { get;}
        string MinCRStopDistance { get; }
        string MinCRStopDistanceUnit { get; }
        string ExtraSpreadCRStop { get; }
        string MinStepDistance { get; }
        string MinStepDistanceUnit { get; }
        string Account { get; }
        string Epic { get; }
        string MinDealSize { get; }
        string MinDealSizeUnit { get; }
        string NormalMarketSize { get; }
        string NormalMarketSizeUnit { get; }
        string ControlledRiskSpacing { get; }
        string ControlledRiskSpacingUnit { get; }
    }
}
