/*
 * Requests sub-accounts for a user and takes incoming business messages through
 * OnBusinessMessageReceived. It raises DownloadCompleteEvent and exposes the collected text as a
 * StringBuilder.
 */
using System;
using System.Text;


namespace CALRIRIX.Business
{
    public interface ISubAccountRequester : IDisposable
    {
        event EventHandler DownloadCompleteEvent;
        void RequestSubAccounts(string userName, string hostName, string patchVersion, string text, string mainAccountInfo);
        void OnBusinessMessageReceived(string theMessage, string theGroup, int messageId, string theServer);
        StringBuilder SubAccounts {get;}
    }
}
