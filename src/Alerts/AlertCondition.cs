/*
 * Four comparison conditions an alert can test, each a strict form plus an Equals form.
 */
namespace CALRIRIX.Business.Alerts
{
    public enum AlertCondition
    {
        Big,
        BigEquals,
        Small,
        SmallEquals
        
    }
}
