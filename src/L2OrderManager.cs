/*
 * Acts as the shared entry point for building and sending orders. Static factory lists map each
 * operation (new, close, delete, split, client trade booking) to candidate constructors, and the
 * first one that accepts the supplied details builds the L2Order. PlaceOrder and SendMessage fill
 * the template placeholders, stamp a message number and pass the text to the transactional
 * interest handler. Messages coming back from that handler are forwarded asynchronously to
 * OnBusinessEvent subscribers. The instance is created lazily under a lock and stays subscribed to
 * account and interest events until it is disposed.
 */
using System;
using System.Collections.Generic;

using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Delegates = CALRIRIX.GeneralFunctionLibrary.Delegates;

using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business
{
    #region OrderManager
    public class L2OrderManager : IDisposable, IL2OrderManager
    {
        #region IDispose Pattern Impementation

        /// <summary>
        /// Set at the start of Dispose(bool), so any second call, including the nested one made
        /// through DisposeInstance, does nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Unhooks both event subscriptions, disposes the interest handler and clears the singleton
        /// through DisposeInstance. When this object is the singleton, DisposeInstance calls
        /// Dispose again, which returns at once because disposed is already true, and then sets
        /// m_instance to null. Disposing any manager also disposes and clears whatever singleton
        /// currently exists.
        /// </summary>
        protected void Dispose(bool disposing) {
            if (!disposed) {
                disposed = true;

                if (_interestHandler != null) {
                    // Removing with a new delegate works because delegate equality compares target
                    // and method, so this undoes the subscription made in the constructor.
                    _interestHandler.UpdateEvent -= new InterestHandler.OnUpdate(Transactional_UpdateEvent);
                    _interestHandler.Dispose();
                    _interestHandler = null;
                }

                if (_businessAccountManager != null) {
                    _businessAccountManager.UpdateEvent -= new Delegates.SingleParamDelegate<IUpdate>(OnUserManUpdateEvent);
                }

                DisposeInstance();

                OnBusinessEvent = null;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Pre-incremented on each send, so the first message goes out with sequence number 1.
        /// </summary>
        private uint m_nMsgID = 0;

        #region Instancing
        public delegate L2Order InstanceDelegate(L2OrderManager orderMan, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService);
        /// <summary>
        /// Each map lists the factories for one operation, tried in order; a factory returns null
        /// when the details are not its kind, and the first non-null result is used.
        /// </summary>
        private static readonly InstanceDelegate[] m_CloseOrdersMap =
        {
            L2ClosePosition.CreateInstance,
        };
        private static readonly InstanceDelegate[] m_DeleteOrdersMap =
        {
            L2DeletePosition.CreateInstance,
        };
        private static readonly InstanceDelegate[] m_SplitOrdersMap =
        {
            L2Order_Split.CreateInstance,
        };
        /// <summary>
        /// When more than one factory accepts the same details, the earlier entry wins, so the FX
        /// and Future entries are tried before the generic Fix entry.
        /// </summary>
        private static readonly InstanceDelegate[] m_NewOrdersMap = 
        {
            L2Order_RSP.CreateInstance,
            L2Order_BetInput.CreateInstance,
            L2Order_OTC.CreateInstance,
            L2Order_FX.CreateInstance,
            L2Order_Future.CreateInstance,
            L2Order_Algo.CreateInstance,
            L2Order_Fix.CreateInstance,
            L2Order_Stacked.CreateInstance,
        };

        public delegate Type SupportedOrderDelegate(InstrumentDefinitionClass testobject);
        /// <summary>
        /// Follows the new-order list but has no Algo or Stacked entry, so those two types never
        /// appear in SupportedOrderTypes or match OrderSupported.
        /// </summary>
        private static readonly SupportedOrderDelegate[] m_SupportedOrders =
        {
            L2Order_RSP.TradableType,
            L2Order_BetInput.TradableType,
            L2Order_OTC.TradableType,
            L2Order_FX.TradableType,
            L2Order_Future.TradableType,
            L2Order_Fix.TradableType,
        };

        private static readonly InstanceDelegate[] m_ClientTradeBookingMap =
        {
           L2ClientTradeBooking.CreateInstance,
        };

        private static L2OrderManager m_instance = null;
        private static readonly object m_padlock = new object();

        public static L2OrderManager GetInstance(bool unitTest)
        {
            return GetInstance();
        }

        public static L2OrderManager Instance { get { return GetInstance(false); } }

        public static L2OrderManager GetInstance()
        {
            // A new InterestHandler is created only when no instance exists yet.
            lock (m_padlock)
            {
                if (m_instance != null)
                    return m_instance;
                return GetInstance(AccountManager.Instance, new InterestHandler(InterestGroup.Transactional), UserManager.Instance, InstrumentDefinitionService.Instance);
            }
        }

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once an instance exists. If one
        /// already exists, the passed dependencies are ignored and the existing instance is
        /// returned. The lock is re-entrant, so calling this while GetInstance() holds m_padlock
        /// does not block.
        /// </summary>
        public static L2OrderManager GetInstance(IBusinessAccountManager accManager, IInterestHandler intHandler, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            if (m_instance == null)
            {
                lock (m_padlock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new L2OrderManager(accManager, intHandler, userManager, instrumentDefinitionService);
                    }
                    return m_instance;
                }
            }
            else
                return m_instance;
        }

        /// <summary>
        /// The Dispose call below calls back into this method; the re-entrant lock and the disposed
        /// flag keep that nested call from repeating any work.
        /// </summary>
        public static void DisposeInstance()
        {
            lock (m_padlock)
            {
                if (m_instance != null)
                {
                    m_instance.Dispose();
                    m_instance = null;
                }
            }
        }

        #endregion

        private IInterestHandler m_transactional;

        private IInterestHandler _interestHandler;
        private readonly IUserManager _userManager;
        private readonly IBusinessAccountManager _businessAccountManager;

        private IInstrumentDefinitionService instrumentDefinitionService;

        #region public properties

        public IBusinessAccountManager AccountMan { get { return _businessAccountManager; } }

        public string UserAccount { get { return _businessAccountManager.Account; } }

        public bool IGUser { get { return _businessAccountManager.IGUser; } }

        #endregion

        #region Protected Constructor

        /// <summary>
        /// Protected, so callers go through GetInstance. Subscribes to account updates and to the
        /// interest handler's incoming messages; Dispose removes both subscriptions.
        /// </summary>
        protected L2OrderManager(IBusinessAccountManager businessAccountManagerManager, IInterestHandler intManager, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            _userManager = userManager;
            _businessAccountManager = businessAccountManagerManager;
            _interestHandler = intManager;
            _businessAccountManager.UpdateEvent += new Delegates.SingleParamDelegate<IUpdate>(OnUserManUpdateEvent);
            _interestHandler.UpdateEvent += new InterestHandler.OnUpdate(Transactional_UpdateEvent);
            this.instrumentDefinitionService = instrumentDefinitionService;
        }

        #endregion

        #region Supported Order types

        /// <summary>
        /// Asks each supported-order entry for the order type it can trade on the definition and
        /// keeps the non-null answers, so the list is empty when none applies. For example, a forex
        /// definition whose exchange is tradable contributes typeof(L2Order_FX) from the FX entry.
        /// </summary>
        public List<Type> SupportedOrderTypes(InstrumentDefinitionClass definition)
        {
            System.Collections.Generic.List<System.Type> supported_order_types = new System.Collections.Generic.List<System.Type>();

            foreach (SupportedOrderDelegate order_delegate in m_SupportedOrders)
            {
                System.Type order_type = order_delegate(definition);

                if (order_type != null)
                {
                    supported_order_types.Add(order_type);
                }
            }
            return supported_order_types;
        }

        /// <summary>
        /// Stops at the first entry whose type equals requiredType exactly; a base or derived type
        /// of the returned type does not count as a match.
        /// </summary>
        public bool OrderSupported(InstrumentDefinitionClass definition, Type requiredType)
        {
            foreach (SupportedOrderDelegate order_delegate in m_SupportedOrders)
            {
                System.Type order_type = order_delegate(definition);

                if (order_type != null && order_type.Equals(requiredType))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region amend,close,new (single and multi)

        /// <summary>
        /// Only open positions can be amended; any other PositionDefinition, or null, gives null.
        /// </summary>
        public IL2AmendOpenPosition AmendOrder(PositionDefinition position)
        {
            if (position is IOpenPositionDefinition)
                return L2AmendOpenPosition.CreateInstance(this, position as IOpenPositionDefinition, _userManager, instrumentDefinitionService);
            else
                return null;
        }

        public L2Order CloseOrder(object order_details)
        {
            foreach (InstanceDelegate order_delegate in m_CloseOrdersMap)
            {
                L2Order temp_order = order_delegate(this, order_details, _userManager, instrumentDefinitionService);
                if (temp_order != null)
                {
                    return temp_order;
                }
            }
            return null;
        }

        public L2Order DeleteOrder(object order_details)
        {
            foreach (InstanceDelegate order_delegate in m_DeleteOrdersMap)
            {
                L2Order temp_order = order_delegate(this, order_details, _userManager, instrumentDefinitionService);
                if (temp_order != null)
                {
                    return temp_order;
                }
            }
            return null;
        }

        public L2Order SplitOrder(object order_details)
        {
            foreach (InstanceDelegate order_delegate in m_SplitOrdersMap)
            {
                L2Order temp_order = order_delegate(this, order_details, _userManager, instrumentDefinitionService);
                if (temp_order != null)
                {
                    return temp_order;
                }
            }
            return null;
        }

        public L2Order NewOrder(object order_details)
        {
            return NewOrderEx(order_details, false);
        }
        
        public L2Order NewOrderEx(object order_details, bool unitTest) 
        {
            foreach (InstanceDelegate order_delegate in m_NewOrdersMap)
            {
                L2Order temp_order = order_delegate(this, order_details, _userManager, instrumentDefinitionService);
                if (temp_order != null)
                {
                    return temp_order;
                }
            }
            return null;
        }

        public L2Order ClientTradeBooking(object order_details) {
            foreach (InstanceDelegate order_delegate in m_ClientTradeBookingMap) {
                L2Order temp_order = order_delegate(this, order_details, _userManager, instrumentDefinitionService);
                if (temp_order != null) {
                    return temp_order;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike PlaceOrder, this does not substitute &lt;CLORDID&gt; or set SenderLocationID. It
        /// only fills the common placeholders, wraps the text as a transactional message and sends
        /// it with the next sequence number.
        /// </summary>
        public void SendMessage(string fixMessage, string server)
        {
            PrivateProcessOrder(ref fixMessage);
            IL2Message msg = InterestGroup.Transactional.CreateMessage(fixMessage);
            _interestHandler.SendMessage(msg, server, ++m_nMsgID);
        }

        #endregion

        #region Event Handling (Broadcast)

        // event handling
        public event Delegates.SingleParamDelegate<FixMessage> OnBusinessEvent;

        private void OnUserManUpdateEvent(IUpdate param)
        {
           
        }

        /// <summary>
        /// Pump Received messages to outbound delegate 
        /// </summary>
        /// <param name="Args">The message text.</param>
        private void Transactional_UpdateEvent(IL2Message Args)
        {
            if (OnBusinessEvent != null)
            {
                FixMessage fix_msg = Args as FixMessage;
                string msgType;

                // Messages whose MsgType is "CG" are dropped and never reach subscribers; messages
                // without a MsgType are still forwarded.
                if (fix_msg.TryGet(FixTag.MsgType, out msgType))
                {
                    if (msgType == "CG")
                        return;
                }

                // Each subscriber is started separately with BeginInvoke, so this handler returns
                // without waiting and one slow subscriber does not hold up the others. The order
                // in which subscribers run is not fixed.
                foreach (Delegates.SingleParamDelegate<FixMessage> del in OnBusinessEvent.GetInvocationList())
                {
                    del.BeginInvoke(fix_msg, null, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Substitutes the new ID for every &lt;CLORDID&gt; in the template and passes the changed
        /// text back to the caller through ref.
        /// </summary>
        protected string GetNewClientOrderID(ref string FixMessage, bool bIsParent)
        {
            string clientOrderID = NewClientOrderID(bIsParent);
            FixMessage = FixMessage.Replace("<CLORDID>", clientOrderID);
            return clientOrderID;
        }


        private void PrivateProcessOrder(ref string strOrder)
        {
            // One timestamp is taken and used for both sending and transaction time, so the two
            // fields carry the same value.
            string sendingTime = FixValueConvert.From(System.DateTime.UtcNow);

            // replace current time in yyyyMMdd-hh:mm:ss.SSS format for fix message
            strOrder = strOrder.Replace("<SENDING_TIME>", sendingTime);
            if (strOrder.Contains("<TRANSACTION_TIME>"))
                strOrder = strOrder.Replace("<TRANSACTION_TIME>", sendingTime);
            // Replace leaves absent placeholders alone, so a template needs to contain only the
            // ones it uses.
            strOrder = strOrder.Replace("<USERNAME>", _businessAccountManager.UserName);
            strOrder = strOrder.Replace("<MASTER_ACCOUNT>", _businessAccountManager.Account);

            strOrder = strOrder.Replace("<L2VERSION>", CALRIRIX.GeneralFunctionLibrary.L2AssemblyVersion.Value);

        }

        /// <summary>
        /// Chooses the client order ID in one of three ways. A null ID generates a new parent or
        /// child ID and writes it into &lt;CLORDID&gt;. L2Order.CapCheckOrderID is returned as is,
        /// and the placeholder is left in place. Any other value is written into &lt;CLORDID&gt; as
        /// given. The method returns the ID that was used.
        /// </summary>
        public string PlaceOrder(string fixMessage, string strServer, bool bIsParent, string clientOrderID)
        {
            if (clientOrderID == null)
            {
                clientOrderID = GetNewClientOrderID(ref fixMessage, bIsParent);
            }
            else
            {
                if (clientOrderID != L2Order.CapCheckOrderID)
                {
                    fixMessage = fixMessage.Replace("<CLORDID>", clientOrderID);
                }
            }

            PrivateProcessOrder(ref fixMessage);

            FixMessage msg = new FixMessage(fixMessage);
            var ipAddress = _userManager.ClientsIPAddress;

            // Falls back to "Not Set" when the client IP is null or empty, so the tag is always
            // present.
            msg.Set(FixTag.SenderLocationID, string.IsNullOrEmpty(ipAddress) ? "Not Set" : ipAddress);

            _interestHandler.SendMessage(msg, strServer, ++m_nMsgID);

            return clientOrderID;
        }

        // destructor
        ~L2OrderManager()
        {
            // Call Dispose with false.  Since we're in the
            // destructor call, the managed resources will be
            // disposed of anyways.
            Dispose(false);
        }

        public string NewClientOrderID(bool bIsParent)
        {
            if (bIsParent)
            {
                return _userManager.NewParentOrderID;
            }

            return _userManager.NewClientOrderID;
        }
    }

}
#endregion
