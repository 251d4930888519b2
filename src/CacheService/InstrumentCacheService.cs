/*
 * Caches instrument definitions by identifier value and keeps only the newest version of each.
 * AddOrReplace inserts an instrument unless the cached copy has a higher nVersion.
 * TryToUpdateCache applies an incoming update in place to the cached object when the update's
 * version number is higher, then appends a line to that object's UpdateLog. Both hold the cache
 * lock, and the update also locks the instrument object.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.CacheService
{
    public class InstrumentCacheService : CacheServiceBase<InstrumentDefinitionClass, string>
    {
        public InstrumentCacheService(MemoryCacheOptions cacheOptions = null) : base(cacheOptions)
        {
            // The options are empty, so entries get no expiry unless a caller passes its own
            // options.
            _cacheEntryOptions = new MemoryCacheEntryOptions() {
            };
        }

        public override void AddOrReplace(InstrumentDefinitionClass cacheObj, MemoryCacheEntryOptions entryOption = null)
        {
            if (cacheObj is null) return;

            lock (_cache)
            {
                if (_cache.TryGetValue(cacheObj.Identifier.Value, out InstrumentDefinitionClass existingObj))
                {
                    // Equal versions replace the entry. With cached 5 and incoming 5 the new
                    // object is stored; with cached 6 and incoming 5 the incoming object is
                    // discarded.
                    if (existingObj.nVersion <= cacheObj.nVersion)
                    {
                        //new instrument is not older than cache instrument
                        _cache.Remove(existingObj.Identifier.Value);
                    }
                    else
                        return;
                }

                _cache.Set(cacheObj.Identifier.Value, cacheObj, entryOption is null ? _cacheEntryOptions : entryOption);
            }
        }

        public bool TryToUpdateCache(Protobuf.Models.InstrumentUpdate update, out InstrumentDefinitionClass updatedInst)
        {
            updatedInst = null;
            lock (_cache)
            {
                // A missing instrument returns false with updatedInst null. A found but not newer
                // instrument also returns false, yet leaves updatedInst set to the cached object,
                // so callers must check the return value.
                if (_cache.TryGetValue(update.Instrument.Identifier.Value, out updatedInst))
                {
                    //instrument found in cache, will have to update it.
                    lock (updatedInst)
                    {
                        var oldVNumber = updatedInst.nVersion;

                        if (oldVNumber < update.Instrument.VersionNumber)
                        {
                            updatedInst.Process(update.Instrument);

                            // The time logged is UTC in short time format.
                            updatedInst.UpdateLog.AppendLine("Instrument " + updatedInst.Identifier.Value + " updated." + string.Format(" Old version number: {0}, new version number {1}.", oldVNumber, update.Instrument.VersionNumber) + " Time of update:" + DateTime.UtcNow.ToShortTimeString());

                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
