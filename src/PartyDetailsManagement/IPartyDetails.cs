/*
 * Party details arrive through a subscription. The service returns one either through the
 * Begin/End async pair or synchronously with a timeout. The subscription is then subscribed or
 * unsubscribed, raises update, completion and fault events, and shows its state in Status.
 */
using System;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    public interface IPartyDetails
    {
        String PartyId { get; }
        String ReportId { get; }
        String Mnemonic { get; }
        String SettlesIn { get; }
        String SettlementCode { get; }
    }

    public interface IPartyDetailsSubscription
    {
        event EventHandler<PartyDetailsUpdateEventArgs> PartyDetailsUpdate;
        event EventHandler<EventArgs> PartyDetailsCompleted;
        event EventHandler<EventArgs> PartyDetailsFaulted;
        PartyDetailsSubscriptionStatus Status { get; }
        void Subscribe();
        void Unsubscribe();
    }

    public interface IPartyDetailsService
    {
        IAsyncResult BeginGetPartyDetails(AsyncCallback asyncCallback, object state);
        IPartyDetailsSubscription EndGetPartyDetails(IAsyncResult asyncResult);
        /// <summary>
        /// timedOut tells the caller whether the wait of millisecondsTimeout ran out.
        /// </summary>
        IPartyDetailsSubscription GetPartyDetails(int millisecondsTimeout, out bool timedOut);
    }

    public enum PartyDetailsSubscriptionStatus
    {
        Unsubscribed,
        Subscribed,
        Completed,
        Faulted
    }
}
