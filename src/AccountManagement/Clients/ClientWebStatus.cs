/*
 * Web status of a client, coded "A" or "S" through Description attributes.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum ClientWebStatus
	{
		[Description("A")]
		Active,
		[Description("S")]
		Suspended
	}
}
