/*
 * Stands in for a real quote view connection: nothing connects, and each request or commit is
 * turned straight back into a received message on the caller's thread. RequestData sends null, so
 * subscribers get a fixed built-in message, while CommitData echoes the committed text. Before
 * delivery the text passes through a one-way quote swap. Any exception raised during delivery,
 * including one thrown by a subscriber, is logged and not passed back to the caller.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.QuoteView
{
    public class QuoteViewCommsMockStrategy : IQuoteViewCommsStrategy, IDisposable
    {
        public event StringEventHandler OnQuoteViewMessageReceived;

        /// <summary>
        /// Nothing to start, because responses are produced synchronously inside RequestData and
        /// CommitData.
        /// </summary>
        public void Activate()
        {            
            //NOOP
        }

        /// <summary>
        /// Dispose(bool) does nothing, so deactivating only suppresses finalization; subscribers
        /// stay attached and later requests are still answered.
        /// </summary>
        public void Deactivate()
        {
            Dispose();
        }

        public void RequestData()
        {
            // Null selects the built-in message in ProcessResponseMessage.
            SendMessage(null);
        }

        public void CommitData(string data)
        {
            SendMessage(data);
        }

        /// <summary>
        /// The catch also covers subscriber code, so a listener that fails while parsing a message
        /// has its error logged instead of thrown out of RequestData or CommitData.
        /// </summary>
        private void SendMessage(string data)
        {
            try
            {
                ProcessResponseMessage(data);
            }
            catch (Exception ex)
            {
                Logger.LogError(@"Error sending Quote View message!", ex);
            }
        }

        private void ProcessResponseMessage(string data)
        {
            // Copied to a local so a subscriber removed by another thread between the null check
            // and the call cannot leave a null delegate to invoke.
            var handler = OnQuoteViewMessageReceived;

            if (handler != null)
            {
                // Null or empty input, as sent by RequestData, is replaced by the built-in
                // message; with no subscriber nothing is built or sent at all. Because of this
                // substitution EscapeChars never receives null.
                string mocktest = !string.IsNullOrEmpty(data) ?
                data :
                @"CDT^07/09/2011 10:27^CU^user001^Ty^Ti^X#1#Y#1#Bg#-340667#^Ty^Te^X#2#Y#1#Bg#-8355585#Tx#boo#Ju#MiddleCenter^Ty^Te^X#3#Y#1#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#1#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#1#Bg#-16711936#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#6#Y#1#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#2#Bg#-2950995#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#2#Y#2#Bg#-6422529#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#3#Y#2#Bg#-2950995#Tx#\\za#Ju#MiddleCenter^Ty^Te^X#4#Y#2#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#2#Bg#-16711936#Tx#Enter text here#Ju#MiddleCenter^Ty^P^X#6#Y#2#Bg#-10987432#Ep#RBS.L#Fi#2^Ty^Te^X#1#Y#3#Bg#-2950995#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#2#Y#3#Bg#-6422529#Tx#L2 sucks#Ju#MiddleRight^Ty^Te^X#3#Y#3#Bg#-2950995#Tx#uhui#Ju#MiddleCenter^Ty^P^X#4#Y#3#Bg#-2950995#Ep#CS.D.EURUSD.CFD.IP#Fi#4^Ty^Te^X#5#Y#3#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#3#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#4#Bg#-2950995#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#2#Y#4#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#4#Bg#-2950995#Tx#Enter text here#Ju#MiddleCenter^Ty^P^X#4#Y#4#Bg#-2950995#Ep#IGG.L#Fi#1^Ty^Te^X#5#Y#4#Bg#-16711936#Tx#I don't#Ju#MiddleCenter^Ty^Te^X#6#Y#4#Bg#-16711936#Tx#like cricket#Ju#MiddleCenter^Ty^Te^X#1#Y#5#Bg#-2950995#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#2#Y#5#Bg#-6422529#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#3#Y#5#Bg#-47361#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#4#Y#5#Bg#-47361#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#5#Y#5#Bg#-256#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#6#Y#5#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#6#Bg#-2950995#Tx#blah#Ju#MiddleCenter^Ty^Te^X#2#Y#6#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#6#Bg#-47361#Tx#Enter text here#Ju#MiddleCenter^Ty^P^X#4#Y#6#Bg#-47361#Ep#VOD.L#Fi#4^Ty^Te^X#5#Y#6#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#6#Bg#-10987432#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#7#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#2#Y#7#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#7#Bg#-16402438#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#4#Y#7#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#7#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#7#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#8#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#2#Y#8#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#8#Bg#-16402438#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#4#Y#8#Bg#-16402438#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#5#Y#8#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#8#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#9#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#2#Y#9#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#9#Bg#-47361#Tx#What#Ju#MiddleCenter^Ty^Te^X#4#Y#9#Bg#-47361#Tx#are#Ju#MiddleCenter^Ty^Te^X#5#Y#9#Bg#-16711936#Tx#Blah#Ju#MiddleCenter^Ty^Te^X#6#Y#9#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#10#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#2#Y#10#Bg#-6422529#Tx#Awaiting data#Ju#MiddleCenter^Ty^Te^X#3#Y#10#Bg#-47361#Tx#you#Ju#MiddleCenter^Ty^Te^X#4#Y#10#Bg#-47361#Tx#looking at#Ju#MiddleCenter^Ty^Te^X#5#Y#10#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#10#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#11#Bg#-2950995#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#2#Y#11#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#11#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#11#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#11#Bg#-16711936#Tx#whww#Ju#MiddleCenter^Ty^Te^X#6#Y#11#Bg#-16711936#Tx#N#Ju#MiddleCenter^Ty^Te^X#1#Y#12#Bg#-2950995#Tx#Empty#Ju#MiddleLeft^Ty^Te^X#2#Y#12#Bg#-6422529#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#12#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#12#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#12#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#12#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#13#Bg#-154#Tx#wheee#Ju#MiddleCenter^Ty^Te^X#2#Y#13#Bg#-154#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#13#Bg#-47361#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#13#Bg#-47361#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#13#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#13#Bg#-256#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#14#Bg#-154#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#2#Y#14#Bg#-154#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#14#Bg#-47361#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#14#Bg#-47361#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#14#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#14#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#15#Bg#-23171#Tx#Hi#Ju#MiddleCenter^Ty^Te^X#2#Y#15#Bg#-23171#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#15#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#15#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#15#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#15#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#1#Y#16#Bg#-23171#Tx#Enter text here#Ju#MiddleCenter^Ty^Te^X#2#Y#16#Bg#-23171#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#3#Y#16#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#4#Y#16#Bg#-16402438#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#5#Y#16#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^Ty^Te^X#6#Y#16#Bg#-16711936#Tx#Empty#Ju#MiddleCenter^";

                handler(this, EscapeChars(mocktest));
            }
        }

        /// <summary>
        /// Swaps in one direction per call. If the text holds any double quote, every double quote
        /// becomes &amp;quot; and existing &amp;quot; sequences are left as they are. Only when no
        /// double quote is present are &amp;quot; sequences turned back into double quotes. For
        /// example say "hi" becomes say &amp;quot;hi&amp;quot;, while a &amp;quot;b&amp;quot;
        /// becomes a "b".
        /// </summary>
        private string EscapeChars(string message)
        {
            if (message.Contains(@"""")) return message.Replace(@"""", @"&quot;");
            else if (message.Contains(@"&quot;")) return message.Replace(@"&quot;", @"""");
            else return message;
        }

        /// <summary>
        /// The finalizer and Dispose both lead to Dispose(bool), which holds no resources, so this
        /// pair keeps only the standard dispose shape.
        /// </summary>
        ~QuoteViewCommsMockStrategy()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            //NOOP
        }
    }
}
