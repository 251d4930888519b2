/*
 * Exposes one account's working orders, open positions and physical holdings as IBindingList
 * collections for data binding.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.Positions.Core
{
    public interface IPosKeeperObservable
    {
        string Account { get; }
        
        IBindingList WorkingOrders { get;}
        IBindingList OpenPositions { get;}
        IBindingList PhysicalHoldings { get;}

    }
}
