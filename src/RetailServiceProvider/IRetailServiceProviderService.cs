/*
 * Offers quotes in two styles. BeginGetQuotes and EndGetQuotes follow the IAsyncResult pattern,
 * where the end call takes the handle that the begin call returned. GetQuotes instead blocks for
 * up to the given number of milliseconds and reports expiry through its out flag.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public interface IRetailServiceProviderService
    {
        IAsyncResult BeginGetQuotes(string identifier, TradeDirection direction, decimal volume, string currency, string country, string symbol, string securityExchange, string securityIdSource, string securityId, string siteType, AsyncCallback asyncCallback, object state);
        IRetailServiceProviderQuoteSubscription EndGetQuotes(IAsyncResult asyncResult);
        IRetailServiceProviderQuoteSubscription GetQuotes(string identifier, TradeDirection direction, decimal volume, string currency, string country, string symbol, string securityExchange, string securityIdSource, string securityId, string siteType, int millisecondsTimeout, out bool timedOut);
    }
}
