// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// An object known by a primary key.
    /// </summary>
    public interface IL2Object
    {
        string GetPrimaryKey();
    }

    /// <summary>
    /// An object kept up to date from FIX messages. Process returns the change set, or null when the
    /// message changed nothing.
    /// </summary>
    public interface IFixObject : IL2Object
    {
        IUpdate Process(FixMessage message);
    }
}

namespace CALRIRIX.GeneralFunctionLibrary.Fix
{
    /// <summary>
    /// Source of the FIX messages that feed a FixObjectCollectionUpdateService.
    /// </summary>
    public interface IFixMessageRequester
    {
        event EventHandler<EventArgs<FixMessage>> OnFixUpdate;

        event MethodInvoker OnDownloadComplete;

        bool DownloadComplete { get; }

        void RequestData();

        void CancelRequest();
    }

    /// <summary>
    /// Makes and checks the objects of a FixObjectCollectionUpdateService.
    /// </summary>
    public interface IFixMessageClassFactory
    {
        /// <summary>
        /// The key the message's object is stored under, or null when the message has none.
        /// </summary>
        string GetPrimaryKey(FixMessage message);

        string GetExchangeSymbol(FixMessage message);

        IFixObject CreateInstance(string strPrimaryKey, string strFactoryKey);

        /// <summary>
        /// A new object for a message whose key is not yet known, or null when none should be made.
        /// </summary>
        IFixObject CreateInstance(FixMessage message);

        /// <summary>
        /// False when the message must not be applied to the existing object.
        /// </summary>
        bool ValidateUpdateMessage(FixMessage message, IFixObject obj);

        /// <summary>
        /// For a message that failed validation: a message that rebuilds the object, or null.
        /// </summary>
        FixMessage ForceReinsert(FixMessage message, IFixObject obj);
    }
}
