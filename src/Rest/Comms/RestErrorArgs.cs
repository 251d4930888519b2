using System;
using System.Net;

namespace CALRIRIX.Business.Rest.Comms
{
    /// <summary>
    /// A REST failure that never reached the server or was raised by the client itself: its
    /// message and the HTTP status it stands for.
    /// </summary>
    public class RestErrorArgs : EventArgs
    {
        public RestErrorArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
