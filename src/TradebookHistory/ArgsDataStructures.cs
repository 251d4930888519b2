/*
 * Holds the arguments passed with trade-history results (the parsed orders, the account and
 * whether more pages remain) and the lists of order statuses to include or exclude.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.TradebookHistory
{
    public class HistoryResultsArgs
    {
        public ParsedOrders Results { get; set; } = new ParsedOrders();
        public string Account { get; set; } = String.Empty;
        public Boolean MorePages { get; set; }
        public HistoryResultsArgs(ParsedOrders results, string account, Boolean incompleteResponse) 
        {
            // Null results or a null account throw ArgumentNullException, so these properties are
            // non-null after construction, although their setters still accept null.
            Results = results ?? throw new ArgumentNullException(nameof(results));
            Account = account ?? throw new ArgumentNullException(nameof(account));
            this.MorePages = incompleteResponse;
        }
    }

    public class OrderStatusInclusion
    {
        private List<string> _includeList = new List<string>();
        private List<string> _excludeList = new List<string>();

        /// <summary>
        /// The setters replace the lists outright, so a caller can set them to null after the empty
        /// defaults.
        /// </summary>
        public List<string> IncludeList { get => _includeList; set => _includeList = value; }
        public List<string> ExcludeList { get => _excludeList; set => _excludeList = value; }
    }
}
