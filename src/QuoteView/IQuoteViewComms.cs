/*
 * Disposable channel for quote view traffic: it sends a request or a commit data string and raises
 * OnResponseReceived.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using System;

namespace CALRIRIX.Business.QuoteView
{
    public interface IQuoteViewComms : IDisposable
    {
        void SendRequest();
        void SendCommitData(string data);
        
        event StringEventHandler OnResponseReceived;
    }
}
