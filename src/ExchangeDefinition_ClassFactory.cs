#region Using directives

using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

#endregion



namespace CALRIRIX.Business
{
    /// <summary>
    /// Builds ExchangeDefinition objects keyed by ExchangeSymbol for the collection update service.
    /// </summary>
    public class ExchangeDefinition_ClassFactory : IFixMessageClassFactory, IDisposable
    {
        /// <summary>
        /// Instantiate a factory to pass to Collection Update Handler constructor.
        /// </summary>
        /// <returns></returns>
        public static IFixMessageClassFactory GetFactory()
        {
            return new ExchangeDefinition_ClassFactory();
        }

        #region Interface_IFixMessageClassFactory

        /// <summary>
        /// strFactoryKey is not used.
        /// </summary>
        public IFixObject CreateInstance(string strPrimaryKey, string strFactoryKey)
        {
            return new ExchangeDefinition((strPrimaryKey));
        }

        public bool ValidateUpdateMessage(FixMessage message, IFixObject obj)
        {
            // Every update message is accepted for any object.
            return true;
        }
        /// <summary>
        /// Retrieve Primary Key from FixMessage
        /// </summary>
        /// <param name="message"></param>
        /// <returns>Primary Key if successful else null</returns>
        public string GetPrimaryKey(FixMessage message)
        {
            string strPrimaryKey;
            message.TryGet(FixTag.ExchangeSymbol, out strPrimaryKey);
            return (strPrimaryKey);
        }

        public string GetExchangeSymbol(FixMessage message)
        {
            if (message.Exists(FixTag.ExchangeSymbol))
            {
                return(message.Get(FixTag.ExchangeSymbol));
            }
            return null;
        }
        /// <summary>
        /// Instantiate a new ExchangeDefinition if the FixMessage passes validation
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public IFixObject CreateInstance(FixMessage message)
        {
            string str;
            // A message with Delete "Y" creates no object. A missing tag or any other value,
            // including "y", does create one.
            message.TryGet(FixTag.Delete, out str);
            if ("Y" != str)
            {
                return CreateInstance(GetPrimaryKey(message), null);
            }

            return null;
        }

        public FixMessage ForceReinsert(FixMessage Message, IFixObject obj)
        {
            return null;
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
