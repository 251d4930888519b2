using CALRIRIX.Business.AccountManagement;
using System.Collections.Generic;

namespace CALRIRIX.Business.BetInputAccountService
{
    // Internal class used to cache account details, avoiding overhead of re-sending account requests
    // when bet input does.
    internal class AccountDetailsCache : Dictionary<string, AccountDetails>
    {
    }
}
