/*
 * Feeds stored logon details to subscribers as FIX messages. RequestData queues DataLoader on the
 * thread pool, and that worker raises OnFixUpdate twice: first with a message built from
 * LogonInfo's web-service info, then with one built from its Secom info. Completion is never
 * reported: the interface event drops its subscribers and DownloadComplete is always false, while
 * cancel and dispose do nothing.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System.Windows.Forms;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Request data from FIX Logon
    /// </summary>
    public class LocalMessageUserDefinitionFixLogonRequester : ILocalMessageUserDefinitionFixLogonRequester, IFixMessageRequester, IDisposable
    {
        /// <summary>
        /// Handlers added through IFixMessageRequester are discarded, so they are never called.
        /// </summary>
        event MethodInvoker IFixMessageRequester.OnDownloadComplete
        {
            add { }
            remove { }
        }

        public event EventHandler< EventArgs<FixMessage>> OnFixUpdate;

        /// <summary>
        /// Starts the request data
        /// </summary>
        public void RequestData()
        {
            if (GeneralFunctionLibrary.Logger.Logger.IsDebugEnabled())
                GeneralFunctionLibrary.Logger.Logger.Log(LogLevel.Debug, "RequestData");

            // RequestData returns at once, and OnFixUpdate handlers run on a pool thread.
            ThreadPool.UnsafeQueueUserWorkItem(DataLoader, null);
        }

        private void DataLoader(object notUsed)
        {
            if (GeneralFunctionLibrary.Logger.Logger.IsDebugEnabled())
                GeneralFunctionLibrary.Logger.Logger.Log(LogLevel.Debug, "DataLoader");

            var msgWebLoginInfo = new FixMessage(LogonInfo.Instance.WebServiceInfo);
            OnFixUpdate(this, new EventArgs<FixMessage>(msgWebLoginInfo));

            var msgSecomLoginInfo = new FixMessage(LogonInfo.Instance.SecomInfo);
            OnFixUpdate(this, new EventArgs<FixMessage>(msgSecomLoginInfo));
        }

        public void CancelRequest()
        {

        }

        public bool DownloadComplete => false;

        public void Dispose()
        {
        }
    }
}
