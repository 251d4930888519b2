/*
 * An exception that carries the identifier that could not be resolved and exposes it read-only
 * through Identifier.
 */
using System;

namespace CALRIRIX.Business.AccountManagement
{
    /// <summary>
    /// This exception should be thrown in case an identifier cannot be found.
    /// </summary>
    public class IdentifierNotFoundException : ApplicationException
    {
        #region Member variables
        private readonly string _identifier;
        #endregion

        #region Public properties
        public string Identifier
        {
            get { return _identifier; }
        }
        #endregion

        #region Construction
        /// <summary>
        /// The shorter constructors chain into the three-argument one, so a bare identifier gives
        /// an empty message and no inner exception; the identifier is stored as passed, null
        /// included.
        /// </summary>
        public IdentifierNotFoundException(string identifier) : this(identifier, string.Empty)
        {
        }

        public IdentifierNotFoundException(string identifier, string message) : this(identifier, message, null)
        {
        }

        public IdentifierNotFoundException(string identifier, string message, Exception innerException)
            : base(message, innerException)
        {
            _identifier = identifier;
        }
        #endregion
    }
}
