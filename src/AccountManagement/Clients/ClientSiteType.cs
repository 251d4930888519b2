/*
 * Site types for a client account, each mapped by its Description attribute to a one-letter code.
 */
using System.ComponentModel;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public enum ClientSiteType
	{
		[Description("U")]
		Unregulated,
		[Description("B")]
		SpreadBetting,
		[Description("C")]
		Cfd,
        [Description("X")]
		Forex,
        [Description("P")]
		Physical,
	}
}
