/*
 * Parses the text responses of a shared comms layer into Quote lists and forwards outgoing
 * requests and commit data to that layer. The constructor takes the layer's Instance for the
 * strategy type T and attaches messaging_OnMessageReceived. That handler splits each response on
 * '^' and reads every "Ty" token as a tag followed by a cell type and a value. Price, text and
 * time cells each become one Quote. The whole list is then raised through OnResponseReceived.
 * StopComms detaches the handler before disposing the layer.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business.QuoteView
{
    /// <summary>
    /// The new() constraint on T lets QuoteViewCommsLayer&lt;T&gt; create the strategy. The layer
    /// used depends only on the closed type T.
    /// </summary>
    public class QuoteViewMockService<T> : IQuoteViewService where T : IQuoteViewCommsStrategy, new()
    {
        private const string PRICE_CELL = "P";
        private const string TEXT_CELL = "Te";
        private const string TIME_CELL = "Ti";
        private const char SEPERATOR = '^';
        private const string TAG_TYPE = "Ty";
        private const string TAG_EPIC = "Ep";
        private const char FIDSEPERATOR = '#';

        private readonly IQuoteViewComms _comms;

        public event EventHandler<EventArgs<IList<Quote>>> OnResponseReceived;

        public QuoteViewMockService()
        {
            _comms = QuoteViewCommsLayer<T>.Instance;
            // The handler is attached in the constructor, so responses can arrive before a caller
            // subscribes to OnResponseReceived; such responses are parsed and then dropped at the
            // handler check below.
            _comms.OnResponseReceived += messaging_OnMessageReceived;
        }

        public void StopComms()
        {
            // Detaching before Dispose stops further responses from being parsed while the layer
            // is torn down.
            _comms.OnResponseReceived -= messaging_OnMessageReceived;
            _comms.Dispose();
        }

        public void SendRequest()
        {
            if(_comms !=null)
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
            // Example: "Ty^P^Ep#VOD^Ty^Ti^12:00" splits into [Ty, P, Ep#VOD, Ty, Ti, 12:00]. The
            // tag at index 0 gives a price quote with value "Ep#VOD", and the tag at index 3 gives
            // a time quote with value "12:00".
            string[] splitMessage = e.Split(SEPERATOR);

            IList<Quote> result = new List<Quote>();
            List<string> epics = new List<string>();

            for (int i = 0;i<splitMessage.Length;i++)
            {
                // Every token is tested, not only those at tag positions, so a value equal to "Ty"
                // is also read as a tag. A "Ty" among the last two tokens makes i + 1 or i + 2 run
                // past the array and throws IndexOutOfRangeException.
                if(splitMessage[i] == TAG_TYPE)
                {
                    string type = splitMessage[i + 1];
                    switch(type)
                    {
                        case PRICE_CELL:
                            // Only price quotes are created with active set to true; cell types
                            // not matched by the switch are skipped without a quote.
                            result.Add(new Quote(PRICE_CELL, splitMessage[i + 2], true));

                            string fidString = splitMessage[i + 2];
                            Dictionary<string, string> fids = GetFidsFromMessage(fidString);

                            // A price value without an "Ep" key throws KeyNotFoundException here,
                            // and that aborts the whole response.
                            string epic = fids[TAG_EPIC];
                            epics.Add(epic);

                            break;
                        case TEXT_CELL:
                            result.Add(new Quote(TEXT_CELL, splitMessage[i + 2], false));
                            break;
                        case TIME_CELL:
                            result.Add(new Quote(TIME_CELL, splitMessage[i + 2], false));
                            break;
                    }
                }
            }


            // Copying the delegate to a local first means an unsubscription between the null check
            // and the call cannot make the call hit null.
            EventHandler<EventArgs<IList<Quote>>> handler = OnResponseReceived;

            if (handler != null)
            {
                handler(this, new EventArgs<IList<Quote>>(result));
            }
        }

        /// <summary>
        /// Reads alternating key and value tokens separated by '#'. For example, "Ep#VOD#Bid#100"
        /// gives {Ep: VOD, Bid: 100}. The bound Length - 1 drops an unpaired trailing key, so
        /// "Ep#VOD#X" gives only {Ep: VOD}. A repeated key makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        protected Dictionary<string, string> GetFidsFromMessage(string values)
        {
            string[] splitValues = values.Split(FIDSEPERATOR);
            Dictionary<string, string> fidValues = new Dictionary<string, string>();

            for (int i = 0; i < splitValues.Length - 1; i = i + 2)
            {
                fidValues.Add((string)splitValues.GetValue(i), (string)splitValues.GetValue(i + 1));
            }
            return fidValues;
        }
    }

    /// <summary>
    /// Immutable holder for one parsed cell: its type code, its raw value text, and whether it is
    /// active (true only for price cells in the parser above).
    /// </summary>
    public class Quote
    {
        private readonly string _quoteType;
        private readonly string _quoteValue;
        private readonly bool _active;

        public Quote(string quoteType, string quoteValue,bool active)
        {
            _quoteType = quoteType;
            _quoteValue = quoteValue;
            _active = active;
        }

        public bool Active
        {
            get { return _active; }
        }

        public string QuoteValue
        {
            get { return _quoteValue; }
        }

        public string QuoteType
        {
            get { return _quoteType; }
        }
    }

}
