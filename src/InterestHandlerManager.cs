/*
 * Owns one connection subscription for a single group name and fans each incoming payload out to
 * any number of subscriber callbacks. The subscriber list is a multicast delegate guarded by one
 * lock. The connection subscription is added when the list reaches one entry and removed when it
 * empties. Each payload is parsed once by the parser chosen from the message class name at
 * construction, and is then delivered to each callback in turn, outside the lock.
 */
namespace CALRIRIX.Business
{
    using System;
    using System.Windows.Forms;
    using CALRIRIX.GeneralFunctionLibrary.Logger;
    using CALRIRIX.GeneralFunctionLibrary;
    using CALRIRIX.GeneralFunctionLibrary.Fid;
    using CALRIRIX.GeneralFunctionLibrary.Fix;
    using SECOMConnect = CALRIRIX.Messaging.SecomConnection;

    public class InterestHandlerManager
    {
        /// <summary>
        /// Picks one parser from the message class's full name. An unrecognised name shows a
        /// warning box and attaches no parser.
        /// </summary>
        public InterestHandlerManager(string group, string groupType, string messageType)
        {
            _group = group;
            _groupType = groupType;
            _messageType = messageType;
            
            if (_messageType == "CALRIRIX.GeneralFunctionLibrary.Fid.FidMessage")
            {
                GetAppropriateString += GetFid;
            }
            else if (_messageType == "CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage")
            {
                GetAppropriateString += GetFix;
            }
            else if (_messageType == "CALRIRIX.GeneralFunctionLibrary.StringMessage")
            {
                GetAppropriateString += GetStr;
            }
            else
            {
                MessageBox.Show("Unknown Message Type", "Interest Handler Warning");
            }
        }

        readonly object _interestedPartiesLock = new object();
        /// <summary>
        /// A multicast delegate of subscriber callbacks, which is null when empty; every read and
        /// write happens under _interestedPartiesLock.
        /// </summary>
        L2MsgHandler _interestedParties = null;

        internal void AddInterest(L2MsgHandler ParsedBM)
        {
            lock (_interestedPartiesLock)
            {
                _interestedParties += ParsedBM;
                // Subscribes to the connection only on the move to one subscriber, so a single
                // connection subscription serves all callbacks for this group. The nested lock
                // inside NumInterestedParties is re-entrant for this thread and does not block.
                if (NumInterestedParties == 1)
                {
                    SECOMConnect.Instance.AddInterest(_group, _groupType, BusinessMessage);
                }
            }
        }

        internal void RemoveInterest(L2MsgHandler ParsedBM)
        {
            lock (_interestedPartiesLock)
            {
                if (_interestedParties != null)
                {
                    // Delegate removal drops the last matching entry and leaves the list unchanged
                    // if the callback is absent. When the list empties it becomes null, the count
                    // reads zero and the connection subscription is dropped.
                    _interestedParties -= ParsedBM;
                    if (NumInterestedParties == 0)
                    {
                        SECOMConnect.Instance.RemoveInterest(_group, BusinessMessage);
                    }
                }
            }
        }

        public int NumInterestedParties
        {
            get
            {
                lock (_interestedPartiesLock)
                {
                    if (_interestedParties != null)
                    {
                        // The count is the length of the invocation list, so the same callback
                        // added twice counts as two.
                        return _interestedParties.GetInvocationList().Length;
                    }
                    return 0;
                }
            }
        }

        private IL2Message GetFid(string msg)
        {
            return new FidMessage(msg); 
        }

        private IL2Message GetFix(string msg)
        {
            return new FixMessage(msg);
        }

        private IL2Message GetStr(string msg)
        {
            return new StringMessage(msg);
        }

        /// <summary>
        /// Parses the payload once and passes the same message object to every subscriber.
        /// </summary>
        private void BusinessMessage(string strMessageData, string strGroup, int nMsgID, string strFromUser)
        {
            IL2Message il2msg = GetAppropriateString.Invoke(strMessageData);

            L2MsgHandler handlers;
            lock (_interestedPartiesLock)
            {
                // Delegates are immutable, so the copy taken under the lock can be invoked outside
                // it while other threads add or remove callbacks. This also lets a callback
                // unsubscribe itself without blocking on this lock.
                handlers = _interestedParties;
            }
            if (handlers != null)
            {
                // Each target is invoked separately, so one throwing subscriber does not stop
                // delivery to the rest; its exception is logged and delivery continues.
                foreach (L2MsgHandler handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(il2msg);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(String.Format("InterestHandler catched Exception: {0}", ex));
                    }
                }
            }
        }

        /// <summary>
        /// This is the payload parser fixed by the constructor from the message class name.
        /// </summary>
        delegate IL2Message StringTransformDel(string strIn);
        StringTransformDel GetAppropriateString;

        string _group;
        string _groupType;
        string _messageType;
    }
}
