/*
 * Process-wide coordinator for trade input, built lazily with double-checked locking on a volatile
 * field. It adds nothing to the base class, yet its instance has its own semaphore, identifier
 * lists and events, separate from the bet input coordinator's.
 */
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class TradeInputIdentityCoordinator : AbstractIdentityCoordinator<ITradeInputCoordinator>, ITradeInputCoordinator
    {
        private static readonly object InstanceLock = new object();
        private static volatile TradeInputIdentityCoordinator _instance;

        private TradeInputIdentityCoordinator()
        {
        }

        public static TradeInputIdentityCoordinator Instance
        {
            get
            {
                if (_instance == null)
                    lock (InstanceLock)
                        if (_instance == null)
                            _instance = new TradeInputIdentityCoordinator();

                return _instance;
            }
        }
    }
}
