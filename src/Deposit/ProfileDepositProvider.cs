/*
 * A deposit provider that never calculates anything: whatever input it receives, it answers with a
 * Profile status and a fixed message, and Dispose has nothing to release.
 */
namespace CALRIRIX.Business.Deposit
{
    using GeneralFunctionLibrary.Delegates;

    public class ProfileDepositProvider : IDepositProvider
    {
        public void Dispose()
        {
            //IGNORE
        }

        public DepositOutputData GetDeposit(IDepositInputData inputData)
        {
            return DepositOutputData.GetNoProfileDeposit("Deposit not available for profile orders");
        }

        public event TwoParamsDelegate<IDepositProvider, string> OnMarginDataUpdated;
    }
}
