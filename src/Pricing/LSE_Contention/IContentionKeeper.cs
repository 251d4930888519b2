/*
 * Tracks symbols in contention for price slots, kept apart for L1, L2 and trade interest. Status
 * checks record slot exceptions, queries list the symbols whose slot expired or had no slot
 * available, and symbols can be added, removed or marked as re-requested.
 */
using CALRIRIX.Business.Pricing.Common;
using System.Collections.Generic;

namespace CALRIRIX.Business.Pricing.LSE_Contention
{
    public enum ContentionType
    {
        L1Interest,
        L2Interest,
        TradeInterest
    }
    public interface IContentionKeeper
    {
        void CheckForSlotExceptions(IPriceInfo priceInfo, ISubscriptionDetails status, ContentionType type);
        bool IsThereAnySlotExpired();
        bool IsNoSlotAvailable();
        IEnumerable<string> ListOfSymbolsWithSlotExpired(ContentionType type);
        IEnumerable<string> ListOfSymbolsWithNoSlotAvailable(ContentionType type);
        bool TryAddLSEContention(string symbol, ContentionType type);
        bool TryRemoveLSEContention(string symbol, ContentionType type);
        void SymbolHaveBeenRerequested(string symbol, ContentionType type);
    }
}
