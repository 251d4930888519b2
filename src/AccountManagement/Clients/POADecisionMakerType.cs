/*
 * Display choice coded "Y", "N" or "C": show checked, hide, or show unchecked.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum POADecisionMakerType
	{
		[Description("Y")]
		ShowChecked,
		[Description("N")]
		Hide,
		[Description("C")]
		ShowUnchecked
	}
}
