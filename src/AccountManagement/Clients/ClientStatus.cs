/*
 * Client status, whose Description texts match the member names.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum ClientStatus
	{
		[Description("Active")]
		Active,
		[Description("Suspended")]
		Suspended
	}
}
