/*
 * Base for providers that wrap one IMainInstrumentLegacy service. Every member here forwards to
 * that service, so settings, weightings, instrument updates and queries all act on the shared
 * object passed to the constructor. Subclasses reach it through the protected field.
 */
using System;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System.Collections.Generic;

namespace CALRIRIX.Business.InstrumentProviderService.Providers
{
    public abstract class DbProviderBase 
    {
        #region fields

        protected IMainInstrumentLegacy _legacyService;

        #endregion

        #region  b. constructors
        /// <summary>
        /// A null service is rejected up front with NullReferenceException, so the forwarding
        /// members can use _legacyService without checks.
        /// </summary>
        protected DbProviderBase(IMainInstrumentLegacy db)
        {
            if (db == null)
                throw new NullReferenceException();

            _legacyService = db;
        }
        #endregion

        #region properties

        /// <summary>
        /// Environment and User hold no value of their own. Reading or writing them goes straight
        /// to the legacy service, so a change here is seen by anything else sharing that service.
        /// </summary>
        public string Environment
        {
            get
            {
                return _legacyService.Environment;
            }
            set
            {
                _legacyService.Environment = value;
            }
        }

        public string User
        {
            set
            {
                _legacyService.User = value;
            }
            get
            {
                return _legacyService.User;
            }

        }

        #endregion

        #region methods

        public void AddSearchWeightingForSymbol(string symbol)
        {
            _legacyService.AddSearchWeightingForSymbol(symbol);
        }

        /// <summary>
        /// Forwards to ClearAllWeightings on the shared service, the counterpart of
        /// AddSearchWeightingForSymbol.
        /// </summary>
        public void ClearAllSearchWeightings()
        {
            _legacyService.ClearAllWeightings();
        }

        /// <summary>
        /// The callback is handed to the legacy service together with the key; the legacy service
        /// decides when and how often it runs.
        /// </summary>
        public void AddInterestInInstrument(string key, Action<StoredInstrument> callBack)
        {
            _legacyService.AddInterestInInstrument(key, callBack);
        }

        /// <summary>
        /// The whole FIX message is passed on as the instrument update.
        /// </summary>
        public void AddInstrumentUpdate(CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage instrumentUpdateMessage)
        {
            _legacyService.Add(instrumentUpdateMessage);
        }
        /// <summary>
        /// The instrument is identified only by the Symbol and SymbolSfx tags of the message.
        /// </summary>
        public void RemoveInstrument(CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage instrumentUpdate)
        {
            _legacyService.Remove(instrumentUpdate.Get(FixTag.Symbol), instrumentUpdate.Get(FixTag.SymbolSfx));
        }

        public InstrumentDefinitionClass GetAltInstrument(string symbol)
        {
            return _legacyService.SearchForAltInstrumentInstD(symbol);
        }
        
        /// <summary>
        /// Results arrive through resultsDel rather than as a return value.
        /// </summary>
        public void SearchForSymbolsInExchange(string exchange, MainInstrumentBase.SearchUpdate resultsDel)
        {
            _legacyService.SearchForSymbolsInExchange(exchange, resultsDel);
        }

        public List<string> GetInstrumentTypes()
        {
            return _legacyService.GetInstrumentTypes();
        }

        public List<string> GetSymbolsForTheseSegments(List<string> oldSegs)
        {
            return _legacyService.GetSymbolsForTheseSegments(oldSegs);
        }

        public Dictionary<string, string> GetHighestVersionNumberForTheseSegIDs(List<string> segs)
        {
            return _legacyService.GetHighestVersionNumberForTheseSegIDs(segs);
        }

        public List<string> GetExpiredInstruments()
        {
            return _legacyService.GetExpiredInstruments();
        }

        #endregion

        protected int ho = 0;
    }
}
