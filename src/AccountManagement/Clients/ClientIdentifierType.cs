/*
 * Says how a client query was identified, with two-letter Description codes; Unknown is the
 * default (zero) value.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum ClientIdentifierType
	{
		[Description("UN")]
		Unknown,
		[Description("CI")]
		ClientId,
		[Description("CU")]
		ClientUsername,
		[Description("AI")]
		AccountId,
		[Description("AA")]
		AccountAlias
	}
}
