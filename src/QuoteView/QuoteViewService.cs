/*
 * Turns raw quote view messages into Quote lists. It subscribes to the shared comms layer for
 * strategy T and splits each received message into '^' tokens. It builds one Quote per tagged cell
 * and raises OnResponseReceived with the list. Requests and commits pass straight through to the
 * layer. Price cells also add their Ep value to a list handed to InstrumentDefinitionService
 * before subscribers are told.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.QuoteView
{
    public class QuoteViewService<T> : IQuoteViewService where T : IQuoteViewCommsStrategy, new()
    {
        private const char SEPERATOR = '^';
        private const char FIDSEPERATOR = '#';
        private const string PRICE_CELL = @"P";
        private const string TEXT_CELL = @"Te";
        private const string TIME_CELL = @"Ti";
        private const string TAG_TYPE = @"Ty";
        private const string TAG_EPIC = @"Ep";

        private readonly IQuoteViewComms _comms;

        public event EventHandler<EventArgs<IList<Quote>>> OnResponseReceived;

        public QuoteViewService()
        {
            #region using singleton connection

            //create the comms layer - this will ensure there is only one connection made (per process) to the quote view service
            _comms = QuoteViewCommsLayer<T>.Instance;

            //lookout for responses
            _comms.OnResponseReceived += messaging_OnMessageReceived;

            #endregion
        }

        public void StopComms()
        {
            // Detaches this service before disposing; the layer is shared by every service with
            // the same T, so Dispose deactivates it for all of them, and the next Instance access
            // creates a new one.
            _comms.OnResponseReceived -= messaging_OnMessageReceived;
            _comms.Dispose();
        }

        public void SendRequest()
        {
            if (_comms != null)
            {
                _comms.SendRequest();
            }
        }

        public void SendCommit(string data)
        {
            if (_comms != null)
            {
                _comms.SendCommitData(data);
            }
        }

        private void messaging_OnMessageReceived(object sender, string e)
        {
            var temp = e.Split(SEPERATOR);
            IList<Quote> quotes = new List<Quote>();
            var epics = new List<string>();
            for (var i = 0; i < temp.Length; i++)
            {
                // Each "Ty" token is followed by a cell type token and then a '#'-delimited field
                // string; "Ty^Te^X#2#Y#1" yields a text Quote with payload "X#2#Y#1". Cell types
                // other than P, Te and Ti are skipped.
                if (temp[i] == TAG_TYPE)
                {
                    switch (temp[i + 1])
                    {
                        case PRICE_CELL:
                            quotes.Add(new Quote(PRICE_CELL, temp[i + 2], true));
                            string values = temp[i + 2];
                            var fids = GetFidsFromMessage(values);
                            // A price cell must carry an Ep field, since the dictionary indexer
                            // throws KeyNotFoundException when the key is absent.
                            var epic = fids[TAG_EPIC];

                            epics.Add(epic);
                            break;
                        case TEXT_CELL:
                            quotes.Add(new Quote(TEXT_CELL, temp[i + 2], false));
                            break;
                        case TIME_CELL:
                            quotes.Add(new Quote(TIME_CELL, temp[i + 2], false));
                            break;
                    }
                }
            }
            // Called with every epic in the message before subscribers handle the quotes; it
            // receives an empty list when no price cell is present.
            InstrumentDefinitionService.Instance.PreGetInstrumentsWithALT(epics);
            var handler = OnResponseReceived;
            if (handler != null)
            {
                handler(this, new EventArgs<IList<Quote>>(quotes));
            }
        }

        /// <summary>
        /// Pairs alternating tokens as key and value: "X#1#Ep#ABC#" splits into X, 1, Ep, ABC and a
        /// trailing empty token, giving X→1 and Ep→ABC. A lone last token is ignored, and a
        /// repeated key makes Add throw ArgumentException.
        /// </summary>
        protected Dictionary<string, string> GetFidsFromMessage(string values)
        {
            string[] fids = values.Split(FIDSEPERATOR);
            var taggedFids = new Dictionary<string, string>(); //##### tag stored as dictionary key #####
            for (int j = 0; j < fids.Length - 1; j += 2)
            {
                taggedFids.Add((string)fids.GetValue(j), (string)fids.GetValue(j + 1));
            }
            return taggedFids;
        }
    }
}
