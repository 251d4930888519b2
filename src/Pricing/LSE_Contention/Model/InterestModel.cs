/*
 * Holds the state kept for each tracked symbol and contention type: its creation time in UTC and
 * two flags copied from subscription status.
 */
using System;

namespace CALRIRIX.Business.Pricing.LSE_Contention.Model
{
    internal class InterestModel
    {
        private bool _isSlotExpired;
        private bool isNoSlotAvailable;
        private DateTime _updated;
        public InterestModel(string symbol, ContentionType contentionType)
        {
            Symbol = symbol;
            ContentionType = contentionType;
            Created = DateTime.UtcNow;
        }

        internal string Symbol { get; private set; }
        internal ContentionType ContentionType { get; private set; }
        internal DateTime Created { get; private set; }
        internal DateTime Updated { get => _updated; }

        internal bool isSlotExpired { get => _isSlotExpired; }
        internal bool IsNoSlotAvailable { get => isNoSlotAvailable; }

        internal void SetNoSlotAvailable(bool noSlotAvailable)
        {
            isNoSlotAvailable = noSlotAvailable;
        }

        /// <summary>
        /// Only this setter stamps Updated, using UTC time; SetNoSlotAvailable leaves Updated
        /// unchanged.
        /// </summary>
        internal void SetSlotExpired(bool isSlotExpired)
        {
            _isSlotExpired = isSlotExpired;
            _updated = DateTime.UtcNow;
        }
    }
}
