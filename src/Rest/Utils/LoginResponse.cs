/*
 * Carries the fields of a login reply: the account list, authentication status, client details, an
 * optional custom message, session and user data, and the address. Every property simply stores
 * and returns what it is given, with no checks.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.Utils
{
    public class LoginResponse : AccountLoginInfo
    {
        private List<AccountDetails> _accounts;
        private string _authenticationStatus;
        private string _latestClientVersion;
        private string _clientId;
        private string _clientType;
        private CustomMessage _customMessage;
        private string _chartFormat;
        private string _jSessionId;
        private Boolean _playDealerLogin;
        private string _kek;
        private string _l2UserName;
        private List<string> _userRoles;
        private string _ipAddress;

        /// <summary>
        /// Returns the held list itself, so changes a caller makes to it are seen through this
        /// response.
        /// </summary>
        public List<AccountDetails> accounts
        {
            get { return _accounts; }
            set { this._accounts = value; }
        }

        public string authenticationStatus
        {
            get { return this._authenticationStatus; }
            set { this._authenticationStatus = value; }
        }

        public string latestClientVersion
        {
            get { return this._latestClientVersion; }
            set { this._latestClientVersion = value; }
        }

        public string clientId
        {
            get { return this._clientId; }
            set { this._clientId = value; }
        }

        public string clientType
        {
            get { return this._clientType; }
            set { this._clientType = value; }
        }

        /// <summary>
        /// May be null when no custom message was set.
        /// </summary>
        public CustomMessage customMessage
        {
            get { return this._customMessage; }
            set { this._customMessage = value; }
        }

        public string chartFormat
        {
            get { return this._chartFormat; }
            set { this._chartFormat = value; }
        }

        public string jSessionId
        {
            get { return this._jSessionId; }
            set { this._jSessionId = value; }
        }

        public Boolean playDealerLogin
        {
            get { return this._playDealerLogin; }
            set { this._playDealerLogin = value; }
        }

        public string kek
        {
            get { return this._kek; }
            set { this._kek = value; }
        }

        public string L2UserName
        {
            get { return this._l2UserName; }
            set { this._l2UserName = value; }
        }

        public List<string> UserRoles
        {
            get { return _userRoles; }
            set { _userRoles = value; }
        }

        public String ipAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
    }
}
