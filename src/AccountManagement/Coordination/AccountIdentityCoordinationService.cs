/*
 * Edits the coordinator's account identifier list through its internal accessor and raises
 * AvailableAccountIdentifiersChanged after each add, remove or clear that goes ahead.
 * UpdateIdentifier sets the coordinator's current account identifier. The service holds no state
 * of its own, so several instances over one coordinator act as one.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class AccountIdentityCoordinationService<TCoordinator> : AbstractIdentityCoordinationService<IAbstractIdentifier<IAccountDetails>>
        where TCoordinator : ICoordinator
    {
        private readonly AbstractIdentityCoordinator<TCoordinator> _identityCoordinator;

        internal AccountIdentityCoordinationService(AbstractIdentityCoordinator<TCoordinator> identityCoordinator)
        {
            _identityCoordinator = identityCoordinator;
        }

        public override void AddIdentifier(IAbstractIdentifier<IAccountDetails> identifier)
        {
            // Contains uses the identifiers' equality, which for AbstractIdentifier subclasses
            // compares IdentifierType and string; a duplicate is dropped silently and raises no
            // event.
            var exists = _identityCoordinator.AvailableAccountIdentifiers.Contains(identifier);

            if (exists)
                return;

            _identityCoordinator.AvailableAccountIdentifiers.Add(identifier);

            var list = new List<IAbstractIdentifier<IAccountDetails>>();
            list.Add(identifier);

            // The event args list only the one identifier just added.
            _identityCoordinator.OnAvailableAccountIdentifiersChanged(
                new AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>>(
                IdentifiersChangedAction.Added,
                list));
        }

        /// <summary>
        /// Matches on the string alone, ignoring IdentifierType, and returns the first match in
        /// list order or null. For example, if an AccountIdentifier "A" and then a
        /// ClientAccountIdentifier "A" were added, the AccountIdentifier is returned.
        /// </summary>
        public override IAbstractIdentifier<IAccountDetails> GetIdentifier(string identifier)
        {
            return _identityCoordinator.AvailableAccountIdentifiers.Find(
                ai => ai.Identifier == identifier);
        }

        /// <summary>
        /// Leaves the list alone: the identifier need not be available, and
        /// AccountIdentifierChanged fires even if it is already current.
        /// </summary>
        public override void UpdateIdentifier(IAbstractIdentifier<IAccountDetails> identifier)
        {
            _identityCoordinator.AccountIdentifier = identifier;
        }

        /// <summary>
        /// An absent identifier is ignored without an event; Remove drops only the first equal
        /// entry, and AddIdentifier keeps entries unique.
        /// </summary>
        public override void RemoveIdentifier(IAbstractIdentifier<IAccountDetails> identifier)
        {
            if (_identityCoordinator.AvailableAccountIdentifiers.Contains(identifier))
            {
                _identityCoordinator.AvailableAccountIdentifiers.Remove(identifier);

                var list = new List<IAbstractIdentifier<IAccountDetails>>();
                list.Add(identifier);

                _identityCoordinator.OnAvailableAccountIdentifiersChanged(
                    new AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>>(
                    IdentifiersChangedAction.Removed,
                    list));
            }
        }

        /// <summary>
        /// Returns a copy, so callers can change the list without touching the coordinator's,
        /// though the identifier objects are shared.
        /// </summary>
        public override List<IAbstractIdentifier<IAccountDetails>> GetIdentifiers()
        {
            return new List<IAbstractIdentifier<IAccountDetails>>(
                _identityCoordinator.AvailableAccountIdentifiers);
        }

        /// <summary>
        /// Raises Cleared even when the list was already empty. The args carry empty Added and
        /// Removed, so subscribers can't learn from them what was dropped.
        /// </summary>
        public override void Clear()
        {
            _identityCoordinator.AvailableAccountIdentifiers.Clear();

            _identityCoordinator.OnAvailableAccountIdentifiersChanged(
                new AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>>(
                IdentifiersChangedAction.Cleared));
        }

        /// <summary>
        /// Returns null on an empty list instead of throwing; LastOrDefault does the same.
        /// </summary>
        public override IAbstractIdentifier<IAccountDetails> FirstOrDefault()
        {
            return _identityCoordinator.AvailableAccountIdentifiers.Count > 0
                ? _identityCoordinator.AvailableAccountIdentifiers[0]
                : null;
        }

        public override IAbstractIdentifier<IAccountDetails> LastOrDefault()
        {
            int count = _identityCoordinator.AvailableAccountIdentifiers.Count;

            return count > 0
                ? _identityCoordinator.AvailableAccountIdentifiers[count - 1]
                : null;
        }

        public override int Count
        {
            get { return _identityCoordinator.AvailableAccountIdentifiers.Count; }
        }
    }
}
