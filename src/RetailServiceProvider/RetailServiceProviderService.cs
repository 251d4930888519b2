/*
 * Creates quote subscriptions through the Begin/End async pattern. BeginGetQuotes takes a new
 * quote number and builds a request from the caller's values plus the account's user names and
 * order prefix. A background thread then creates a subscription with a 15-second expiration and
 * completes the AsyncResult with it. EndGetQuotes reads that result back. GetQuotes wraps both
 * with a bounded wait. The returned subscription is not yet subscribed; the caller must call
 * Subscribe to send the request.
 */
using System;
using System.Globalization;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderService : IRetailServiceProviderService
    {
        private readonly AccountManager _accountManager;

        public RetailServiceProviderService()
        {
            _accountManager = AccountManager.Instance;
        }

        public IAsyncResult BeginGetQuotes(string identifier, TradeDirection direction, decimal volume, string currency, string country, string symbol, string securityExchange, string securityIdSource, string securityId, string siteType, AsyncCallback asyncCallback, object state)
        {
            // The new quote number, formatted with the invariant culture, becomes the part after
            // the dash in the request's QuoteRequestId.
            string quoterNum = UserManager.NewQuoteNum().ToString(CultureInfo.InvariantCulture);
            AsyncResult<IRetailServiceProviderQuoteSubscription> asyncResult = new AsyncResult<IRetailServiceProviderQuoteSubscription>(asyncCallback, state);
            RetailServiceProviderQuoteRequest retailServiceProviderQuoteRequest = new RetailServiceProviderQuoteRequest(_accountManager.L2UserName, _accountManager.UserName, _accountManager.ClientOrderPrefix, quoterNum, identifier, direction, volume, currency, country, symbol, securityExchange, securityIdSource, securityId, siteType, asyncResult);
            // A background thread does not keep the process alive if it is still running at
            // shutdown.
            Thread thread = new Thread(() => GetQuotesInternal(retailServiceProviderQuoteRequest));
            thread.IsBackground = true;
            thread.Start();
            return asyncResult;
        }

        private static void GetQuotesInternal(RetailServiceProviderQuoteRequest retailServiceProviderQuoteRequest)
        {
            IRetailServiceProviderQuoteSubscription retailServiceProviderQuoteSubscription = new RetailServiceProviderQuoteSubscription(retailServiceProviderQuoteRequest, TimeSpan.FromSeconds(15.0));
            // Stores the unsubscribed subscription in the AsyncResult; EndGetQuotes retrieves it
            // with GetOperationResult.
            retailServiceProviderQuoteRequest.AsyncResult.SetOperationResult(retailServiceProviderQuoteSubscription, false);
        }

        public IRetailServiceProviderQuoteSubscription EndGetQuotes(IAsyncResult asyncResult)
        {
            // The cast throws InvalidCastException if the argument was not produced by
            // BeginGetQuotes.
            AsyncResult<IRetailServiceProviderQuoteSubscription> responseAsyncResult = (AsyncResult<IRetailServiceProviderQuoteSubscription>)asyncResult;
            IRetailServiceProviderQuoteSubscription retailServiceProviderQuoteSubscription = responseAsyncResult.GetOperationResult();
            return retailServiceProviderQuoteSubscription;
        }

        public IRetailServiceProviderQuoteSubscription GetQuotes(string identifier, TradeDirection direction, decimal volume, string currency, string country, string symbol, string securityExchange, string securityIdSource, string securityId, string siteType, int millisecondsTimeout, out bool timedOut)
        {
            IAsyncResult asyncResult = BeginGetQuotes(identifier, direction, volume, currency, country, symbol, securityExchange, securityIdSource, securityId, siteType, null, null);
            // WaitOne returns false when the timeout passes first; Timeout.Infinite (-1) waits
            // without limit.
            timedOut = !asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout);

            // On timeout a fresh Empty subscription is returned; the worker still completes its
            // own AsyncResult, which no one reads.
            if (timedOut) return RetailServiceProviderQuoteSubscription.Empty;

            IRetailServiceProviderQuoteSubscription retailServiceProviderQuoteSubscription = EndGetQuotes(asyncResult);
            return retailServiceProviderQuoteSubscription;
        }
    }
}
