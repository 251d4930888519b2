namespace CALRIRIX.Business.Alerts
{
    /// <summary>
    /// Specifies alertable fields.
    /// </summary>
    public enum AlertableField
    {
        /// <summary>
        /// Bid is 0, so it is the default value.
        /// </summary>
        Bid,
        Ask,
        Last,
        NetChange,
        RelChange,
    }
}
