/*
 * Supplies logon FIX messages without any network download. RequestData returns at once and queues
 * DataLoader on the thread pool, which raises OnFixUpdate twice in order: first a message built
 * from the web service info, then one from the Secom info. Completion is never reported, and
 * cancel and dispose do nothing.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Threading;

namespace CALRIRIX.Business
{
    internal class LocalMessageUserDefinitionFixLogon_Requester : IFixMessageRequester
    {
        public event EventHandler<EventArgs<FixMessage>> OnFixUpdate;
        public void RequestData()
        {
            if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.DEBUG, "RequestData");

            // The unsafe variant does not carry the caller's execution context to the worker
            // thread.
            ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(DataLoader), null);
        }

        void DataLoader(object notUsed)
        {
            if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.DEBUG, "DataLoader");

            FixMessage fm = new FixMessage(LogonInfo.Instance.WebServiceInfo);
            // Raised with no null check, so a handler must be subscribed before RequestData is
            // called.
            OnFixUpdate(this, new EventArgs<FixMessage>(fm));


            fm = new FixMessage(LogonInfo.Instance.SecomInfo);
            OnFixUpdate(this, new EventArgs<FixMessage>(fm));
        }

        public void CancelRequest()
        {
        }

        public bool DownloadComplete
        {
            get { return false; }
        }

        /// <summary>
        /// Empty accessors discard subscriptions, so this event never fires.
        /// </summary>
        event System.Windows.Forms.MethodInvoker IFixMessageRequester.OnDownloadComplete { add { } remove { } }

        public void Dispose()
        {
        }

        public static IFixMessageRequester CreateInstance()
        {
            return new LocalMessageUserDefinitionFixLogon_Requester();
        }
    }
}
