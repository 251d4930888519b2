/*
 * Represents one segment of an exchange and resolves tick matrices for it, trying a lookup by
 * matrix name first and then one by currency. Both collections start from a default tick size
 * chosen from the parent exchange's aliases. They receive bounds later through the tick-matrix
 * requester of the shared ExchangeDefinitionService. Initialise subscribes and requests by segment
 * id, and the overload with a name requests each named matrix at most once per process.
 * OnTickMatrixBoundsKeyEvent routes the returned bounds into the right collection.
 */
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    public class ExchangeSegment
    {
        #region Public Properties

        public ExchangeDefinition Exchange
        {
            get { return _mParentId; }    
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A named matrix wins; the currency collection is asked only when the name lookup returns
        /// null. For example, an unknown name with a known currency yields that currency's matrix.
        /// </summary>
        public virtual ITickMatrix TickMatrix(string name, Currency currency)
        {
            ITickMatrix result;
            lock (_mTickMatrixNameCollection)
            {
                result = _mTickMatrixNameCollection.GetTickMatrix(name);
            }

            if (result == null)
            {
                // This takes the currency-collection lock, which TickMatrixByCurrency takes again;
                // a C# lock allows that on the same thread.
                lock (_mTickMatrixCollection)
                {
                    result = TickMatrixByCurrency(currency);
                }
            }

            return result;
        }
        public virtual ITickMatrix TickMatrixByCurrency(Currency currency)
        {
            ITickMatrix result;
            lock (_mTickMatrixCollection)
            {
                result = _mTickMatrixCollection.GetTickMatrix(currency);
            }

            return result;
        }

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// The default tick size is fixed here from the parent's aliases as they stand at
        /// construction, so an OTC alias added later does not change it.
        /// </summary>
        public ExchangeSegment(string segmentId, ExchangeDefinition parentId)
        {
            _mStrSegmentId = segmentId;
            _mParentId = parentId;
            
            InitialiseTickMatrixKeyCollection();
        }

        #endregion

        #region Private Methods

        private void InitialiseTickMatrixKeyCollection()
        {
            SetDefaultTickSize();
            _mTickMatrixNameCollection = new TickMatrixNameCollection(_mDefaultTickSize);
            _mTickMatrixCollection = new TickMatrixCurrencyCollection(_mDefaultTickSize);
        }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void SetDefaultTickSize()
        {
            // An exchange with the OTC alias gets a default tick of 1.0; any other gets 0.1.
            _mDefaultTickSize = _mParentId.HasAlias("OTC") ? 1.0m : 1E-1m;
        }

        private const decimal DEFAULT_TICK_SIZE = 1E-1m;

        #endregion
        
        #region Member variables

        private readonly string _mStrSegmentId;
        private decimal _mDefaultTickSize;

        private readonly ExchangeDefinition _mParentId;
        private TickMatrixCurrencyCollection _mTickMatrixCollection;
        private TickMatrixNameCollection _mTickMatrixNameCollection;
        /// <summary>
        /// Shared by all segments, this records which matrix names were already requested and the
        /// version asked for. It is never cleared here.
        /// </summary>
        private static Dictionary<string, string> _requestedMatrices = new Dictionary<string, string>();
        
        #endregion

        #region Initialisation

        public string SegmentId
        {
            get { return _mStrSegmentId; }
        }
        
        /// <summary>
        /// Does nothing for an exchange whose instruments cannot be viewed, that is, one not
        /// tradable and at permission level 0. Otherwise it subscribes for currency-keyed bounds
        /// under this segment id and requests them, passing "0" as the version.
        /// </summary>
        internal void Initialise()
        {
            if (null == _mParentId) return;

            if (!_mParentId.CanViewInstruments) return;

            var exsService = ExchangeDefinitionService.Instance(false);
            if (null != exsService)
            {
                var tickMatrixRequester = exsService.TickMatrixRequester;
                if (null != tickMatrixRequester)
                {
                    tickMatrixRequester.SubscribeToTickMatrixBoundsEvent(SegmentId, new TickMatrixRequester.TickMatrixBoundsKeyDelegate<Currency>(OnTickMatrixBoundsKeyEvent<Currency>));
                    tickMatrixRequester.RequestTickMatrix(SegmentId, "0");
                }
            }
        }

        internal void Initialise(string tickMatrixName, string versionNumber)
        {
            if (null == _mParentId) return;

            if (!_mParentId.CanViewInstruments) return;

            lock (_requestedMatrices)
            {
                // The first caller for a name records it and makes the request. Later callers for
                // the same name, from any segment, return here before subscribing.
                if (_requestedMatrices.ContainsKey(tickMatrixName))
                    return;
                else
                    _requestedMatrices.Add(tickMatrixName, versionNumber);
            }

            var exsService = ExchangeDefinitionService.Instance(false);
            if (null != exsService)
            {
                var tickMatrixRequester = exsService.TickMatrixRequester;
                if (null != tickMatrixRequester)
                {
                    tickMatrixRequester.SubscribeToTickMatrixBoundsEvent(tickMatrixName, new TickMatrixRequester.TickMatrixBoundsKeyDelegate<string>(OnTickMatrixBoundsKeyEvent<string>));
                    tickMatrixRequester.RequestTickMatrixByName(tickMatrixName, versionNumber);
                }
            }
        }

        #endregion

        private void OnTickMatrixBoundsKeyEvent<T>(string strSegment, Dictionary<T, TickMatrixBoundsCollection> collection)
        {
            if (Logger.IsDebugEnabled()) Logger.LogDebug("_TickMatrixRequester_TickMatrixBoundsKeyEvent " + strSegment);

            // The key type decides the target. String-keyed bounds come from a named request and
            // go to the name collection whatever segment name is given, while currency-keyed
            // bounds are applied only when they are for this segment.
            if (collection is Dictionary<string, TickMatrixBoundsCollection>)
            {
                lock (_mTickMatrixNameCollection)
                {
                    _mTickMatrixNameCollection.UpdateBounds(collection as Dictionary<string, TickMatrixBoundsCollection>);
                }
            }
            else
            {
                if (strSegment == SegmentId)
                {
                    lock (_mTickMatrixCollection)
                    {
                        _mTickMatrixCollection.UpdateBounds(collection as Dictionary<Currency, TickMatrixBoundsCollection>);
                    }
                }
            }
        }
    }
}
