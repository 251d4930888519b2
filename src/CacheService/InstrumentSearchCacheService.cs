/*
 * Caches symbol search results keyed by Symbol. By default each entry expires two hours after it
 * is written, unless a caller passes other entry options.
 */
using CALRIRIX.Business.Instruments;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.CacheService
{
    public class InstrumentSearchCacheService : CacheServiceBase<SymbolSearchResultElement, string>
    {
        public InstrumentSearchCacheService(MemoryCacheOptions cacheOptions = null) : base(cacheOptions)
        {
            _cacheEntryOptions = new MemoryCacheEntryOptions()
            {
                //Make entry expire after 2 hours
                AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(2),
            };
        }

        public override void AddOrReplace(SymbolSearchResultElement cacheObj, MemoryCacheEntryOptions entryOption = null)
        {
            lock (_cache)
            {
                // Any existing entry for the symbol is replaced without any version check. Its
                // expiry restarts from this write.
                if (_cache.TryGetValue(cacheObj.Symbol, out _))
                {
                    _cache.Remove(cacheObj.Symbol);
                }

                _cache.Set(cacheObj.Symbol, cacheObj, entryOption is null ? _cacheEntryOptions : entryOption);
            }
        }
    }
}
