namespace CALRIRIX.Business.Rest.Trades
{
    /// <summary>
    /// Request payload that carries the account it applies to.
    /// </summary>
    public interface IPayload
    {
        /// <summary>
        /// Gets or sets the account identifier.
        /// </summary>
        /// <value>
        /// The account identifier.
        /// </value>
        string AccountID { set; get; }
    }
}
