namespace CALRIRIX.Business.AccountManagement
{
    /// <summary>
    /// Defines properties which can used to perform allocations.
    /// </summary>
    public interface IAllocationIdentifier
    {
        /// <summary>
        /// The account, site type and website ID used for allocation.
        /// </summary>
        string Account { get; }
        string SiteType { get; }
        string WebsiteId { get; }
    }
}
