namespace CALRIRIX.Business.Hedging.Services
{
    /// <summary>
    /// The answer to a <see cref="LockOrderRequest"/>: whether the lock state changed and, if
    /// not, why.
    /// </summary>
    public class LockOrderResponse
    {
        public LockOrderResponse(string exposureId, bool success, string rejectReason)
        {
            ExposureId = exposureId;
            Success = success;
            RejectReason = rejectReason;
        }

        public string ExposureId { get; private set; }

        public bool Success { get; private set; }

        /// <summary>
        /// Null when the request succeeded.
        /// </summary>
        public string RejectReason { get; private set; }
    }
}
