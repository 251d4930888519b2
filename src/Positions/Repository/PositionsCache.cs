/*
 * Caches position collections keyed by account id on top of CacheBase. UpdateCacheItem merges
 * incoming positions into an account's cached collection while holding a timed lock on
 * DataCacheLock.
 */
namespace CALRIRIX.Business.Positions.Repository
{
    using System.Collections.Generic;

    using GeneralFunctionLibrary.Logger;

    using GeneralFunctionLibrary;

    public class PositionsCache : CacheBase<PositionsCache, string, PositionCollection>
    {

        private PositionsCache()
            : base()
        { }

        internal void UpdateCacheItem(
            string accountID,
            PositionCollection newPositions)
        {
            using (TimedAccessLock<object> tl = new TimedAccessLock<object>(this.DataCacheLock, 1000))
            {
                if (!tl.LockSuccessful)
                {
                    GeneralFunctionLibrary.Logger.Logger.LogError("Lock timeout");
                }

                PositionCollection cachedPositions;
                if (this.DataCache.TryGetValue(accountID, out cachedPositions))
                {
                    // An account cached with a null collection is left as it is, and the update is
                    // dropped.
                    if (cachedPositions == null)
                        return;

                    // Merges by the DealID taken from each value: deleted entries are removed, and
                    // others replace any cached entry with the same DealID. For example, cached
                    // {D1, D2} with incoming {D1 deleted, D3} leaves {D2, D3}. Null values are
                    // skipped.
                    foreach (var entry in newPositions)
                    {
                        if (entry.Value == null)
                            continue;

                        if (entry.Value.Deleted)
                        {
                            cachedPositions.Remove(entry.Value.DealID);
                        }
                        else
                        {
                            PositionDefinition postionDef;
                            if (cachedPositions.TryGetValue(entry.Value.DealID, out postionDef))
                            {
                                cachedPositions.Remove(entry.Value.DealID);
                            }

                            cachedPositions.Add(entry.Value.DealID, entry.Value);
                        }
                    }
                }
                else
                {
                    // A first update for an account is stored whole through AddToCache, without
                    // the delete filtering above, so entries marked Deleted are kept.
                    this.AddToCache(accountID, newPositions);
                }
            }
        }
    }
}
