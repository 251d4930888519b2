/*
 * Kinds of authority a client can hold over an account, from owner through power of attorney to
 * broker, counterparty and omnibus, each tagged with its uppercase Description text.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum ClientAuthorityType
	{
		[Description("OWNER")]
		Owner,
		[Description("JOINT OWNER")]
		JointOwner,
		[Description("LIMITED POWER OF ATTORNEY")]
		LimitedPowerOfAttorney,
		[Description("FULL POWER OF ATTORNEY")]
		FullPowerOfAttorney,
		[Description("BROKER")]
		Broker,
		[Description("TRUSTEE TRADING")]
		TrustteTrading,
		[Description("COUNTER PARTY")]
		CounterParty,
		[Description("OMNIBUS")]
		Omnibus
	}
}
