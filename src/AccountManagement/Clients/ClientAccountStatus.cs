/*
 * Account status values, each tagged with a short Description code, such as "SA" for SuspendedAll.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum ClientAccountStatus
	{
		[Description("A")]
		Active,
		[Description("SA")]
		SuspendedAll,
		[Description("SD")]
		SuspendedFromDealing,
		[Description("SS")]
		SuspendedFromSports,
		[Description("SF")]
		SuspendedFromFinance
	}
}
