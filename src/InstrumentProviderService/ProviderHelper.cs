/*
 * Merges instrument search results from a database list and a second list into one list sorted by
 * SymbolSearchResultElementComparer. Every database entry is kept. Entries of the second list that
 * the comparer finds equal to a database entry are dropped, and nulls from the second list are
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.InstrumentProviderService.Providers;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentProviderService
{
    public static class ProviderHelper
    {
        public static IList<SymbolSearchResultElement> CombineTwoResultList(IList<SymbolSearchResultElement> dbList,
            IList<SymbolSearchResultElement> restList, int? maxResult = null)
        {
            var combinedResult = dbList.ToList();
            // An instrument that both lists hold is kept once, as the database has it.
            var comparer = new SymbolSearchResultElement.SymbolSearchResultElementComparer();
            restList = restList.Where(s => s == null || !dbList.Any(d => comparer.Compare(d, s) == 0)).ToList();
            if (!maxResult.HasValue)
            {
                combinedResult.InsertRange(dbList.Count, restList.Where(s=>s != null));
                return combinedResult.OrderBy(p => p, comparer).ToList();
            }

            // With a cap, only the second list is trimmed to fit. For example, maxResult 10 with 4
            // database rows and 8 others takes 6. Database rows alone may exceed the cap, which
            // leaves a negative count that Take treats as none.
            var remainingRecords = maxResult.Value - combinedResult.Count;
            remainingRecords = restList.Count < remainingRecords ? restList.Count : remainingRecords;
            combinedResult.InsertRange(dbList.Count, restList.Take(remainingRecords).Where(s=>s != null));
            return combinedResult
                .OrderBy(p => p, comparer).ToList();
        }
    }
}
