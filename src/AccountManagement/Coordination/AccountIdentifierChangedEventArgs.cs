/*
 * Event data for AccountIdentifierChanged: the new account identifier, possibly null, and an
 * AccountNotesShown flag that starts false. Every handler gets the same instance, so later
 * handlers see the flag earlier ones set.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class AccountIdentifierChangedEventArgs : EventArgs
    {
        private readonly IAbstractIdentifier<IAccountDetails> _identifier;
        private bool _accountNotesShown = false;

        public AccountIdentifierChangedEventArgs(IAbstractIdentifier<IAccountDetails> identifier)
        {
            _identifier = identifier;
        }

        public IAbstractIdentifier<IAccountDetails> Identifier
        {
            get { return _identifier; }
        }

        public bool AccountNotesShown
        {
            get { return _accountNotesShown; }
            set { _accountNotesShown = value; }
        }
    }
}
