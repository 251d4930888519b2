/*
 * Two data holders with no logic: HistoricalQuery carries filter values for a history request, and
 * HistoryResponseArgs carries the returned order entries, an incomplete flag and a last update
 * time. Neither class checks or fills its lists, so they stay null until assigned.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.TradebookHistory;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook
{
    public class HistoricalQuery
    {
        public HistoricalQuery()
        {
            // LastUpdateTime starts empty rather than null, while every list and Direction start
            // null.
            LastUpdateTime = string.Empty;
        }

        public string LastUpdateTime { get; internal set; }
        public DateTime DayTimeTo { get; internal set; }
        public DateTime DayTimeFrom { get; internal set; }
        public List<string> Accounts { get; internal set; }

        public List<string> Types { get; internal set; }
        public List<string> ISINs { get; internal set; }
        public List<string> Symbols { get; internal set; }
        public string Direction { get; internal set; }
        public List<string> ClientIDs { get; internal set; }
        public OrderStatusInclusion Statuses { get; internal set; }
        public bool IncludeHFT { get; internal set; }

    }

    public class HistoryResponseArgs
    {
        private List<FixSimpleEntrySortedDictionary> _orders;
        private bool _incompleteResponse;
        public List<FixSimpleEntrySortedDictionary> Orders 
        {
            get { return _orders; } 
            // Stores the caller's list reference as is, with no copy, and accepts null.
            set { _orders= value; } 
        }

        public bool IncompleteResponse
        {
            get { return _incompleteResponse; }
            set { _incompleteResponse = value; }
        }

        /// <summary>
        /// Unlike Orders and IncompleteResponse, only code in this assembly can set it.
        /// </summary>
        public string LastUpdateTime { get; internal set; }
    }
}
