/*
 * Caches search results keyed by their SearchParameters object, so a lookup hits only when the
 * parameters match under that type's equality.
 */
using CALRIRIX.Business.Rest.RestSearch.Utilities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.CacheService
{
    public class SearchCacheService : CacheServiceBase<ResultCacheObj, SearchParameters>
    {
        public SearchCacheService(MemoryCacheOptions cacheOptions = null) : base(cacheOptions)
        {
            // Example: an entry read every 30 seconds still expires at 60 seconds, while one left
            // unread for 40 seconds expires at 40 seconds.
            _cacheEntryOptions = new MemoryCacheEntryOptions()
            {
                //Make entry expire after 60 seconds, sliding 40s
                AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(60),
                SlidingExpiration = TimeSpan.FromSeconds(40)
            };
        }

        public override void AddOrReplace(ResultCacheObj cacheObj, MemoryCacheEntryOptions entryOption = null)
        {
            lock (_cache)
            {
                // A new result for matching parameters replaces the old one unconditionally,
                // restarting both expiry timers.
                if (_cache.TryGetValue(cacheObj.SearchParameters, out _))
                {
                    _cache.Remove(cacheObj.SearchParameters);
                }

                _cache.Set(cacheObj.SearchParameters, cacheObj, entryOption is null ? _cacheEntryOptions : entryOption);
            }
        }
    }
}
