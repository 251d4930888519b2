namespace CALRIRIX.Business.Deposit.Model
{
    /// <summary>
    /// One account's margin snapshot, as a core dealing account margin service returns it.
    /// </summary>
    public class AccountMarginData
    {
        public AccountMarginData(string account)
        {
            Account = account;
        }

        public string Account { get; private set; }
    }
}
