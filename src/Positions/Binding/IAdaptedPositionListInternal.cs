using System;
using System.ComponentModel;
using System.Linq;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.L1.Tier;

namespace CALRIRIX.Business.Positions.Binding
{
    /// <summary>
    /// Filter over position entries; FilterUpdated tells holders to run Pass again.
    /// </summary>
    public interface IPosKeeperFilter
    {
        bool Pass(PosKeeperEntry entry);
        event Action FilterUpdated;
    }

    /// <summary>
    /// An adapter for an XMLBinding.PosKeeperEntry.
    /// 
    /// Derived classes can add stuff to the base contract. 
    /// Eg, GetReadOnlyData can be easily overridden to return any prices that depend on L1 but without any side-effects.
    /// GetStaticData can override to get static data from a repository e.g IMarketlist.
    /// GetMissingData can be extended to get other stuff likely to have side effects, like subscribing for L1.
    /// </summary>
    public interface IPositionAdapter : INotifyPropertyChanged
    {
        /// <summary>
        /// The raw entry that this adapter wraps.
        /// </summary>
        PosKeeperEntry BaseElement { get; }
        /// <summary>
        /// The key used to find this adapter in a list.
        /// </summary>
        string PrimaryKey { get; }
    }
}
