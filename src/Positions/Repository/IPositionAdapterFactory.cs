using CALRIRIX.Business.Positions.XMLBinding;

namespace CALRIRIX.Business.Positions.Repository
{
    /// <summary>
    ///     The PositionsAdapterFactory creates Positions (decorated to support data bindings). It caches positions using a
    ///     PositionsCache (for the time being).
    /// </summary>
    public interface IPositionAdapterFactory<T>
    {
        /// <summary>
        /// Returns an adapter for the given entry. This interface itself puts no rule on whether an
        /// entry already seen gets the same instance.
        /// </summary>
        T GetAdapter(PosKeeperEntry entry);
    }
}
