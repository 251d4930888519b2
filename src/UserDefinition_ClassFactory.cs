/*
 * Every message maps to the same key, and every request for an object returns a fresh
 * UserDefinition. As a result, the collection service keeps a single definition that each logon or
 * user message updates.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Every logon or user message belongs to the one UserDefinition, kept under the key
    /// "UserManager".
    /// </summary>
    public class UserDefinition_ClassFactory : IUserDefinition_ClassFactory, IDisposable
    {
        internal const string PrimaryKey = "UserManager";

        /// <summary>
        /// Both arguments are ignored, so each call returns a new, empty UserDefinition whatever
        /// key is passed.
        /// </summary>
        public IFixObject CreateInstance(string strPrimaryKey, string strFactoryKey)
        {
            return new UserDefinition();
        }

        public IFixObject CreateInstance(FixMessage message)
        {
            return CreateInstance(GetPrimaryKey(message), null);
        }

        /// <summary>
        /// Every update is accepted without any check, so any message that reaches the service is
        /// applied to the one definition.
        /// </summary>
        public bool ValidateUpdateMessage(FixMessage message, IFixObject obj)
        {
            return true;
        }

        public string GetPrimaryKey(FixMessage message)
        {
            return PrimaryKey;
        }

        public string GetExchangeSymbol(FixMessage message)
        {
            return null;
        }

        public FixMessage ForceReinsert(FixMessage Message, IFixObject obj)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
