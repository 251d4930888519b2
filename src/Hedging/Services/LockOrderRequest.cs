namespace CALRIRIX.Business.Hedging.Services
{
    /// <summary>
    /// Asks the exposure hedge service to lock (or unlock) one advised hedge order for a user.
    /// </summary>
    public class LockOrderRequest
    {
        public LockOrderRequest(string exposureId, string originalClientOrderId, string lockedBy, bool locked)
        {
            ExposureId = exposureId;
            OriginalClientOrderId = originalClientOrderId;
            LockedBy = lockedBy;
            Locked = locked;
        }

        public string ExposureId { get; private set; }

        public string OriginalClientOrderId { get; private set; }

        public string LockedBy { get; private set; }

        /// <summary>
        /// True to lock the order, false to unlock it.
        /// </summary>
        public bool Locked { get; private set; }
    }
}
