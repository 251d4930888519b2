/*
 * Pairs an account code with its description; both are set once by the constructor and are
 * read-only to other code.
 */
namespace CALRIRIX.Business
{
    public class ClearingAccount
    {
        public string Account { get; private set; }

        public string Description { get; private set; }

        public ClearingAccount(string account, string text)
        {
            Account = account;
            Description = text;
        }
    }
}
