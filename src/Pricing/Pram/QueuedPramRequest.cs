/*
 * Holds a message ID and request type together with a PramRequest; all three are set once in the
 * constructor, and their private setters keep outside code from changing them.
 */
namespace CALRIRIX.Business.Pricing.Pram
{
    class QueuedPramRequest
    {
        internal QueuedPramRequest(string messageID, string requestType, PramRequest request)
        {
            MessageID = messageID;
            RequestType = requestType;
            Request = request;
        }

        internal PramRequest Request { get; private set; }
        internal string MessageID { get; private set; }
        internal string RequestType { get; private set; }
    }
}
