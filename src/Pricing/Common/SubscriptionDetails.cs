/*
 * Holds a price subscription's status and the server's message, and derives from them whether
 * trading is possible and whether a failure came from exchange slot contention. The slot checks
 * read the message only when the status is Failed, matching the text anywhere in it and ignoring
 * case. Equality and hashing use both status and message, so the same status with different
 * messages gives unequal instances.
 */
using System;

namespace CALRIRIX.Business.Pricing.Common
{
    /// <summary>
    /// State of a price subscription with the server's message. A failed subscription whose
    /// message says the exchange slot expired, or that no slot is available, reports that through
    /// IsSlotExpired / IsNoSlotAvailable (LSE contention).
    /// </summary>
    public class SubscriptionDetails : ISubscriptionDetails
    {
        public const string SlotExpiredText = "Slot expired";
        public const string NoSlotAvailableText = "No slot available";

        /// <summary>
        /// Shared instances with an empty message, so they compare equal to any details with the
        /// same status and no message.
        /// </summary>
        public static readonly SubscriptionDetails Successful = new SubscriptionDetails(SubscriptionStatus.Successful, string.Empty);
        public static readonly SubscriptionDetails InProgress = new SubscriptionDetails(SubscriptionStatus.InProgress, string.Empty);

        private readonly string _statusMessage;

        public SubscriptionDetails(SubscriptionStatus status, string statusMessage)
        {
            Status = status;
            // A null message is stored as empty, so Says, GetHashCode and ToString never see null.
            _statusMessage = statusMessage ?? string.Empty;
        }

        public SubscriptionStatus Status { get; set; }

        public string StatusMessage
        {
            get { return _statusMessage; }
        }

        public bool CanTrade
        {
            get { return Status == SubscriptionStatus.Successful; }
        }

        public bool IsSlotExpired
        {
            get { return Status == SubscriptionStatus.Failed && Says(SlotExpiredText); }
        }

        public bool IsNoSlotAvailable
        {
            get { return Status == SubscriptionStatus.Failed && Says(NoSlotAvailableText); }
        }

        private bool Says(string text)
        {
            // Substring match ignoring case: a message such as "Failed: SLOT EXPIRED on venue"
            // matches SlotExpiredText.
            return _statusMessage.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Equal when status and message are.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ISubscriptionDetails;
            // Any ISubscriptionDetails can compare equal, with its null message treated as empty;
            // this message comparison is ordinal and case-sensitive, unlike Says.
            return other != null && other.Status == Status && string.Equals(other.StatusMessage ?? string.Empty, _statusMessage);
        }

        public override int GetHashCode()
        {
            return ((int)Status * 397) ^ _statusMessage.GetHashCode();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(_statusMessage) ? Status.ToString() : Status + ": " + _statusMessage;
        }
    }
}
