/*
 * Creates an interest handler for a named group.
 */
namespace CALRIRIX.Business.Pricing
{
    public interface IInterestHandlerFactory
    {
        IInterestHandler CreateInterestHandler(string group);
    }
}
