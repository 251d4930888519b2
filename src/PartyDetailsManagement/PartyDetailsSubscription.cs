/*
 * Manages one party-details subscription. Subscribe sends a request message and attaches a handler
 * that keeps only the reports answering this request's id. Each valid report is parsed into
 * PartyDetails and raised as an update. The fragment flagged as last moves the subscription to
 * Completed, and any report-level or parse error moves it to Faulted, each of which raises its own
 * event once. A single int status, changed only through Interlocked calls, guards these
 * transitions: only the first thread to leave Subscribed raises Completed or Faulted, and reports
 * that arrive while the status is not Subscribed are ignored. Exceptions from event subscribers
 * are logged and not propagated.
 */
using System;
using System.Threading;
using String = System.String;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using Thread = System.Threading.Thread;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    public class PartyDetailsSubscription : IPartyDetailsSubscription
    {
        /// <summary>
        /// Status exposes _status by casting it directly to PartyDetailsSubscriptionStatus, so
        /// these numbers are read through that enum's values.
        /// </summary>
        private const int Unsubscribed = 0;
        private const int Subscribed = 1;
        private const int Completed = 2;
        private const int Faulted = 3;
        
        public event EventHandler<PartyDetailsUpdateEventArgs> PartyDetailsUpdate;

        protected virtual void OnPartyDetailsUpdate(PartyDetailsUpdateEventArgs e)
        {
            // Copying the delegate into a local before invoking it means a subscriber removed
            // concurrently cannot null it between the null check and the call.
            EventHandler<PartyDetailsUpdateEventArgs> handler = PartyDetailsUpdate;
            handler?.Invoke(this, e);
        }

        public event EventHandler<EventArgs> PartyDetailsCompleted;

        protected virtual void OnPartyDetailsCompleted()
        {
            EventHandler<EventArgs> handler = PartyDetailsCompleted;
            handler?.Invoke(this, EventArgs.Empty);
        }
        
        public event EventHandler<EventArgs> PartyDetailsFaulted;

        protected virtual void OnPartyDetailsFaulted()
        {
            EventHandler<EventArgs> handler = PartyDetailsFaulted;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private readonly PartyDetailsRequest _partyDetailsRequest;
        private readonly InterestHandler _interestHandler;
        /// <summary>
        /// It is read with VolatileRead and changed only with Interlocked calls, so reads and
        /// transitions stay consistent across threads.
        /// </summary>
        private int _status;
        
        public PartyDetailsSubscriptionStatus Status => (PartyDetailsSubscriptionStatus)_status;

        /// <summary>
        /// Empty holds a null request. Subscribe moves it to Subscribed but sends nothing and
        /// attaches no handler, so it never raises events.
        /// </summary>
        public static readonly PartyDetailsSubscription Empty;

        internal PartyDetailsSubscription(PartyDetailsRequest partyDetailsRequest)
        {
            _partyDetailsRequest = partyDetailsRequest;
            _interestHandler = new InterestHandler(InterestGroup.Transactional);
            _status = Unsubscribed;
        }

        static PartyDetailsSubscription()
        {
            Empty = new PartyDetailsSubscription(null);
        }

        private void InterestHandlerOnUpdateEvent(IL2Message l2Message)
        {
            FixMessage incomingFixMessage = l2Message as FixMessage;
            if (incomingFixMessage == null)
                return;

            string msgType;
            if (!incomingFixMessage.TryGet(FixTag.MsgType, out msgType))
                return;

            if (msgType != "CG")
                return;

            string subscriptionRequestId;
            if (!incomingFixMessage.TryGet(FixTag.L2SubscriptionRequestId, out subscriptionRequestId))
                return;

            if (subscriptionRequestId != _partyDetailsRequest.RequestId)
                return;

            // A missing mandatory tag, or result code "1", "2" or "3", throws
            // PartyDetailsReportException, which the outer catch turns into a fault. Any other
            // result value carries on to parsing.
            try
            {
                string reportId;
                if (!incomingFixMessage.TryGet(FixTag.L2SubscriptionReportId, out reportId))
                    throw new PartyDetailsReportException("Party details report id is mandatory");
                
                string requestResult;
                if (!incomingFixMessage.TryGet(FixTag.L2SubscriptionRequestResult, out requestResult))
                    throw new PartyDetailsReportException("Request result is mandatory");

                if(requestResult == "1")
                    throw new PartyDetailsReportException("Invalid or unsupported request");
                
                if(requestResult == "2")
                    throw new PartyDetailsReportException("No data found to match selection");
                
                if(requestResult == "3")
                    throw new PartyDetailsReportException("User not authorised to retrieve data");
                
                string lastFragment;
                if (!incomingFixMessage.TryGet(FixTag.L2LastFragment, out lastFragment))
                    throw new PartyDetailsReportException("Last fragment is mandatory");

                try
                {
                    // A report that arrives after unsubscribe, completion or fault is dropped.
                    // Because return leaves the whole method, the last-fragment step below is
                    // skipped as well.
                    if (Thread.VolatileRead(ref _status) != Subscribed)
                        return;
                    
                    PartyDetails partyDetails = PartyDetailsFactory.FromFixMessage(reportId, incomingFixMessage);
                    OnPartyDetailsUpdate(new PartyDetailsUpdateEventArgs(partyDetails));
                }
                catch (PartyDetailsException pe)
                {
                    // A parse failure faults the subscription. CompareExchange lets only one
                    // thread move the status from Subscribed to Faulted, so the error is logged
                    // and the Faulted event is raised once. Exceptions from Faulted subscribers
                    // are caught and logged here.
                    try
                    {
                        if (Thread.VolatileRead(ref _status) != Subscribed)
                            return;

                        if (Interlocked.CompareExchange(ref _status, Faulted, Subscribed) == Subscribed)
                        {
                            string msg = string.Format("Party Details Subscription - Failed to parse Party Details. Request ID = {0}, Report ID = {1}, Request Result = {2}", _partyDetailsRequest.RequestId, reportId, requestResult);
                            Logger.LogError(msg, pe);
                            OnPartyDetailsFaulted();
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Party Details Subscription - Party Details Faulted Handler failed. Request ID = {0}, Report ID = {1}, Request Result = {2}, Exception Message = {3}",
                            _partyDetailsRequest.RequestId,
                            reportId,
                            requestResult,
                            e.Message);
                        
                        Logger.LogError(msg, e);
                    }
                }
                catch (Exception e)
                {
                    // Any other failure here, such as an exception from an update subscriber, is
                    // only logged. The status stays Subscribed, so later fragments are still
                    // processed.
                    string msg = string.Format("Party Details Subscription - Party Details Update Handler failed. Request ID = {0}, Report ID = {1}, Request Result = {2}, Exception Message = {3}",
                        _partyDetailsRequest.RequestId,
                        reportId,
                        requestResult,
                        e.Message);
                    
                    Logger.LogError(msg, e);
                }

                // This is reached even after an update failure. If the subscription faulted above,
                // the status check below stops it from also completing. Only a fragment flagged
                // "Y" completes the subscription.
                if (lastFragment != "Y")
                    return;
                
                try
                {
                    if (Thread.VolatileRead(ref _status) != Subscribed)
                        return;

                    // Completed and Faulted are both terminal. Once either is set, no later report
                    // passes the Subscribed checks until Unsubscribe resets the status.
                    if (Interlocked.CompareExchange(ref _status, Completed, Subscribed) == Subscribed)
                    {
                        OnPartyDetailsCompleted();
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Party Details Subscription - Party Details Completed Handler failed. Request ID = {0}, Report ID = {1}, Request Result = {2}, Exception Message = {3}",
                        _partyDetailsRequest.RequestId,
                        reportId,
                        requestResult,
                        e.Message);
                    
                    Logger.LogError(msg, e);
                }
            }
            catch (PartyDetailsReportException pre)
            {
                // Report-level errors fault the subscription the same way parse failures do. Only
                // the request id and the exception message are logged, because reportId and
                // requestResult may not have been read yet.
                try
                {
                    if (Thread.VolatileRead(ref _status) != Subscribed)
                        return;

                    if (Interlocked.CompareExchange(ref _status, Faulted, Subscribed) == Subscribed)
                    {
                        string msg = string.Format("Party Details Subscription - Failed to parse Party Details Report. Request ID = {0}, Exception Message = {1}", _partyDetailsRequest.RequestId, pre.Message);
                        Logger.LogError(msg, pre);
                        OnPartyDetailsFaulted();
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Party Details Subscription - Party Details Faulted Handler failed. Request ID = {0}, Exception Message = {1}",
                        _partyDetailsRequest.RequestId,
                        e.Message);
                    
                    Logger.LogError(msg, e);
                }
            }
            catch (Exception ge)
            {
                // Any remaining failure is logged only, and the status is left unchanged.
                string msg = string.Format("Party Details Subscription - General Error. Request ID = {0}, Exception Message = {1}",
                    _partyDetailsRequest.RequestId,
                    ge.Message);
                    
                Logger.LogError(msg, ge);
            }
        }

        /// <summary>
        /// Builds the request message: type "CF" keyed by the request's RequestId, three repeating
        /// groups of one entry each (party ids, the subscriber user with the request's L2UserName,
        /// report types), and SubscriptionRequestType "0". A reply must echo this RequestId for
        /// InterestHandlerOnUpdateEvent to accept it.
        /// </summary>
        private static FixMessage GetFixMessage(PartyDetailsRequest partyDetailsRequest)
        {
            FixMessage fixMessage = new FixMessage();
            fixMessage.Set(FixTag.MsgType, "CF");
            fixMessage.Set(FixTag.L2SubscriptionRequestId, partyDetailsRequest.RequestId);
            
            FixComplexEntry fixComplexEntry;
            FixSimpleEntrySortedDictionary fixSimpleEntrySortedDictionary;
            
            // Each group reuses the two locals but gets new instances, so no entry dictionary is
            // shared between groups.
            fixComplexEntry = new FixComplexEntry(FixTag.NoPartyIDs);
            fixSimpleEntrySortedDictionary = new FixSimpleEntrySortedDictionary();
            fixSimpleEntrySortedDictionary.Set(FixTag.PartyID, "XLON");
            fixSimpleEntrySortedDictionary.Set(FixTag.PartyIDSource, "G");
            fixSimpleEntrySortedDictionary.Set(FixTag.PartyRole, "22");
            fixComplexEntry.Add(fixSimpleEntrySortedDictionary);
            fixMessage.Set(fixComplexEntry);
            
            fixComplexEntry = new FixComplexEntry(FixTag.L2NoSubscriberUserIds);
            fixSimpleEntrySortedDictionary = new FixSimpleEntrySortedDictionary();
            fixSimpleEntrySortedDictionary.Set(FixTag.L2SubscriberUserId, partyDetailsRequest.L2UserName);
            fixSimpleEntrySortedDictionary.Set(FixTag.L2SubscriberUserType, "D");
            fixSimpleEntrySortedDictionary.Set(FixTag.L2SubscriberUserTypeRef, "53");
            fixComplexEntry.Add(fixSimpleEntrySortedDictionary);
            fixMessage.Set(fixComplexEntry);
            
            fixComplexEntry = new FixComplexEntry(FixTag.L2NoReportTypes);
            fixSimpleEntrySortedDictionary = new FixSimpleEntrySortedDictionary();
            fixSimpleEntrySortedDictionary.Set(FixTag.L2ReportType, "12");
            fixComplexEntry.Add(fixSimpleEntrySortedDictionary);
            fixMessage.Set(fixComplexEntry);
            
            fixMessage.Set(FixTag.SubscriptionRequestType, "0");
            return fixMessage;
        }
        
        /// <summary>
        /// CompareExchange lets only the first call made while Unsubscribed go ahead, so repeated
        /// or concurrent calls send no second request. The handler is attached before the request
        /// is sent, so it is already in place for any reply.
        /// </summary>
        public void Subscribe()
        {
            if (Interlocked.CompareExchange(ref _status, Subscribed, Unsubscribed) != Unsubscribed)
                return;

            if (_partyDetailsRequest == null)
                return;

            _interestHandler.UpdateEvent += InterestHandlerOnUpdateEvent;
            FixMessage partyDetailsFixMessage = GetFixMessage(_partyDetailsRequest);
            _interestHandler.SendMessage(partyDetailsFixMessage, "InstrumentSvr", 0u);
        }
        
        /// <summary>
        /// Exchange returns the previous status, so any call that finds Subscribed, Completed or
        /// Faulted detaches the handler. Resetting to Unsubscribed also lets a later Subscribe send
        /// a fresh request.
        /// </summary>
        public void Unsubscribe()
        {
            if (Interlocked.Exchange(ref _status, Unsubscribed) == Unsubscribed)
                return;

            if (_partyDetailsRequest == null)
                return;

            _interestHandler.UpdateEvent -= InterestHandlerOnUpdateEvent;
        }
    }

    /// <summary>
    /// Carries one parsed PartyDetails to PartyDetailsUpdate subscribers. It is set once in the
    /// constructor and exposed read-only.
    /// </summary>
    public class PartyDetailsUpdateEventArgs : EventArgs
    {
        private readonly PartyDetails _partyDetails;
        
        public PartyDetailsUpdateEventArgs(PartyDetails partyDetails)
        {
            _partyDetails = partyDetails;
        }

        public PartyDetails PartyDetails => _partyDetails;
    }   
}
