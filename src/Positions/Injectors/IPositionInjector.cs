namespace CALRIRIX.Business.Positions.Injectors
{
    /// <summary>
    /// Marks a singleton that pushes outside data (prices, deposits) into position entries. Each
    /// injector takes its own entry type in AddSubscriber and RemoveSubscriber, so those are not
    /// part of this contract.
    /// </summary>
    public interface IPositionInjector
    {
    }
}
