namespace CALRIRIX.Business.AccountManagement.Coordination
{
    /// <summary>
    /// Base identifier: a string key plus optional details that can be loaded later.
    /// </summary>
    public abstract class AbstractIdentifier<T> : IAbstractIdentifier<T>
        where T : class
    {
        private readonly string _identifier;
        private T _details;

        protected AbstractIdentifier(string identifier)
            : this(identifier, null)
        { }

        protected AbstractIdentifier(string identifier, T details)
        {
            _identifier = identifier;
            _details = details;
        }

        #region IAbstractIdentifier<T> Members

        public string Identifier
        {
            get { return _identifier; }
        }

        /// <summary>
        /// True once Details is non-null. Setting Details back to null makes the identifier
        /// unloaded again.
        /// </summary>
        public bool IsLoaded
        {
            get { return _details != null; }
        }

        public T Details
        {
            get { return _details; }
            set { _details = value; }
        }

        /// <summary>
        /// Two identifiers are equal when both their type and their string match; Details are
        /// ignored. object.Equals and GetHashCode follow it, so lists and dictionaries of the
        /// generic interface match the same way.
        /// </summary>
        public bool Equals(IAbstractIdentifier other)
        {
            if (other == null) return false;

            return IdentifierType == other.IdentifierType && Identifier == other.Identifier;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IAbstractIdentifier);
        }

        public override int GetHashCode()
        {
            return IdentifierType.GetHashCode() ^ (Identifier ?? string.Empty).GetHashCode();
        }

        public abstract IdentifierType IdentifierType { get; }

        #endregion
    }
}
