/*
 * Carries a rejected hedge order state change to event handlers as three strings (a message type,
 * an exposure ID and free text), each set once in the constructor and exposed read-only.
 */
using System;

namespace CALRIRIX.Business.Hedging
{
    public class AdvisedHedgeOrderStateChangeRejectionEventArgs : EventArgs
    {
        private readonly string _exposureId;
        private readonly string _messageType;
        private readonly string _text;

        public AdvisedHedgeOrderStateChangeRejectionEventArgs(string messageType, string exposureId, string text)
        {
            _messageType = messageType;
            _exposureId = exposureId;
            _text = text;
        }

        public string MessageType => _messageType;

        public string ExposureId => _exposureId;

        public string Text => _text;
    }
}
