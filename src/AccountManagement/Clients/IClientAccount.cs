/*
 * Settable data for one account linked to a client, covering status, authority, site type, funding
 * restrictions and decision-maker settings.
 */
namespace CALRIRIX.Business.AccountManagement.Clients
{
	/// <summary>
	/// Describes a client account.
	/// </summary>
	public interface IClientAccount
	{
        string AccountId { get; set; }
        /// <summary>
        /// Nullable, so an unset status, authority or site type reads as null rather than as the
        /// enum's first member.
        /// </summary>
        ClientAccountStatus? AccountStatus { get; set; }
        ClientAuthorityType? AuthorityType { get; set; }
        bool IsPrimaryContact { get; set; }
        string NickName { get; set; }
        ClientSiteType? SiteType { get; set; }
        bool IsMetaTraderAccount { get; set; }
        string AccountFundingRestrictions { get; set; }
        POADecisionMakerType? PoaDecisionMakerType { get; set; }
        string PoaDecisionMakerAccount { get; set; }
	}
}
