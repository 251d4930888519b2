/*
 * Generic cache contract keyed by K that holds reference-type values. AddOrReplace receives only
 * the value, so the key must come from the value itself. TryGetFromCache follows the try pattern.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;

namespace CALRIRIX.Business.CacheService
{
    public interface ICacheService<T, K> where T : class
    {
        void Add(K key, T cacheData);
        Task AddAsync(K key, T cacheObj);
        void AddOrReplace(T cacheObj, [System.Runtime.InteropServices.Optional] MemoryCacheEntryOptions entryOption);
        Task AddOrReplaceAsync(T cacheData);
        bool IsInCache(K key);
        bool Remove(K key);
        bool TryGetFromCache(K key, out T cacheObj);
    }
}
