/*
 * Set of stop-limit action kinds: each of the three subclasses returns one fixed one-letter Code,
 * for new, delete or update.
 */
namespace CALRIRIX.Business.OrderManager
{
    public abstract class StopLimitActionType
    {
        public abstract string Code { get; }
    }

    public class StopLimitActionTypeNew : StopLimitActionType
    {
        public override string Code
        {
            get { return "N"; }
        }
    }

    public class StopLimitActionTypeDelete : StopLimitActionType
    {
        public override string Code
        {
            get { return "D"; }
        }
    }

    public class StopLimitActioTypeUpdate : StopLimitActionType
    {
        public override string Code
        {
            get { return "U"; }
        }
    }
}
