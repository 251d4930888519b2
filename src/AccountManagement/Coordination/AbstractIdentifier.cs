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
        /// ignored. This method does not override object.Equals.
        /// </summary>
        public bool Equals(IAbstractIdentifier other)
        {
            if (other == null) return false;

            return IdentifierType == other.IdentifierType && Identifier == other.Identifier;
        }

        public abstract IdentifierType IdentifierType { get; }

        #endregion
    }
}
