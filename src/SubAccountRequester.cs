/*
 * Runs one account download at a time. RequestSubAccounts clears the buffer, records the master
 * account, subscribes once, then sends the request. OnBusinessMessageReceived keeps only replies
 * of this message type for that account, appends each record, and raises DownloadCompleteEvent
 * when the last fragment arrives. The lock guards the buffer, the master account and the
 * subscription flag, which these calls and Dispose share.
 */
using System;
using System.Text;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Downloads the user's accounts from the user manager server. The request (MsgType UUSA)
    /// names the master account; the replies on the AccountUpdate group carry one account record
    /// each in Text, and the last one has LastFragment=Y. Records are kept one per line.
    /// </summary>
    public class SubAccountRequester : ISubAccountRequester
    {
        internal const string MsgTypeSubAccounts = "UUSA";

        private readonly object _lock = new object();
        private readonly StringBuilder _subAccounts = new StringBuilder();
        private readonly string _serverName;
        private string _masterAccount;
        private bool _subscribed;

        public event EventHandler DownloadCompleteEvent;

        public SubAccountRequester(string serverName)
        {
            _serverName = serverName;
        }

        public StringBuilder SubAccounts
        {
            get
            {
                lock (_lock)
                {
                    // A copy, so a caller reads a snapshot while later replies keep appending
                    // under the lock.
                    return new StringBuilder(_subAccounts.ToString());
                }
            }
        }

        public void RequestSubAccounts(string userName, string hostName, string patchVersion, string text, string mainAccountInfo)
        {
            lock (_lock)
            {
                // Clearing and switching the master account before the request goes out means the
                // first reply already matches, and replies that name another account are dropped.
                _subAccounts.Clear();
                _masterAccount = mainAccountInfo;
                // The handler is added once per instance and later requests reuse it; Dispose
                // resets the flag, so a request after Dispose subscribes again.
                if (!_subscribed)
                {
                    SecomConnection.Instance.AddInterest(InterestGroup.AccountUpdate.Name, InterestGroup.AccountUpdate.Type, OnBusinessMessageReceived);
                    _subscribed = true;
                }
            }

            var request = new FixMessage();
            request.Set(FixTag.MsgType, MsgTypeSubAccounts);
            request.Set(FixTag.SenderCompID, userName);
            request.Set(FixTag.SenderSubID, hostName);
            request.Set(FixTag.Version, patchVersion);
            request.Set(FixTag.Account, mainAccountInfo);
            // Text is optional: when it is null or empty the tag is left off.
            if (!string.IsNullOrEmpty(text))
            {
                request.Set(FixTag.Text, text);
            }
            SecomConnection.Instance.SendMessage(request.ToString(), InterestGroup.AccountUpdate.Name, _serverName);
        }

        public void OnBusinessMessageReceived(string theMessage, string theGroup, int messageId, string theServer)
        {
            var message = new FixMessage(theMessage);
            string msgType, account, record, last;
            // Other message types on the same group are ignored.
            if (!message.TryGet(FixTag.MsgType, out msgType) || msgType != MsgTypeSubAccounts)
            {
                return;
            }
            message.TryGet(FixTag.Account, out account);

            bool complete;
            lock (_lock)
            {
                // Replies for an earlier request, or another user's, are not ours.
                if (_masterAccount == null || !string.Equals(account, _masterAccount, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // A reply without Text adds no line but can still end the download through
                // LastFragment.
                if (message.TryGet(FixTag.Text, out record) && !string.IsNullOrEmpty(record))
                {
                    _subAccounts.AppendLine(record);
                }
                complete = message.TryGet(FixTag.LastFragment, out last) && last == "Y";
            }

            // Raised outside the lock, so handlers run without it held.
            if (complete)
            {
                DownloadCompleteEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Only removes the interest when this instance added it.
                if (_subscribed)
                {
                    SecomConnection.Instance.RemoveInterest(InterestGroup.AccountUpdate.Name, OnBusinessMessageReceived);
                    _subscribed = false;
                }
            }
        }
    }
}
