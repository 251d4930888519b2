/*
 * Process-wide order manager for split orders, created lazily on the first GetInstance with the
 * transactional interest group and the shared account, user and instrument services.
 */
using System.Xml.XPath;
using CALRIRIX.Messaging;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business
{
    public class SplitOrderManager : L2OrderManager
    {
        private static SplitOrderManager _instance;
        private static readonly object _padlock = new object();

        private SplitOrderManager() : base(AccountManager.Instance, 
                           new InterestHandler(InterestGroup.Transactional),
                            UserManager.Instance,
                            InstrumentDefinitionService.Instance) { }

        public static SplitOrderManager GetInstance(bool unitTest)
        {
            // The lock makes the null check and creation atomic, so concurrent first calls still
            // create a single instance.
            lock (_padlock)
            {
                if (_instance == null)
                {
                    _instance = new SplitOrderManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Destructor for SplitOrderManager.
        /// </summary>
        ~SplitOrderManager()
        {
            // Passes false as the finalizer path, following the standard dispose pattern in which
            // managed objects are not touched.
            Dispose(false);
        }

        internal string PlaceOrder(string fixMessage, string strServer, bool bIsParent, string clientOrderId)
        {
            // Returns the client order id from the base PlaceOrder; L2Order_Split returns this as
            // its own result.
            clientOrderId = base.PlaceOrder(fixMessage, strServer, bIsParent, clientOrderId);
            return clientOrderId;
        }       
    }
}
