/*
 * Internal keys naming an account definition's name, ID, date and site type.
 */
using CALRIRIX.Business.AccountManagement;

namespace CALRIRIX.Business
{
	#region AccountDefinitionProperties

	internal enum AccountDefinitionProperties { Name, ID, Dated, SiteType }

	#endregion

}
