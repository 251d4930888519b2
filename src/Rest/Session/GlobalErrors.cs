using CALRIRIX.Business.Rest.Utils;
using System.Linq;

namespace CALRIRIX.Business.Rest.Session
{
    /// <summary>
    /// Global Session Login/Authentication Errors
    /// </summary>
    public static class GlobalErrors
    {
        /// <summary>Authentication Failure - Account Migrated</summary>	
        public const string AUTHENTICATE_ACCOUNT_MIGRATED = "service.security.authentication.account-migrated";

        /// <summary>Authentication Failure – Max Attempts</summary>	
        /// <value>Description : Cause of this problem is the number of failed login attempts exceeds a specified limit (at the moment this is not enabled i.e don’t get this error)</value>
        public const string AUTHENTICATE_MAX_ATTEMPTS = "service.security.authentication.failure-max-attempts";

        /// <summary>Authentication Failure – Client Suspended</summary>	
        /// <value>
        /// Description : Client is suspended - This is when the client has been suspended by the security team, cannot login no matter what login details is provided (e.g when the login name parameter value is not the case as on the database, has to be the exact match)
        /// else if the loginName is correct but the password not correct, gets AUTHENTICATE_MAX_ATTEMPTS message and how many have tried after failing to match password
        /// </value>
        public const string AUTHENTICATE_CLIENT_SUSPENDED = "service.security.authentication.failure-client-suspended";

        /// <summary>Authentication Failure – All Accounts Suspended</summary>	
        /// <value>Description : A client can have multiple accounts and in this case all of the accounts are suspended.</value>
        public const string AUTHENTICATE_ALL_ACCOUNTS_SUSPENDED = "service.security.authentication.failure-all-accounts-suspended";

        /// <summary>Authentication Failure – Account Suspended</summary>	
        /// <value>Description : All of the users accounts are closed.</value>
        public const string AUTHENTICATE_ACCOUNT_SUSPENDED = "service.security.authentication.failure-account-suspended";

        /// <summary>Authentication Failure – All Accounts Pending</summary>	
        /// <value>Description : All of the users accounts are pending.</value>
        public const string AUTHENTICATE_ALL_ACCOUNTS_PENDING = "service.security.authentication.failure-all-accounts-pending";

        /// <summary>Authentication Failure – Invalid Details</summary>	
        /// <value>Description : This can have multiple causes, including incorrect Login Name and incorrect password.</value>
        public const string AUTHENTICATE_INVALID_DETAILS = "service.security.authentication.failure-invalid-details";

        /// <summary>Authentication Failure – Valid Access Details</summary>	
        /// <value>Description : User has logged in with valid access details, however, the user does not have valid permissions to any accounts.</value>
        public const string AUTHENTICATE_ACCESS_DENIED = "service.security.authentication.failure-account-access-denied";

        /// <summary>Authentication Failure – Account Not Activated</summary>
        /// <value>Description : Account is pending... don’t need to login... hence unlikely you will get this error</value>
        public const string AUTHENTICATE_NOT_ACTIVATED = "service.security.authentication.failure-account-not-activated";

        /// <summary>Authentication Failure – Invalid Website</summary>
        /// <value>Description : Make a login but not using the Login API and use the wrong website header.</value>
        public const string AUTHENTICATE_INVALID_WEBSITE = "service.security.authentication.invalid-website";

        /// <summary>Authentication Failure – Invalid Application</summary>	
        /// <value>Description : A user has accessed the platform from outside L2, e.g. Wall Street Horizon.</value>
        public const string AUTHENTICATE_INVALID_APPLICATION = "service.security.authentication.invalid-application";

        /// <summary>Authentication Failure – Invalid Platform</summary>
        /// <remarks>Rn not in use!</remarks>
        public const string AUTHENTICATE_INVALID_PLATFORM = "service.security.authorisation.invalid-clientplatform";

        /// <summary>Authentication Failure – Account Disabled</summary>
        /// <value>Description : Security team disables ability to login.</value>
        public const string AUTHENTICATE_L2_DISABLED_ACCOUNT = "service.security.authentication.l2disabled.account";

        /// <summary>Authentication Failure – Generic</summary>	
        /// <value>Description : Generic exception handler.</value>
        public const string AUTHENTICATE_GENERIC = "service.security.authentication.failure-generic";

        /// <summary>
        /// Login error code that falls under the error.security prefix rather than
        /// service.security.authentication.
        /// </summary>
        public const string AUTHENTICATE_LDAP_TOKEN_INVALID = "error.security.account-token-invalid";

        /// <summary>Switch Accounts - Accounts Must Be Different</summary>	
        /// <value>
        /// Clients Comments : If you move from any trading screen and you select to ‘Logout and Change Account’ from the ‘Client’ menu and try and log into the same account (if only one account) 
        /// that you have active session for, then the system will check the active session and tell you that you are trying to log into this account but this account is actively in session.
        /// 
        /// Description : The user is switching to an account they are already logged into. For example, where a user has one account 
        /// and clicks the ‘Logout and Change Account’ menu option, but then logs in with the same account. Because users can have access to 
        /// linked and multi-fund accounts, they could log in to one account (typically the latest account), 
        /// then open another to check a different account and then try to logout/login with the one they originally used, hence why one might expect
        /// error.operation.request-processing-failed exception as the body shows.
        /// </value>
        public const string SWITCH_ACCOUNTS_NOT_DIFFERENT = "error.client.account.switch.accounts-must-be-different";

        /// <summary>Switch Accounts - Account Not Found</summary>	
        /// <value>Description : The account the user is trying to switch is suspended. This scenario shouldn’t be possible as suspended accounts will not be shown on the switch account dialog.</value>
        public const string SWITCH_ACCOUNT_SUSPENDED = "error.client.account.switch.account-suspended";

        /// <summary>Switch Accounts - Switch Failed</summary>	
        /// <value>Description : Generic switch account error.</value>
        public const string SWITCH_FAILED = "error.client.account.switch.default-account-switch-generic";

        /// <summary>Switch Accounts - Server Error</summary>	
        /// <value>Description : Generic error thrown when myAccount or myAccounts are missing.</value>
        public const string SWITCH_SERVER_ERROR = "error.client.account.switch.generic";

        /// <summary>History - Generic Error</summary>
        public const string HISTORY_GENERIC_ERROR = "error.service.retrieve.ledgerhistory.generic";

        /// <summary>History - Wrong Account</summary>
        /// <value>
        /// e.g if passed in wrong account id into query, or a dummy account. 
        /// NOTE there are some cases where query params are fine and valid from what I can see but we still get back this error.
        /// </value>
        public const string HISTORY_UNAUTHORISED = "error.security.unauthorised-access";
    }
}
