using System.Security;

namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// Session login details as the login view hands them over: the user's name and the password
    /// kept as a SecureString, so it is not held as plain text.
    /// </summary>
    public class LoginSecure
    {
        public LoginSecure(string username, SecureString password)
        {
            this.username = username;
            this.password = password;
        }

        public string username { get; }

        public SecureString password { get; }
    }
}
