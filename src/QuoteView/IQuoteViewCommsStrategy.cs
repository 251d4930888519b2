/*
 * Disposable quote view comms strategy that can be activated and deactivated, requests data,
 * commits a data string and raises OnQuoteViewMessageReceived.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business.QuoteView
{
    public interface IQuoteViewCommsStrategy : System.IDisposable
    {
        void Activate();
        void Deactivate();
        void RequestData();
        void CommitData(string data);

        event StringEventHandler OnQuoteViewMessageReceived;
    }
}
