/*
 * Narrow instrument contract for cache registration and ALT tracking. Instruments are registered
 * or unregistered in batches through params arrays, and a single instrument can be added or
 * replaced asynchronously. ALT change callbacks are attached and detached per symbol, and a cached
 * ALT symbol is fetched with the try pattern.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using CALRIRIX.Business.CacheService;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Instruments
{
    public interface IMainInstrumentBase
    {
        /// <summary>
        /// Methods to manipulate cache service
        /// </summary>
        void RegisterInstrument(params InstrumentDefinitionClass[] ins);
        /// <summary>
        /// With params, callers may pass one instrument, several, or an array.
        /// </summary>
        void UnregisterInstrument(params InstrumentDefinitionClass[] ins);
        Task AddOrReplaceCacheAsync(InstrumentDefinitionClass ins);

        /// <summary>
        ///  Follow an ALT
        /// </summary>
        void LetMeKnowIfThisSymbolsAltInstrumentChanges(string altSymbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged);
        void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string altsymbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged);

        bool TryGetAltSymbolFromCache(string symbol, out string alt);
    }
}
