/*
 * Event data for IdentifierChanged, carrying the new current identifier, which may be null because
 * the setter passes any value through.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class IdentifierChangedEventArgs : EventArgs
    {
        private readonly IAbstractIdentifier _identifier;

        public IdentifierChangedEventArgs(IAbstractIdentifier identifier)
        {
            _identifier = identifier;
        }

        public IAbstractIdentifier Identifier
        {
            get { return _identifier; }
        }
    }
}
