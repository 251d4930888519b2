/*
 * Declares the callback delegate that receives an InstrumentDistanceRule response.
 */
namespace CALRIRIX.Business.InstrumentStopDistanceRules
{
    using CALRIRIX.Business.InstrumentDistanceRules;

    public delegate void InstrumentDistanceRuleRespDelegate(InstrumentDistanceRule rule);
}
