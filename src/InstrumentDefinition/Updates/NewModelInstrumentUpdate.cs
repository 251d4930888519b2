using System;
using CALRIRIX.Business.CacheService;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentDefinition.Updates
{
    /// <summary>
    /// Class for updating instruments.
    /// </summary>
    public class NewModelInstrumentUpdate : IDisposable
    {
        #region Private variables
        private InstrumentDefinitionClass _instrument;
        #endregion 
        #region Public properties
        /// <summary>
        /// Property for accessing instrument.
        /// </summary>
        public InstrumentDefinitionClass Instrument => _instrument;
        #endregion
        #region Public methods
        /// <summary>
        /// Verifies or updates curent instrument in cache.
        /// </summary>
        /// <param name="instrumentUpdate">Variable <see cref="InstrumentUpdate"/>.</param>
        /// <param name="cache">variable <see cref="InstrumentCacheService"/></param>
        /// <returns></returns>
        public bool TryUpdateInstrument(InstrumentUpdate instrumentUpdate, InstrumentCacheService cache)
        {
            // The cache must assign the out parameter on both outcomes. After a false return,
            // Instrument holds whatever the cache wrote, not the previous value.
            if ( cache.TryToUpdateCache(instrumentUpdate, out _instrument))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Clean up resourses.
        /// </summary>
        public void Dispose()
        {
            // Only drops this object's reference. The instrument it pointed to is not modified
            // here.
            _instrument = null;
        }
        #endregion
    }
}
