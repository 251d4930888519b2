/*
 * Extends the user manager with a trading-account view: the main account, client order prefix and
 * master account. It also exposes sub-accounts split into physical and CFD lists with matching
 * presence flags, and lookups by account ID, by account details and by exchange-suffix
 * tradability.
 */
using System.Collections.Generic;
using CALRIRIX.Business.AccountManagement;

namespace CALRIRIX.Business
{
	public interface IBusinessAccountManager : IUserManager
	{
		bool HasSubAccounts { get; }
		string Account { get; }
		string ClientOrderPrefix { get; }
		List<AccountDefinition> SubAccounts { get; }
		List<AccountDefinition> PhysicalSubAccounts { get; }
		List<AccountDefinition> CFDSubAccounts { get; }
		bool HasPhysicalSubAccounts { get; }
		bool HasCFDSubAccounts { get; }
		MasterAccountDefinition MasterAccount { get; }

		bool HasAccount(string strAccountID);
		AccountDefinition GetAccount(string strAccountID);
		bool IsExchangeTradeable(string symbolSfx);
		AccountDefinition GetAccountDefinition(AccountManagement.IAccountDetails accountDetails);
	}
}
