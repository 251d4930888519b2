/*
 * Wraps one MemoryCache per instance, keyed by K and holding reference objects T, with single and
 * bulk lookup, add and remove. Subclasses assign _cacheEntryOptions in their constructors and
 * implement AddOrReplace, which takes the key from the object itself. The async and parallel add
 * methods all route through Add or AddOrReplace. Writes in Add, and in the subclasses'
 * AddOrReplace, lock on the cache instance; the lookups here do not lock.
 */
using CALRIRIX.Business.Rest.RestSearch.Utilities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIRIX.Business.CacheService
{
    /// <summary>
    /// The cache service base. Encapsulates a microsoft memory cache. 
    /// Both a caching key and object definition must be supplied.
    /// </summary>
    public abstract class CacheServiceBase<T ,K> : ICacheService<T, K> where T : class
    {
        protected IMemoryCache _cache;
        protected MemoryCacheOptions _cacheOptions;
        protected MemoryCacheEntryOptions _cacheEntryOptions;

        /// <summary>
        /// Stays null until a subclass constructor assigns _cacheEntryOptions, and Add passes it to
        /// every Set it makes.
        /// </summary>
        public MemoryCacheEntryOptions CacheEntryOptions { get => _cacheEntryOptions; private set => _cacheEntryOptions = value; }

        public CacheServiceBase(MemoryCacheOptions cacheOptions = null)
        {
            _cacheOptions = cacheOptions is not null ? cacheOptions : GetDefaultOptions();
            _cache = new MemoryCache(_cacheOptions);
        }

        public bool TryGetFromCache(K key, out T cacheObj)
        {
            return _cache.TryGetValue<T>(key, out cacheObj);
        }

        public virtual IList<T> GetMultipleFromCache(IEnumerable<K> keys)
        {
            IEnumerable<T> data = keys.Select(key => {
                return _cache.TryGetValue<T>(key, out T result) ? result : null;
            }).Where(obj => obj is not null);

            return data.ToList();
        }

        public virtual IList<T> GetMultipleFromCache(IEnumerable<K> keys, out IList<K> notFoundKeys)
        {
            List<K> tempList = new List<K>();
            // Select is lazy, so tempList is filled only when ToList runs below. notFoundKeys
            // shares that list, so it holds the misses once the method returns. Example: with keys
            // a, b, c and only b cached, the result is [b] and notFoundKeys is [a, c].
            IEnumerable<T> data = keys.Select(key => {
                if (_cache.TryGetValue<T>(key, out T result))
                {
                    return result;
                }
                else
                {
                    tempList.Add(key);
                    return null;
                }
                
            }).Where(obj => obj is not null);

            notFoundKeys = tempList;
            return data.ToList();
        }

        public async Task AddOrReplaceAsync(T cacheData)
        {
            await Task.Run(() => AddOrReplace(cacheData));
        }

        public void Add(K key, T cacheData)
        {
            lock (_cache)
            {
                _cache.Set(key, cacheData, _cacheEntryOptions);
            }
        }

        public void AddOrReplaceMultiple(IEnumerable<T> addList)
        {
            // Items are added concurrently, so each subclass's AddOrReplace must take the cache
            // lock itself.
            Parallel.ForEach(addList, item =>  {
                AddOrReplace(item);
            });
        }

        public async Task AddAsync(K key, T cacheObj)
        {
            await Task.Run(() => Add(key, cacheObj));
        }

        public bool IsInCache(K key)
        {
            return _cache.TryGetValue(key, out _);
        }

        /// <summary>
        /// Removes an object from the cache by key.
        /// </summary>

        public bool Remove(K key)
        {
            // Returns false without touching the cache when the key is absent, and true after
            // removing it.
            if (IsInCache(key))
            {
                _cache.Remove(key);

                return true;
            }

            return false;
        }

        public abstract void AddOrReplace(T cacheObj, MemoryCacheEntryOptions entryOption = null);

        /// <summary>
        /// Used when no options are passed. Half the entries are compacted when a size limit is
        /// exceeded, and expired entries are scanned for every 5 seconds.
        /// </summary>
        private MemoryCacheOptions GetDefaultOptions() => new()
        {
            CompactionPercentage = 0.5,
            ExpirationScanFrequency = TimeSpan.FromSeconds(5)
        };
    }
}
