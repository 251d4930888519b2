/*
 * Thrown by the quote parser when a required FIX entry is missing. It carries no message.
 */
using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderQuoteException : Exception
    {
        public RetailServiceProviderQuoteException()
            : base()
        {
        }
    }
}
