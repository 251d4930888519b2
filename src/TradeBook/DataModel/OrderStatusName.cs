/*
 * Defines the display names used for order states and converts them to FIX status codes and to
 * translated text. GetFixOrderStatusValue maps a name to its single-character code without regard
 * to case. GetSafeTranslatedStatus asks the translator only when the process has a managed entry
 * assembly, and otherwise falls back to the name itself.
 */
using System;
using System.Reflection;
using CALRIRIX.GeneralFunctionLibrary.Translator;

namespace CALRIRIX.Business.TradeBook.DataModel
{
    public static class OrderStatusName
    {
        /// <summary>
        /// Several names here, namely WORKING_PARENT, PARKED, DELETING_PARENT, PENDING, BOOKED,
        /// BOOKED (M), PENDING CASH, PLACED and CANCELLED, have no case in GetFixOrderStatusValue
        /// and pass through it unchanged.
        /// </summary>
        public const string STATUS_NEW = "WORKING";
        public const string STATUS_NEW_PARENT = "WORKING_PARENT";
        public const string STATUS_NEW_ICEBERG_PARKED = "PARKED";
        public const string STATUS_PARTIALLY_FILLED = "PARTIAL FILL";
        public const string STATUS_FILLED = "FILLED";
        public const string STATUS_DONE_FOR_DAY = "DONE FOR DAY";
        public const string STATUS_CANCELLED = "DELETED";
        public const string STATUS_REPLACED = "REPLACED";
        public const string STATUS_PENDING_CANCEL = "DELETING";
        public const string STATUS_PENDING_CANCEL_PARENT = "DELETING_PARENT";
        public const string STATUS_STOPPED = "STOPPED";
        public const string STATUS_REJECTED = "REJECTED";
        public const string STATUS_SUSPENDED = "SUSPENDED";
        public const string STATUS_PENDING_NEW = "PLACING";
        public const string STATUS_CALCULATED = "CALCULATED";
        public const string STATUS_EXPIRED = "EXPIRED";
        public const string STATUS_ACCEPTED_FOR_BIDDING = "ACCEPTED";
        public const string STATUS_PENDING_REPLACE = "REPLACING";
        public const string STATUS_PENDING_CLIENT_TRADE = "PENDING";
        public const string STATUS_BOOKED = "BOOKED";
        public const string STATUS_BOOKED_MANUALLY = "BOOKED (M)";
        public const string STATUS_PENDING_CASH = "PENDING CASH";
        public const string STATUS_PLACED = "PLACED";
        public const string STATUS_EXPOSURE_CANCELLED = "CANCELLED";

        public static string GetFixOrderStatusValue(string name)
        {
            // The name is upper-cased first, so working and WORKING both give 0; a null name
            // throws here.
            switch (name.ToUpper())
            {
                case STATUS_NEW:
                    return "0";
                case STATUS_PARTIALLY_FILLED:
                    return "1";
                case STATUS_FILLED:
                    return "2";
                case STATUS_DONE_FOR_DAY:
                    return "3";
                case STATUS_CANCELLED:
                    return "4";
                case STATUS_REPLACED:
                    return "5";
                case STATUS_PENDING_CANCEL:
                    return "6";
                case STATUS_STOPPED:
                    return "7";
                case STATUS_REJECTED:
                    return "8";
                case STATUS_SUSPENDED:
                    return "9";
                case STATUS_PENDING_NEW:
                    return "A";
                case STATUS_CALCULATED:
                    return "B";
                case STATUS_EXPIRED:
                    return "C";
                case STATUS_ACCEPTED_FOR_BIDDING:
                    return "D";
                case STATUS_PENDING_REPLACE:
                    return "E";
                default:
                    // Unmatched names come back exactly as passed, not upper-cased.
                    return name;
            }
        }

        public static string GetSafeTranslatedStatus(string status)
        {
            // Without an entry assembly the Translator singleton is never touched and the name is
            // returned as is.
            if (Assembly.GetEntryAssembly() == null)
            {
                return status;
            }

            var translatedStatus = Translator.Instance.GetWord(status);

            // An empty or missing translation falls back to the original status text.
            return string.IsNullOrEmpty(translatedStatus) ? status : translatedStatus;
        }
    }
}
