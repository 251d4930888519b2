/*
 * Sets out the operations every identity coordination service offers over one identifier list:
 * add, look up by string, remove, copy, clear, first, last and count. UpdateIdentifier, in both
 * shown subclasses, sets the coordinator's current identifier instead of editing the list.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public abstract class AbstractIdentityCoordinationService<T> where T : IAbstractIdentifier
    {
        protected AbstractIdentityCoordinationService()
        { }

        public abstract void AddIdentifier(T identifier);
        public abstract T GetIdentifier(string identifier);
        public abstract void UpdateIdentifier(T identifier);
        public abstract void RemoveIdentifier(T identifier);
        public abstract List<T> GetIdentifiers();
        public abstract void Clear();
        public abstract T FirstOrDefault();
        public abstract T LastOrDefault();

        public abstract int Count { get; }
    }
}
