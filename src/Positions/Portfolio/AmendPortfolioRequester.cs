/*
 * Sends book-cost amendments to the position keeper over a transactional interest handler and
 * turns the replies into events. AmendPortfolio queues the send on the thread pool. Before each
 * send, per-account handlers are created for a status group and a position broadcast group, so the
 * replies have listeners. Status messages of the amend type raise UpdateStatusEvent with their
 * result, and position update messages carry XML whose Op attributes are scanned for the book cost
 * raised through BroadcastUpdateEvent. CancelSubscription sends the matching unsubscribe and
 * disposes that account's handlers.
 */
namespace CALRIRIX.Business.Positions.Portfolio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.XPath;

    using GeneralFunctionLibrary;
    using GeneralFunctionLibrary.Delegates;
    using GeneralFunctionLibrary.Fix;
    using GeneralFunctionLibrary.Logger;
    using CALRIRIX.Business.Positions.Updates;
    using Messaging;
    using Rest.Session;

    public sealed class AmendPortfolioRequester : IFixMessageRequester, IDisposable, IPortfolioRequester
    {
        /// <summary>
        /// This message type is shared by amend and cancel requests, and status replies must carry
        /// it to be acted on.
        /// </summary>
        private const string AMEND_BOOKCOST = "BCUP";
        /// <summary>
        /// A broadcast must carry this message type to be parsed for a book cost.
        /// </summary>
        private const string POSITION_UPDATE = "UP";
        private const string STR_POSITION_CHILD_MESSAGE = "Op";
        private const string TARGET_COMP_ID = "PositionKeeper";

        private readonly IUserManager _userManager;
        private readonly string _rootPath;
        private readonly string _positionChildPath;

        /// <summary>
        /// Read once, when the single instance is built during type initialisation, so assigning a
        /// new factory afterwards does not change that instance's handler.
        /// </summary>
        public static ReturnDelegate<IInterestHandler> TransactionalInterestHandlerFactory = () => new InterestHandler(InterestGroup.Transactional);

        #region Events

        public event TwoParamsDelegate<string, string> BroadcastUpdateEvent;

        public event SingleParamDelegate<string> UpdateStatusEvent;

        #endregion

        #region Members

        private readonly IInterestHandler _transactional = TransactionalInterestHandlerFactory();

        // This is needed in case we are unlucky to subscribe
        // to interestgroup when the broadcast update request
        // is being made.
        private readonly object _tempLock;

        /// <summary>
        /// Serialises SnapshotUpdateEvent so broadcast messages are parsed and raised one at a
        /// time.
        /// </summary>
        private readonly object _posLock;

        private readonly Dictionary<string, IInterestHandler> _statusHandlers = new Dictionary<string, IInterestHandler>();

        private readonly Dictionary<string, IInterestHandler> _broadcastHandlers = new Dictionary<string, IInterestHandler>();

        private bool _disposed;

        /// <summary>
        /// Pre-incremented before each send, so the first message goes out with id 1.
        /// </summary>
        private uint _nMsgId;

        #endregion

        #region Constructor

        private AmendPortfolioRequester(IUserManager userManager)
        {
            this._userManager = userManager;

            this._tempLock = new object();
            this._posLock = new object();

            this._rootPath = "/Pos";
            this._positionChildPath = this._rootPath + "/Op";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A null update is ignored. The caller returns at once, and any failure in the queued send
        /// is only logged.
        /// </summary>
        public void AmendPortfolio(BookCostUpdate bookCostUpdate)
        {
            if (bookCostUpdate != null)
            {
                WaitCallback amendPortfolioRequest = state => this.SendAmendPortfolioRequest(bookCostUpdate);

                ThreadPool.UnsafeQueueUserWorkItem(amendPortfolioRequest, null);
            }
        }

        /// <summary>
        /// Sends an unsubscribe request (type 2) and then releases the update handlers held for the
        /// account.
        /// </summary>
        public bool CancelSubscription(string accountId)
        {
            try
            {
                FixMessage request = new FixMessage();
                request.Set(FixTag.MsgType, AMEND_BOOKCOST);
                request.Set(FixTag.TargetCompID, TARGET_COMP_ID);
                request.Set(FixTag.AccountID, accountId);
                request.Set(FixTag.SubscriptionRequestType, "2");
                request.Set(FixTag.Username, this._userManager.UserName);

                this._transactional.SendMessage(request, TARGET_COMP_ID, ++this._nMsgId);

                // Reached only when SendMessage did not throw; on an exception the handlers stay
                // registered and false is returned.
                this.ReleaseAccountHandlers(accountId);
                
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Fatal, "Error canceling amend portfolio subscription for account : " + accountId, ex);
            }

            return false;
        }

        #endregion

        public static AmendPortfolioRequester Instance
        {
            get { return _instance; }
        }

        static AmendPortfolioRequester()
        {
            // Built with UserManager.Instance, whose UserName is read at send time rather than
            // here.
            _instance = new AmendPortfolioRequester(UserManager.Instance);
        }

        private static readonly AmendPortfolioRequester _instance;

        #region Private Methods

        private void SendAmendPortfolioRequest(BookCostUpdate bookCostUpdate)
        {
            // A blank account or user name ends the request silently: no handlers are created and
            // nothing is sent.
            if (!String.IsNullOrEmpty(bookCostUpdate.Account))
            {
                string username = this._userManager.UserName;

                if (!String.IsNullOrEmpty(username))
                {
                    try
                    {
                        // Subscribing first means the per-account listeners exist before the
                        // request goes out.
                        this.SubscribeToBroadcastUpdates(bookCostUpdate.Account);
                        this.SubscribeToBookCostUpdateStatus(bookCostUpdate.Account);

                        FixMessage request = new FixMessage();
                        request.Set(FixTag.MsgType, AMEND_BOOKCOST);
                        request.Set(FixTag.TargetCompID, TARGET_COMP_ID);
                        request.Set(FixTag.AccountID, bookCostUpdate.Account);
                        request.Set(FixTag.NewBookCost, bookCostUpdate.NewBookCost);
                        request.Set(FixTag.OldBookCost, bookCostUpdate.PreviousBookCost);
                        request.Set(FixTag.Size, bookCostUpdate.Size);
                        request.Set(FixTag.Dealid, bookCostUpdate.DealId);
                        request.Set(FixTag.SubscriptionRequestType, "1");
                        request.Set(FixTag.Username, username);
                        // The LDAP user name is added only when the session logged in through
                        // LDAP.
                        if (MainSessionView.Instance.WasLoginLDAP)
                            request.Set(FixTag.LDAPUsername, MainSessionView.Instance.LDAPUsername);

                        this._transactional.SendMessage(request, TARGET_COMP_ID, ++this._nMsgId);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogLevel.Fatal, "Error sending Amend portfolio for account : " + bookCostUpdate.Account, ex);
                    }
                }
            }
        }

        /// <summary>
        /// One handler is kept per account and reused by later requests until the subscription is
        /// cancelled.
        /// </summary>
        private void SubscribeToBookCostUpdateStatus(string accountId)
        {
            lock (this._statusHandlers)
            {
                if (this._statusHandlers.ContainsKey(accountId))
                {
                    return;
                }

                // Status replies are listened for on a group named from the prefix plus the
                // account id; for example, account ABC gives BOOK_COST_UPDATE_ABC.
                InterestGroup interestGroup = new InterestGroup("BOOK_COST_UPDATE_" + accountId, InterestGroupType.Default, typeof(FixMessage));

                IInterestHandler tempInterestHandler = new InterestHandler(interestGroup, false);
                tempInterestHandler.UpdateEvent += this.BookCostUpdateStatusEvent;
                this._statusHandlers[accountId] = tempInterestHandler;
            }
        }

        private void SubscribeToBroadcastUpdates(string accountId)
        {
            lock (this._broadcastHandlers)
            {
                if (this._broadcastHandlers.ContainsKey(accountId))
                {
                    return;
                }

                // Broadcasts are listened for on "POS_" plus the account id.
                InterestGroup interestGroup = new InterestGroup("POS_" + accountId, InterestGroupType.Default, typeof(FixMessage));

                IInterestHandler tempInterestHandler = new InterestHandler(interestGroup, false);
                tempInterestHandler.UpdateEvent += this.SnapshotUpdateEvent;
                this._broadcastHandlers[accountId] = tempInterestHandler;
            }
        }

        /// <summary>
        /// Each dictionary is locked on its own. An account missing from either one is skipped, so
        /// a repeated cancel does nothing further.
        /// </summary>
        private void ReleaseAccountHandlers(string accountId)
        {
            IInterestHandler handler;

            lock (this._statusHandlers)
            {
                if (this._statusHandlers.TryGetValue(accountId, out handler))
                {
                    this._statusHandlers.Remove(accountId);
                    handler.UpdateEvent -= this.BookCostUpdateStatusEvent;
                    handler.Dispose();
                }
            }

            lock (this._broadcastHandlers)
            {
                if (this._broadcastHandlers.TryGetValue(accountId, out handler))
                {
                    this._broadcastHandlers.Remove(accountId);
                    handler.UpdateEvent -= this.SnapshotUpdateEvent;
                    handler.Dispose();
                }
            }
        }

        private void BookCostUpdateStatusEvent(IL2Message args)
        {
            lock (this._tempLock)
            {
                try
                {
                    if (this.UpdateStatusEvent != null)
                    {
                        FixMessage message = args as FixMessage;

                        if (message != null)
                        {
                            string msgType;
                            if (message.TryGet(FixTag.MsgType, out msgType))
                            {
                                if (msgType == AMEND_BOOKCOST)
                                {
                                    string account;
                                    if (message.TryGet(FixTag.AccountID, out account))
                                    {
                                        string result;
                                        if (message.TryGet(FixTag.Result, out result))
                                        {
                                            this.UpdateStatusEvent(result);
                                        }
                                        else
                                        {
                                            Logger.Log(LogLevel.Warning, "Fix message has no status data : " + message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Fatal, "Error in fix message", ex);

                    if (args != null)
                    {
                        Logger.LogError("Input message : " + args.ToString());
                    }
                }
            }
        }

        private void SnapshotUpdateEvent(IL2Message args)
        {
            lock (this._posLock)
            {
                try
                {
                    if (this.BroadcastUpdateEvent != null)
                    {
                        FixMessage message = args as FixMessage;

                        if (message != null)
                        {
                            string msgType;
                            if (message.TryGet(FixTag.MsgType, out msgType))
                            {
                                if (msgType == POSITION_UPDATE)
                                {
                                    string account;
                                    if (message.TryGet(FixTag.AccountID, out account))
                                    {
                                        string strEntry;
                                        if (message.TryGet(FixTag.XMLData, out strEntry))
                                        {
                                            ProcessMessage(account, strEntry);
                                        }
                                        else
                                        {
                                            Logger.Log(LogLevel.Warning, "Fix message has no XML data : " + message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Fatal, "Error in fix message", ex);

                    if (args != null)
                    {
                        Logger.LogError("Input message : " + args.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Parses the XML, selects the Pos root and then its Op children. The event is raised only
        /// when at least one Op node exists, and the book cost is empty if none of those nodes
        /// carries the book-cost attribute.
        /// </summary>
        private void ProcessMessage(string accountId, string strEntry)
        {
            XPathDocument xpath = new XPathDocument(new StringReader(strEntry));
            XPathNavigator navigator = xpath.CreateNavigator();

            XPathNodeIterator position = navigator.Select(this._rootPath);

            bool posUpdated = false;

            XPathNavigator nav = position.Current;

            if (nav != null)
            {
                XPathNodeIterator message = nav.Select(this._positionChildPath);

                string bookCost = string.Empty;

                if (message.Count > 0)
                {
                    posUpdated = true;
                    bookCost = ParseMessage(message);
                }

                if (posUpdated)
                {
                    this.BroadcastUpdateEvent(accountId, bookCost);
                }
            }
        }

        /// <summary>
        /// Walks the Op nodes and maps each attribute name through PositionTagHelper.TagFromXml;
        /// when several carry BOOK_COST, the last value read wins. An error on one node is logged
        /// and the loop continues.
        /// </summary>
        private string ParseMessage(XPathNodeIterator message)
        {
            string bookCost = string.Empty;

            XPathNavigator nav = message.Current;

            while (message.MoveNext())
            {
                try
                {
                    if (nav != null && nav.MoveToFirstAttribute())
                    {
                        do
                        {
                            PositionTag field = PositionTagHelper.TagFromXml(nav.Name);

                            if (field == PositionTag.BOOK_COST)
                            {
                                bookCost = nav.Value;
                            }
                        }
                        while (nav.MoveToNextAttribute());

                        // Returns from the attribute axis to the element, so the next iteration
                        // starts from a node.
                        nav.MoveToParent();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Fatal, "Error Processing Bookcost Update", ex);
                }
            }

            return bookCost;
        }

        #endregion

        #region IFixMessageRequester

        /// <summary>
        /// Handlers added to this event are discarded, and this class never raises it.
        /// </summary>
        event EventHandler<EventArgs<FixMessage>> IFixMessageRequester.OnFixUpdate
        {
            add { }
            remove { }
        }

        public void RequestData()
        {

        }

        public void CancelRequest()
        {

        }

        /// <summary>
        /// Always reports complete, because RequestData never starts a download.
        /// </summary>
        public bool DownloadComplete { get { return true; } }

        event MethodInvoker IFixMessageRequester.OnDownloadComplete
        {
            add { }
            remove { }
        }

        #endregion IFixMessageRequester

        #region IDisposable

        /// <summary>
        /// Only the transactional handler is disposed here; per-account handlers are released by
        /// CancelSubscription. Once _disposed is set, later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                this._transactional.UpdateEvent -= SnapshotUpdateEvent;
                this._transactional.UpdateEvent -= BookCostUpdateStatusEvent;
                this._transactional.Dispose();

                this._disposed = true;
            }
        }

        #endregion
    }
}
