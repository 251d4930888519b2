/*
 * Edits the coordinator's general identifier list through its internal accessor and raises
 * AvailableIdentifiersChanged after each add, remove or clear that goes ahead. UpdateIdentifier
 * sets the coordinator's current identifier. The service holds no state of its own, so several
 * instances over one coordinator act as one.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class ClientIdentityCoordinationService<TCoordinator> : AbstractIdentityCoordinationService<IAbstractIdentifier> where TCoordinator : ICoordinator
    {
        private readonly AbstractIdentityCoordinator<TCoordinator> _identityCoordinator;

        internal ClientIdentityCoordinationService(AbstractIdentityCoordinator<TCoordinator> identityCoordinator)
        {
            _identityCoordinator = identityCoordinator;
        }

        public override void AddIdentifier(IAbstractIdentifier identifier)
        {
            // For AbstractIdentifier subclasses equality compares IdentifierType and string, so a
            // ClientIdentifier and a DeferredIdentifier with the same string can both be present;
            // a true duplicate is ignored with no event.
            bool exists = _identityCoordinator.AvailableIdentifiers.Contains(identifier);

            if (exists)
                return;

            _identityCoordinator.AvailableIdentifiers.Add(identifier);

            var list = new List<IAbstractIdentifier>();
            list.Add(identifier);

            var args = new AvailableIdentifiersChangedEventArgs<IAbstractIdentifier>(IdentifiersChangedAction.Added, list);

            _identityCoordinator.OnAvailableIdentifiersChanged(args);
        }

        /// <summary>
        /// Compares strings only, so with several kinds sharing a string the earliest added wins;
        /// null if none match.
        /// </summary>
        public override IAbstractIdentifier GetIdentifier(string identifier)
        {
            return _identityCoordinator.AvailableIdentifiers.Find(
                ai => ai.Identifier == identifier);
        }

        /// <summary>
        /// Uses the internal setter, raising IdentifierChanged even when the list lacks the
        /// identifier or it is already current.
        /// </summary>
        public override void UpdateIdentifier(IAbstractIdentifier identifier)
        {
            _identityCoordinator.Identifier = identifier;
        }

        /// <summary>
        /// Nothing happens, and no event is raised, when the identifier is absent.
        /// </summary>
        public override void RemoveIdentifier(IAbstractIdentifier identifier)
        {
            if (_identityCoordinator.AvailableIdentifiers.Contains(identifier))
            {
                _identityCoordinator.AvailableIdentifiers.Remove(identifier);

                var list = new List<IAbstractIdentifier>();
                list.Add(identifier);

                var args = new AvailableIdentifiersChangedEventArgs<IAbstractIdentifier>(IdentifiersChangedAction.Removed, list);

                _identityCoordinator.OnAvailableIdentifiersChanged(args);
            }
        }

        /// <summary>
        /// A copy of the list: changing it leaves the coordinator's list alone, but the identifier
        /// objects are shared.
        /// </summary>
        public override List<IAbstractIdentifier> GetIdentifiers()
        {
            return new List<IAbstractIdentifier>(_identityCoordinator.AvailableIdentifiers);
        }

        /// <summary>
        /// Cleared is raised even on an empty list, with empty Added and Removed.
        /// </summary>
        public override void Clear()
        {
            _identityCoordinator.AvailableIdentifiers.Clear();

            _identityCoordinator.OnAvailableIdentifiersChanged(
                new AvailableIdentifiersChangedEventArgs<IAbstractIdentifier>(
                IdentifiersChangedAction.Cleared));
        }

        /// <summary>
        /// Returns null on an empty list instead of throwing, as LastOrDefault does.
        /// </summary>
        public override IAbstractIdentifier FirstOrDefault()
        {
            return _identityCoordinator.AvailableIdentifiers.Count > 0
                ? _identityCoordinator.AvailableIdentifiers[0]
                : null;
        }

        public override IAbstractIdentifier LastOrDefault()
        {
            int count = _identityCoordinator.AvailableIdentifiers.Count;

            return count > 0
                ? _identityCoordinator.AvailableIdentifiers[count - 1]
                : null;
        }

        public override int Count
        {
            get { return _identityCoordinator.AvailableIdentifiers.Count; }
        }
    }
}
