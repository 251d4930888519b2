/*
 * Client lookup service with a blocking ClientLookup and a Begin/End asynchronous pair, both
 * yielding IClientDetails.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Clients
{
    public interface IClientDetailsService
    {
        IAsyncResult BeginClientLookup(string client, AsyncCallback asyncCallback, object state);
        IClientDetails EndClientLookup(IAsyncResult asyncResult);
        IClientDetails ClientLookup(string client);
    }
}
