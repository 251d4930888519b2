/*
 * Checks whether an account may be margined and returns a validity flag with a reason.
 */
using CALRIRIX.Business.AccountManagement;

namespace CALRIRIX.Business.Deposit.Interfaces
{
    public interface IMarginAccountValidator
    {
        (bool isValid, string reason) ValidateAccountForMargin(IAccountDetails accountInfo);
    }
}
