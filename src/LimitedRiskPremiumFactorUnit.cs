/*
 * None is -1, so a default zero value means Pts.
 */
namespace CALRIRIX.Business
{
    public enum LimitedRiskPremiumFactorUnit
    {
        None = -1,
        Pts = 0,
        Pct = 1
    }
}
