/*
 * Keeps the process-wide collection of exchange definitions and answers lookups over it. The base
 * class builds the collection from messages produced by the exchange definition requester and
 * factory. Reads lock _fixObjects and return copies or single items. A second map from segment ID
 * to exchange is kept in step by the AddItem, RemoveItem and UpdateItem overrides under its own
 * lock. FinalUpdate reacts to changes of an exchange's Tradable flag by requesting or cancelling
 * its orders through OrderDownloadManager, and OnRequesterUpdate records deletion messages before
 * the base handles them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.OrderManager.Internal;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
	public class ExchangeDefinitionService : FixObjectCollectionUpdateService, IExchangeDefinitionService
    {

        TickMatrixRequester _TickMatrixRequester;
	    /// <summary>
	    /// When set, no TickMatrixRequester is created, and the flag is passed on to
	    /// OrderDownloadManager.
	    /// </summary>
	    private readonly bool _unitTesting;

        ExchangeDefinitionService(bool unitTest)
            : base(ExchangeDefinition_ClassFactory.GetFactory(), BusinessProxyExchangeDefinition_Requester.CreateInstance())
        {
            // In unit-test mode _TickMatrixRequester stays null, so the TickMatrixRequester
            // property returns null.
            if (!unitTest)
            {
                _TickMatrixRequester = new TickMatrixRequester();
            }
		    _unitTesting = unitTest;
            Logger.Log(LogLevel.Info, "ExchangeDefinitionService Startup");
        }

        public static bool IsExchangePublicButNotPermissioned(IExchangeDefinition exchange)
        {
            // True only for a public-hierarchy exchange with neither permission level; null gives
            // false. Example: PublicHierarchy true with PermissionLevel1 and PermissionLevel2 both
            // false gives true, while either level set gives false.
            return (exchange != null && exchange.PublicHierarchy && !(exchange.PermissionLevel1 || exchange.PermissionLevel2));
        }
		#region Singleton Constructor
        static readonly object          _singletonPadlock = new object();

        /// <summary>
        /// volatile so that the unlocked first check in Instance sees a fully constructed object.
        /// </summary>
        static volatile ExchangeDefinitionService _instance;

        #region Instance

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists. The unitTest
        /// argument counts only on the call that creates the instance; later calls ignore it.
        /// </summary>
        public static IExchangeDefinitionService Instance(bool unitTest = false)
        {
            if (_instance == null)
            {
                lock (_singletonPadlock)
                {
                    if (_instance == null)
                    {
                        _instance = new ExchangeDefinitionService(unitTest);
                    }
                }
            }

            return _instance;
        }
        #endregion

        #region DisposeInstance

        /// <summary>
        /// Disposes and forgets the singleton under the same lock. The next Instance call builds a
        /// fresh one and reads its unitTest argument again.
        /// </summary>
        public static void DisposeInstance()
        {
            lock (_singletonPadlock)
            {
                if (_instance != null)
                {
                    _instance.Dispose();
                    _instance = null;
                }
            }
        }

		#endregion
		#endregion

        public TickMatrixRequester TickMatrixRequester
        {
            get { return _TickMatrixRequester; }
        }

        #region Overridden FixObjectCollectionUpdateService methods
        bool _disposed = false;
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeat calls no-ops. It is set only after base disposal returns, so
            // an exception there leaves it false.
            if (_disposed) return;
            if (_TickMatrixRequester != null)
                _TickMatrixRequester.Dispose();
            base.Dispose(disposing);
            _disposed = true;
        }

        public override void FinalUpdate(IUpdate update)
        {
            // Only ExchangeDefinitionUpdate instances get further handling here; other updates are
            // ignored.
            ExchangeDefinitionUpdate exchUpdate = update as ExchangeDefinitionUpdate;

            if (exchUpdate != null)
            {
                UpdateOrderTypes(exchUpdate);
            }
        }


        #region Interface_ExchangeDefinitionService
        public IExchangeDefinition GetExchange(string strExchangeID)
        {

            lock (_fixObjects)
            {
                IFixObject fixObject;
                // Returns null when the key is missing or the stored object is not an
                // ExchangeDefinition.
                if (_fixObjects.TryGetValue(strExchangeID, out fixObject))
                    return fixObject as ExchangeDefinition;
            }
            return null;
        }
        public ExchangeDefinitionCollection GetExchanges()
        {
            // The snapshot is built under the lock. A stored object that is not an
            // ExchangeDefinition is added as null under its key.
            ExchangeDefinitionCollection Exchanges = new ExchangeDefinitionCollection();
            lock (_fixObjects)
            {
                foreach (KeyValuePair<string, IFixObject> pair in _fixObjects)
                {
                    Exchanges.Add(pair.Key, pair.Value as ExchangeDefinition);
                }
            }
            return Exchanges;
        }

        public ExchangeDefinitionCollection GetPermissionedExchanges()
        {
            var Exchanges = new ExchangeDefinitionCollection();
            lock (_fixObjects)
            {
                foreach (KeyValuePair<string, IFixObject> pair in _fixObjects)
                {
                    var exchange = pair.Value as ExchangeDefinition;
                    // Only exchanges whose CanViewInstruments is true are copied.
                    if (exchange != null && exchange.CanViewInstruments)
                    {
                        Exchanges.Add(pair.Key, exchange);
                    }
                }
            }
            return Exchanges;
        }

        public ExchangeDefinitionCollection GetExchangesByName(string strDisplayName)
        {
            ExchangeDefinitionCollection Exchanges = new ExchangeDefinitionCollection();
            lock (_fixObjects)
            {
                foreach (IFixObject fixObj in _fixObjects.Values)
                {
                    ExchangeDefinition Exch = fixObj as ExchangeDefinition;
                    // The display name must match exactly, using C#'s case-sensitive ordinal
                    // string equality. Results are keyed by each exchange's primary key.
                    if (Exch != null && Exch.DisplayName == strDisplayName)
                    {
                        Exchanges.Add(Exch.GetPrimaryKey(), Exch);
                    }
                }
            }
            return Exchanges;
        }

        protected override void AddItem(IFixObject theObject)
        {
            try
            {
                ExchangeDefinition exchangeDef = theObject as ExchangeDefinition;
                if (exchangeDef != null)
                {
                    // Each segment ID maps to the first exchange that registered it; a later
                    // exchange with the same segment leaves the entry unchanged. Errors are
                    // written to the console, and base.AddItem still runs.
                    foreach (var segmentID in exchangeDef.GetSegmentIDs())
                    {
                        lock (_segmentToExchangeLookupPadlock)
                        {
                            if (!_segmentToExchangeLookup.ContainsKey(segmentID))
                            {
                                _segmentToExchangeLookup.Add(segmentID, exchangeDef);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            base.AddItem(theObject);
        }

        protected override void RemoveItem(IFixObject theObject)
        {
            try
            {
                ExchangeDefinition exchangeDef = theObject as ExchangeDefinition;
                if (exchangeDef != null)
                {
                    // Removes the entry for each of this exchange's segment IDs, whichever
                    // exchange that entry points to. Errors are written to the console, and
                    // base.RemoveItem still runs.
                    foreach (var segmentID in exchangeDef.GetSegmentIDs())
                    {
                        lock (_segmentToExchangeLookupPadlock)
                        {
                            if (_segmentToExchangeLookup.ContainsKey(segmentID))
                            {
                                _segmentToExchangeLookup.Remove(segmentID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            base.RemoveItem(theObject);
        }

        protected override void UpdateItem(IFixObject theObject)
        {
            try
            {
                // Calls this class's RemoveItem and AddItem, so the base sees a remove and an add
                // of the object before its own UpdateItem. This re-registers the object's current
                // segment IDs.
                RemoveItem(theObject);
                AddItem(theObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            base.UpdateItem(theObject);
        }

        Dictionary<string, ExchangeDefinition> _segmentToExchangeLookup = new Dictionary<string, ExchangeDefinition>();
        object _segmentToExchangeLookupPadlock = new object();
        public ExchangeDefinition GetExchangeBySegmentID(string strSegmentID)
        {
            // Null or empty IDs return null.
            if (string.IsNullOrEmpty(strSegmentID)) return null;
            lock (_segmentToExchangeLookupPadlock)
            {
                ExchangeDefinition lookupExchange = null;
                if (_segmentToExchangeLookup.TryGetValue(strSegmentID, out lookupExchange))
                {
                    return lookupExchange;
                }
            }

            // Fallback for segments absent from the lookup: a linear scan of all exchanges using
            // HasSegment. A match found here is not added to the lookup.
            lock (_fixObjects)
            {
                foreach (KeyValuePair<string, IFixObject> pear in _fixObjects)
                {
                    ExchangeDefinition ex = pear.Value as ExchangeDefinition;
                    if (ex != null && ex.HasSegment(strSegmentID))
                    {
                        return ex;
                    }
                }
            }
            return null;
        }

        public ExchangeSegment GetSegment(string strSegmentID)
        {
            lock (_fixObjects)
            {
                // Linear scan that returns the first matching segment in the collection's
                // enumeration order.
                foreach (IFixObject fixObj in _fixObjects.Values)
                {
                    ExchangeDefinition ex = fixObj as ExchangeDefinition;
                    if (ex != null)
                    {
                        ExchangeSegment exSeg = ex.GetSegment(strSegmentID);
                        if (exSeg != null)
                        {
                            return exSeg;
                        }
                    }
                }
            }
            return null;
        }

        public ExchangeDefinitionCollection GetExchangesByAlias(string strAlias)
        {
            ExchangeDefinitionCollection Exchanges = new ExchangeDefinitionCollection();
            lock (_fixObjects)
            {
                foreach (IFixObject fixObj in _fixObjects.Values)
                {
                    ExchangeDefinition Exch = fixObj as ExchangeDefinition;
                    // Collects every exchange for which HasAlias accepts the alias, keyed by
                    // primary key.
                    if (Exch != null && Exch.HasAlias(strAlias))
                    {
                        Exchanges.Add(Exch.GetPrimaryKey(), Exch);
                    }
                }
            }
            return Exchanges;
        }

        void UpdateOrderTypes(ExchangeDefinitionUpdate ex_update)
        {
            if (ex_update == null) return;
            if (ex_update.Exchange == null) return;
            // Acts only when the update flags a Tradable change. A tradable exchange requests its
            // orders with OnOrderUpdate as callback and processes the returned snapshot. Otherwise
            // the request for that callback is cancelled and the exchange's orders are cleared.
            if (ex_update.Contains(ExchangeUpdate.Tradable))
            {
                if (ex_update.Exchange.Tradable)
                {
                    OrderDownloadManager instance = OrderDownloadManager.GetInstance(_unitTesting);
                    ex_update.Exchange.ProcessOrderSnapshot(instance.RequestOrders(ex_update.Exchange.ExchangeID, ex_update.Exchange.OnOrderUpdate));
                }
                else
                {
                    OrderDownloadManager instance = OrderDownloadManager.GetInstance(_unitTesting);
                    instance.CancelOrderRequest(ex_update.Exchange.ExchangeID, ex_update.Exchange.OnOrderUpdate);
                    ex_update.Exchange.ClearOrders();
                }
            }
        }

        List<string> _deletedExchanges = new List<string>();
        object _deletedExchangesLock = new object();
        protected override void OnRequesterUpdate(object sender, EventArgs<FixMessage> e)
        {
            // Deleted exchange symbols are recorded without duplicates before the base class
            // processes the message. No code in this class removes entries, so a symbol stays
            // listed even if the exchange is sent again later.
            lock (_deletedExchangesLock)
            {
                FixMessage fixMessage = e.Value;
                string str;
                if (fixMessage.TryGet(FixTag.Delete, out str) && str == "Y")
                {
                    string exchg;
                    if ( fixMessage.TryGet(FixTag.ExchangeSymbol, out exchg) )
                    {
                        if (!_deletedExchanges.Contains(exchg))
                        {
                            _deletedExchanges.Add(exchg);
                        }
                    }
                }
            }
            base.OnRequesterUpdate(sender, e);
        }

        public List<string> GetDeletedExchanges()
        {
            lock (_deletedExchangesLock)
            {
                // A copy is returned, so callers can read it outside the lock. Later deletions do
                // not show up in it.
                return new List<string>(_deletedExchanges);
            }
        }

        #endregion

        #region Interface_IExchangeDefinitionService

        /// <summary>
        /// The explicit interface members below forward to the matching base-class members.
        /// </summary>
        event MethodInvoker IExchangeDefinitionService.OnDownloadComplete
        {
            add
            {
                base.OnDownloadComplete += value;
            }
            remove
            {
                base.OnDownloadComplete -= value;
            }
        }

        void IExchangeDefinitionService._OnDownloadComplete()
        {
            base._OnDownloadComplete();
        }

        object IExchangeDefinitionService.GetCollection()
        {
            return base.GetCollection();
        }

        event SingleParamDelegate<IUpdate> IExchangeDefinitionService.UpdateEvent
        {
            add
            {
                base.UpdateEvent += value;
            }
            remove
            {
                base.UpdateEvent -= value;
            }
        }

        #endregion
        #endregion

    }
}
