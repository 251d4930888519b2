namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// Login request body: the user's name and password, named as the service names them.
    /// </summary>
    public class Login : ILogin
    {
        private readonly string _username;
        private readonly string _password;

        public Login(string username, string password)
        {
            _username = username;
            _password = password;
        }

        public string username
        {
            get { return _username; }
        }

        public string password
        {
            get { return _password; }
        }
    }
}
