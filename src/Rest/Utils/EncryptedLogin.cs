using System;

namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// Login request that records whether the supplied credentials are already encrypted, plus an
    /// optional session reason.
    /// </summary>
    public class EncryptedLogin : Login
    {
        public EncryptedLogin(string username, string password)
            : base(username, password)
        {
            // This form marks the credentials as already encrypted.
            _enc = true;
        }

        /// <summary>
        /// This form leaves enc false, so the credentials are not marked as encrypted.
        /// </summary>
        public EncryptedLogin(string username, string password, string reason)
            : base(username, password)
        {
            _reason = reason;
            _enc = false;
        }

        /// <summary>
        /// This class never assigns it, so advertisingId always reads null.
        /// </summary>
        private readonly string _advertisingId = null;
        /// <summary>
        /// WEB Advertising Identifier.
        /// </summary>
        public string advertisingId
        {
            get
            {
                return _advertisingId;
            }
        }

        private readonly Boolean _enc = false;
        /// <summary>
        /// Password already encrypted. In such case, these parameters are expected to be base64 encoded, and should be decoded
        /// and decrypted in the server side.
        /// </summary>
        public Boolean enc
        {
            get
            {
                return _enc;
            }
        }

        private readonly string _reason = null;
        /// <summary>
        /// When not null it is going to be used like the reason to start a session, otherwise is going to be used "LOGIN" like default reason.
        /// </summary>
        public String reason
        {
            get
            {
                return _reason;
            }
        }
    }
}
