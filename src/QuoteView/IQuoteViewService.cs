/*
 * Quote view service: it sends requests and commits, stops comms, and delivers responses as a list
 * of Quote objects.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.QuoteView
{
    public interface IQuoteViewService
    {
        void StopComms();
        void SendRequest();
        void SendCommit(string data);

        event EventHandler<EventArgs<IList<Quote>>> OnResponseReceived;
    }
}
