using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook.DataModel
{
    public static class Utils
    {
        /// <summary>
        /// GetSegmentsBasedOnExchangeFilter compares filters against FOREX_ALL, FUTURES_ALL,
        /// OTC_ALL and LONDON_ALL, so these texts must stay identical to what GetExchangeName
        /// returns.
        /// </summary>
        public static readonly string FOREX_ALL = "* Forex (All)";
        public static readonly string FUTURES_ALL = "* Futures (All)";
        public static readonly string OTC_ALL = "* OTC (All)";
        public static readonly string NADEX_ALL = "* Nadex (All)";
        public static readonly string LONDON_ALL = "London"; // NOTE: This must stay this way. This is the EXACT phrase being saved in the services
        /// <summary>
        /// Joins display name and short name in GetExchangeName; GetSegmentsBasedOnExchangeFilter
        /// cuts the filter just before it.
        /// </summary>
        public static readonly string ExchangeFilterSeparator = "--";

        /// <summary>
        /// Marks bulk messages: two of them at the start flag a bulk string, and each occurrence
        /// separates the messages inside it.
        /// </summary>
        private const char RECORD_SEPARATOR = (char)5;
        private const string DEFAULT_PRICE_FORMAT = "N2";
        private const string UNKNOWN_EXCHANGE = "Unknown";
        public const string DATE_FORMAT = "dd/MM/yyyy";
        public const string DATETIME_FORMAT = "dd/MM/yyyy HH:mm:ss";
        public const string EXPIRY_DATE_FORMAT = "yyyy-MM-dd";
        public const string EXPIRY_TIME_MS = "dd/MM/yyyy HH:mm:ss.fff";
        /// <summary>
        /// Used to produce FIX times in GetCurrentTimeForFIX and GetFixDateTime, and also one of
        /// the layouts ParseDateTime accepts.
        /// </summary>
        public const string EXPIRY_TIME_FIX_FORMAT = "yyyyMMdd-HH:mm:ss.fff";
        
        

        /// <summary>
        /// SubAccountRef wins over Account; empty values count as missing, and the result is never
        /// null.
        /// </summary>
        public static string GetAccount(FixMessage message)
        {
            string account;

            if (message.TryGet(FixTag.SubAccountRef, out account) && !string.IsNullOrEmpty(account))
                return account;
            
            if (message.TryGet(FixTag.Account, out account) && !string.IsNullOrEmpty(account))
                return account;

            return string.Empty;
        }

        public static string GetAccount(FixSimpleEntrySortedDictionary message)
        {
            string account;

            if (message.TryGet(FixTag.SubAccountRef, out account) && !string.IsNullOrEmpty(account))
                return account;

            if (message.TryGet(FixTag.Account, out account) && !string.IsNullOrEmpty(account))
                return account;

            return string.Empty;
        }

        /// <summary>
        /// Inverse of GetDirection: Buy gives 1, SellShort gives 5, and any other direction gives
        /// 2.
        /// </summary>
        public static string GetSideForFIX(BaseOrder order)
        {
            return order.Direction == TradeDirection.Buy   
                   ? "1"
                   : order.Direction == TradeDirection.SellShort
                         ? "5"
                         : "2";
        }


        /// <summary>
        /// Tries several FIX time layouts in turn; each later attempt runs only when every earlier
        /// one failed, CommonUtils.TryParseDate is the last resort, and a debug line is written if
        /// that fails too.
        /// </summary>
        public static DateTime ParseDateTime(string value)
        {
            // Empty input short-circuits to MinValue, which GetFixDateTime turns back into an
            // empty string.
            if (string.IsNullOrEmpty(value))
                return DateTime.MinValue;

            DateTime utcDate;


            if (!DateTime.TryParseExact(value, "yyyyMMddHHmmss.fff", null, DateTimeStyles.None, out utcDate))


                if (!DateTime.TryParseExact(value, EXPIRY_TIME_FIX_FORMAT, null, DateTimeStyles.None, out utcDate))
                    
                
                if (!DateTime.TryParseExact(value, "yyyyMMddHH:mm:ss.fff", null, DateTimeStyles.None, out utcDate))
                    
            
                if (!DateTime.TryParseExact(value, EXPIRY_TIME_FIX_FORMAT, null, DateTimeStyles.None, out utcDate))
                    
            
                if (!DateTime.TryParseExact(value, "yyyyMMdd-HH:mm:ss", null, DateTimeStyles.None, out utcDate))
                
                
                if (!CommonUtils.TryParseDate(value, out utcDate))
                    TradeBook.WriteDebugLine("Cannot parse DateTime: " + value);

            // TryParseExact with DateTimeStyles.None yields an unspecified Kind, which ToLocalTime
            // treats as UTC, so FIX times become local time; MinValue is kept as the no-date
            // marker instead of being shifted.
            return utcDate != DateTime.MinValue ? utcDate.ToLocalTime() : utcDate;
        }


        /// <summary>
        /// Extension method: a missing ExpireDate tag gives null, otherwise the text is parsed
        /// strictly in EXPIRY_DATE_FORMAT.
        /// </summary>
        public static DateTime ? ParseExpiryDate(this FixMessage message)
        {
            if (message.TryGet(FixTag.ExpireDate, out var expiryDateString))
            {
                return ParseExpiryDate(expiryDateString);
            }

            return null;
        }


        /// <summary>
        /// Null, empty, or any text not exactly in EXPIRY_DATE_FORMAT gives null rather than
        /// throwing; no time zone conversion is applied.
        /// </summary>
        public static DateTime? ParseExpiryDate(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var isParsed = DateTime.TryParseExact(value, EXPIRY_DATE_FORMAT, null, DateTimeStyles.None, out var expiryDate);
                if (isParsed)
                {
                    return expiryDate;
                }
            }
            return null;
        }


        public static bool IsBulkMessage(string message)
        {
            // Needs at least two characters, so short or empty strings are never bulk; a null
            // message throws.
            return message.Length >= 2 && message[0] == RECORD_SEPARATOR && message[1] == RECORD_SEPARATOR;
        }
        

        public static string[] GetMessagesFromBulk(string message)
        {
            // Split keeps empty entries, so the two leading separators yield two empty strings
            // first; a string made of two separators, A, a separator and B splits into empty,
            // empty, A and B.
            return message.Split(RECORD_SEPARATOR);
        }

        /// <summary>
        /// True only when LastMsgSeqNumProcessed is present and exactly Y; a null message gives
        /// false.
        /// </summary>
        public static bool IsEndOfBulkMessage(FixMessage message)
        {
            if (message != null)
            {
                string value;

                if (message.TryGet(FixTag.LastMsgSeqNumProcessed, out value))
                    return value == "Y";
            }
        
            return false;
        }


        /// <summary>
        /// Reads LastFragment and is true only for an exact Y value.
        /// </summary>
        public static bool IsTradeMessage(FixMessage message)
        {
            string value;

            if (message.TryGet(FixTag.LastFragment, out value))
                return value == "Y";
            
            return false;
        }
        

        /// <summary>
        /// Unlike IsEndOfBulkMessage, only the presence of LastMsgSeqNumProcessed matters here,
        /// whatever its value.
        /// </summary>
        public static bool IsTradeMessageEnd(FixMessage message)
        {
            return message.Exists(FixTag.LastMsgSeqNumProcessed);
        }

        /// <summary>
        /// Exact, case-sensitive match on the English names, unlike
        /// OrderStatusName.GetFixOrderStatusValue. PARKED maps to 0 like WORKING, and the booking
        /// and pending states get two-character U codes. Names not in the switch, including
        /// translated display text, go to BackwardTranslatedFixLookup.
        /// </summary>
        public static string GetFixStatusByStatusName(string statusName)
        {
            switch (statusName)
            {
                case OrderStatusName.STATUS_NEW:
                case OrderStatusName.STATUS_NEW_ICEBERG_PARKED:
                    return "0";
                case OrderStatusName.STATUS_PARTIALLY_FILLED:
                    return "1";
                case OrderStatusName.STATUS_PENDING_NEW:
                    return "A";
                case OrderStatusName.STATUS_FILLED:
                    return "2";
                case OrderStatusName.STATUS_BOOKED:
                    return "U2";
                case OrderStatusName.STATUS_BOOKED_MANUALLY:
                    return "U4";
                case OrderStatusName.STATUS_PENDING_CASH:
                    return "U8";
                case OrderStatusName.STATUS_DONE_FOR_DAY:
                    return "3";
                case OrderStatusName.STATUS_CANCELLED:
                    return "4";
                case OrderStatusName.STATUS_PENDING_CANCEL:
                    return "6";
                case OrderStatusName.STATUS_PENDING_REPLACE:
                    return "E";
                case OrderStatusName.STATUS_REJECTED:
                    return "8";
                case OrderStatusName.STATUS_SUSPENDED:
                    return "9";
                case OrderStatusName.STATUS_CALCULATED:
                    return "B";
                case OrderStatusName.STATUS_EXPIRED:
                    return "C";
                case OrderStatusName.STATUS_PENDING_CLIENT_TRADE:
                    return "U0";
                default:
                    return BackwardTranslatedFixLookup(statusName);
            }
        }


        /// <summary>
        /// Compares against each status as the translator would display it, so text shown in the
        /// user's language maps back to its FIX code. The checks run in order and the first equal
        /// translation wins. Unmatched text is returned unchanged, and without an entry assembly
        /// the translations are the English names themselves.
        /// </summary>
        public static string BackwardTranslatedFixLookup(string statusName)
        {
            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_NEW)) || statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_NEW_ICEBERG_PARKED)))
                return "0";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PARTIALLY_FILLED)))
                return "1";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PENDING_NEW)))
                return "A";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_FILLED)))
                return "2";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_BOOKED)))
                return "U2";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_BOOKED_MANUALLY)))
                return "U4";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PENDING_CASH)))
                return "U8";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_DONE_FOR_DAY)))
                return "3";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_CANCELLED)))
                return "4";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PENDING_CANCEL)))
                return "6";
            
            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PENDING_REPLACE)))
                return "E";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_REJECTED)))
                return "8";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_SUSPENDED)))
                return "9";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_CALCULATED)))
                return "B";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_EXPIRED)))
                return "C";

            if (statusName.Equals(OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PENDING_CLIENT_TRADE)))
                return "U0";

            return statusName;
        }



        #region Formatting

        public static string FormatPrice(string symbolSuffix, decimal price)
        {
            // Invariant culture keeps a period as the decimal separator in the text handed to the
            // string overload, whatever the thread culture.
            return FormatPrice(symbolSuffix, price.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Forex prices are shown with up to seven decimals and no trailing zeros, so 1.23450000
        /// becomes 1.2345; unparseable forex text is returned unchanged. Any other or unknown
        /// exchange goes through FormatPrice.
        /// </summary>
        public static string FormatAveragePrice(string symbolSuffix, string price)
        {
            var ex = GetExchange(symbolSuffix);
            var value = price;

            if (ex == null)
            {
                value = FormatPrice(symbolSuffix, price);
            }
            else if (ex.HasAlias("FOREX"))
            {
                decimal result;
                if (CommonUtils.TryParseDecimal(price, out result))
                {
                        value = result.ToString("0.#######");
                }
                
            }
            else
            {
                value = FormatPrice(symbolSuffix, price);
            }

            return value;
        }

        /// <summary>
        /// Formatting depends on the exchange found for the symbol suffix. An unknown exchange, an
        /// exchange with none of the checked aliases, or text that does not parse returns the price
        /// text unchanged. Aliases are checked in order, so EQUITY wins over FUTURE and FOREX.
        /// </summary>
        public static string FormatPrice(string symbolSuffix, string price)
        {
            var ex = GetExchange(symbolSuffix);

            if (ex != null)
            {
                if (ex.HasAlias("EQUITY"))
                {
                    // Equity prices keep two to four decimals: 12.5 becomes 12.50 and 12.34567
                    // rounds to 12.3457.
                    decimal result;
                    if (CommonUtils.TryParseDecimal(price, out result))
                        return result.ToString("0.00##");
                }
                else if (ex.HasAlias("FUTURE"))
                {
                    decimal result;
                    if (CommonUtils.TryParseDecimal(price, out result))
                    {
                        // Futures get more decimals the smaller the price: above 1000 exactly two,
                        // so 1500.456 becomes 1500.46. Above 100 they keep two to four, above 10
                        // two to six, from 1 up two to eight, and below 1 two to ten.
                        if (result > 1000)
                            return result.ToString("0.00");

                        if (result > 100)
                            return result.ToString("0.00##");

                        if (result > 10)
                            return result.ToString("0.00####");

                        if (result >= 1)
                            return result.ToString("0.00######");

                        if (result < 1)
                            return result.ToString("0.00########");
                    }
                }
                else if (ex.HasAlias("FOREX"))
                {
                    // Hands off to FormatAveragePrice, which for a forex exchange formats directly
                    // and does not call back here, so the two cannot loop.
                    return FormatAveragePrice(symbolSuffix, price);
                }
            }
            return price;
        }

        /// <summary>
        /// The order's Price, not the price text, decides between a number and MKT. Pegged orders
        /// show PEG, then the peg difference when it is neither zero nor NaN, then the price in
        /// brackets when price text is given. Positive differences get a leading plus; negative
        /// ones get only a space, so any minus comes from PegDifferenceAsString. For example, a
        /// difference of 0.5 shown as 0.5, a nonzero order price and equity price text 101 give PEG
        /// +0.5 (101.00).
        /// </summary>
        public static string FormatPrice(string symbolSuffix, string price, BaseOrder order)
        {
            if (order.IsPeggedTradeType)
            {
                return
                    !string.IsNullOrEmpty(price)
                        ? string.Format(
                            "PEG{0} ({1})",
                            !double.IsNaN(order.PegDifference) && order.PegDifference != 0
                                ? (order.PegDifference <= 0 ? " " : " +") + order.PegDifferenceAsString
                                : string.Empty,
                            order.Price != 0 ? FormatPrice(symbolSuffix, price) : "MKT")
                        : string.Format(
                            "PEG{0}",
                            !double.IsNaN(order.PegDifference) && order.PegDifference != 0
                                ? (order.PegDifference <= 0 ? " " : " +") + order.PegDifferenceAsString
                                : string.Empty);
            }

            if (order.Price != 0)
            {
                return FormatPrice(symbolSuffix, price);
            }

            // A non-pegged order with zero price reads MKT, except under the OTC cancel status,
            // where the text is left empty.
            if (order.StatusCode != OrderStatus.Code.Client.OTCCancel)
                return "MKT";
            return string.Empty;
        }

        public static string FormatPriceDefault(decimal price)
        {
            // N2 uses the current culture, so 1234.5 shows as 1,234.50 under an English culture.
            return price.ToString(DEFAULT_PRICE_FORMAT);
        }


        public static string GetCurrentTimeForFIX()
        {
            // UTC time in FIX layout with milliseconds; ParseDateTime reads this layout back and
            // converts it to local time.
            return DateTime.UtcNow.ToString(EXPIRY_TIME_FIX_FORMAT);
        }


        public static string GetDirectionName(TradeDirection direction)
        {
            // SellShort is shown as SELL, since only Buy maps to BUY.
            return direction == TradeDirection.Buy ? "BUY" : "SELL";
        }
        #endregion


        #region Helpers

        /// <summary>
        /// Turns a filter label into the segment IDs of the matching exchanges. The aggregate
        /// labels and any label starting with London select exchanges by alias, and anything else
        /// is treated as an exchange name. A Display -- Short label is cut down to its display
        /// part. If the service is unavailable or nothing matches, the list is empty.
        /// </summary>
        public static System.Collections.Generic.List<string> GetSegmentsBasedOnExchangeFilter(string exchangeFilter)
        {
            var exchangeSegments = new System.Collections.Generic.List<string>();
            var exchangeDefService = ExchangeDefinitionService.Instance(false);
            if (exchangeDefService != null)
            {
                // Special case: Allow filteration using Exchange Aliases if Exchange Filter starts with asterix
                var filterByExchangeAlias = false;
                string filterValue = null;
                if (!string.IsNullOrEmpty(exchangeFilter))
                {
                    // StartsWith rather than equality, so London alone and London -- with a short
                    // name both select by the LONDON alias.
                    if (exchangeFilter.StartsWith(LONDON_ALL))
                    {
                        filterByExchangeAlias = true;
                        exchangeFilter = "LONDON";
                    }
                    else if (exchangeFilter == FOREX_ALL)
                    {
                        filterByExchangeAlias = true;
                        exchangeFilter = "FOREX";
                    }
                    else if (exchangeFilter == OTC_ALL)
                    {
                        filterByExchangeAlias = true;
                        exchangeFilter = "OTC";
                    }
                    else if (exchangeFilter == FUTURES_ALL)
                    {
                        filterByExchangeAlias = true;
                        exchangeFilter = "FUTURE";
                    }

                    filterValue = exchangeFilter;
                    if (exchangeFilter.Contains(ExchangeFilterSeparator))
                    {
                        // The minus one also drops the single space GetExchangeName puts before
                        // the separator, so Display -- ABC becomes Display.
                        filterValue = exchangeFilter.Substring(0, exchangeFilter.IndexOf(ExchangeFilterSeparator, StringComparison.Ordinal) - 1);
                    }
                }

                // A null or empty filter leaves filterValue null, and that null is what the name
                // lookup receives.
                var exchanges = filterByExchangeAlias
                    ? exchangeDefService.GetExchangesByAlias(filterValue)
                    : exchangeDefService.GetExchangesByName(filterValue);

                if (exchanges != null)
                {
                    foreach (var exchangeDef in exchanges.Values)
                    {
                        // Segments of every matching exchange are appended in turn; duplicates
                        // across exchanges are not removed.
                        exchangeSegments.AddRange(exchangeDef.GetSegmentIDs());
                    }
                }
            }

            return exchangeSegments;
        }

        /// <summary>
        /// Produces the label that GetSegmentsBasedOnExchangeFilter parses back. Asset-class flags
        /// are checked first in the order OTC, FX, future, HS and return the fixed labels.
        /// Otherwise the exchange for FilterSymbolSfx is looked up, and a null order or unknown
        /// exchange gives Unknown.
        /// </summary>
        public static string GetExchangeName(BaseOrder order)
        {
            if (order != null)
            {
                if (order.IsOTC) return OTC_ALL;
                if (order.IsFX) return FOREX_ALL;
                if (order.IsFuture) return FUTURES_ALL;
                if (order.IsHS) return NADEX_ALL;

                var exchange = GetExchange(order.FilterSymbolSfx);

                if (exchange != null)
                {
                    var displayName = exchange.DisplayName;
                    var shortName = exchange.ShortName;

                    if (order.IsLondon)
                    {
                        // London orders replace the exchange display name with the London label,
                        // so the filter later matches by alias.
                        displayName = LONDON_ALL;
                    }

                    // The short name is appended only when both names exist and differ ignoring
                    // case: display Foo with short FOO gives Foo, while short ABC gives Foo --
                    // ABC.
                    return (!string.IsNullOrEmpty(shortName) && !string.IsNullOrEmpty(displayName) && displayName.ToLower() != shortName.ToLower()) ?
                        $"{displayName} {ExchangeFilterSeparator} {shortName}" :
                        displayName;
                }
            }

            return UNKNOWN_EXCHANGE;
        }

        /// <summary>
        /// Looks the exchange up by segment ID, which is the symbol suffix; returns null when the
        /// definition service is not available.
        /// </summary>
        public static ExchangeDefinition GetExchange(string strSymbolSfx)
        {
            var exchangeDefService = ExchangeDefinitionService.Instance(false);
            if (exchangeDefService != null)
            {                
                return exchangeDefService.GetExchangeBySegmentID(strSymbolSfx);
            }

            return null;
        }

        /// <summary>
        /// Returns whatever TryGet leaves in its out value, so the result for a missing ClOrdID
        /// depends on TryGet.
        /// </summary>
        public static string GetClientOrderId(FixMessage message)
        {
            message.TryGet(FixTag.ClOrdID, out var clientOrderId);
            return clientOrderId;
        }

        public static string GetClientOrderId(FixSimpleEntrySortedDictionary message)
        {
            message.TryGet(FixTag.ClOrdID, out var clientOrderId);
            return clientOrderId;
        }

        /// <summary>
        /// DeferredClOrdID, when present, takes precedence over ClOrdID.
        /// </summary>
        public static string GetCurrentClientOrderId(FixMessage message)
        {
            if (message.TryGet(FixTag.DeferredClOrdID, out var clientOrderId))
                return clientOrderId;
            
            return GetClientOrderId(message);
        }

        public static string GetCurrentClientOrderId(FixSimpleEntrySortedDictionary message)
        {
            if (message.TryGet(FixTag.DeferredClOrdID, out var clientOrderId))
                return clientOrderId;

            return GetClientOrderId(message);
        }

        /// <summary>
        /// Uses the text after the last dot of the symbol as the exchange when it is a known
        /// segment ID. ABC.L maps specially to SET1, while a symbol with no dot or an unknown
        /// suffix falls back to symbolSfx.
        /// </summary>
        public static string GetFilterExchangeFromSymbol(string symbol, string symbolSfx)
        {
            var index = symbol.LastIndexOf('.');

            if (index != -1 && symbol.Length > index)
            {
                var exchange = symbol.Substring(index + 1);

                // if needed this can be extended to other special cases
                if (exchange.Equals("L", StringComparison.CurrentCultureIgnoreCase))
                {
                    exchange = "SET1";
                }
                else if (GetExchange(exchange) == null)
                {
                    return symbolSfx;
                }

                return exchange;
            }

            return symbolSfx;
        }

        /// <summary>
        /// Side 1 is Buy, 5 is SellShort, and every other value is Sell.
        /// </summary>
        public static TradeDirection GetDirection(FixMessage message)
        {
            var side = message.Get(FixTag.Side);

            return side == "1"
                       ? TradeDirection.Buy
                       : side == "5"
                             ? TradeDirection.SellShort
                             : TradeDirection.Sell;
        }

        public static TradeDirection GetDirection(FixSimpleEntrySortedDictionary message)
        {
            var side = message.Get(FixTag.Side);

            return side == "1"
                       ? TradeDirection.Buy
                       : side == "5"
                             ? TradeDirection.SellShort
                             : TradeDirection.Sell;
        }

        public static bool ShowAsWaveOrder(FixMessage message)
        {
            // Statuses 8, C and 4, the codes OrderStatusName gives for REJECTED, EXPIRED and
            // DELETED, are hidden; any other value is shown.
            var status = message.Get(FixTag.OrdStatus);

            // filter some statuses
            return
                status != "8" &&
                status != "C" &&
                status != "4";
        }

        /// <summary>
        /// Returns whatever CommonUtils.TryParseDecimal leaves in its out value, whether or not
        /// parsing succeeded.
        /// </summary>
        public static decimal ParseSize(string size)
        {
            decimal result;
            if (!CommonUtils.TryParseDecimal(size, out result))
            {
            }

            return result;
        }

        public static string SizeToString(long size)
        {
            // Digits are grouped with the current culture's separator and no decimals are shown,
            // so 1234567 becomes 1,234,567.
            return size.ToString("#,###,###,###,###,##0");
        }

        public static string SizeToString(double size)
        {
            // Up to seven decimals with trailing zeros dropped, so 1234.5 becomes 1,234.5.
            return size.ToString("#,###,###,###,###,##0.#######");
        }

        public static string SizeToString(decimal size)
        {
            return size.ToString("#,###,###,###,###,##0.#######");
        }

        public static string PercentToString(double percent)
        {
            // Always two decimals and a percent sign, so 5 gives 5.00%.
            return Math.Round(percent, 2).ToString("F2") + "%";
        }

        public static string GetFixDateTime(DateTime dateTime)
        {
            // MinValue, the no-date marker from ParseDateTime, becomes an empty string instead of
            // a year-one timestamp.
            if (dateTime == DateTime.MinValue)
                return string.Empty;

            // ToUniversalTime treats an unspecified Kind as local time before formatting.
            return dateTime.ToUniversalTime().ToString(EXPIRY_TIME_FIX_FORMAT);
        }

        /// <summary>
        /// Finds the parent order row by primary key in the Orders table. Returns null when there
        /// is no entry assembly, when the id is null or empty, or when no row has that key.
        /// </summary>
        public static TradeBookDataSet.OrdersRow GetParentRowForWaveOrder(string clientOrderId)
        {
            if (Assembly.GetEntryAssembly() == null)
                return null;

            if (!string.IsNullOrEmpty(clientOrderId))
                return (TradeBookDataSet.OrdersRow)TradeBook.Instance.DataSet.Tables["Orders"].Rows.Find(clientOrderId);

            return null;
        }

        #endregion

        #region Cumulative Child Order Size

        /// <summary>
        /// Status filter handed to the repository: true for every status outside the listed ones,
        /// including unknown codes.
        /// </summary>
        private static bool UseSizeTotal(string status)
        {
            if (
                status != OrderStatus.Code.Client.TimedOut && // 8
                status != OrderStatus.Code.Client.OTCCancel && // 4
                status != OrderStatus.Code.Client.OTCRejectThreeDays && // C
                status != OrderStatus.Code.PendingNew && // A
                status != OrderStatus.Code.NewWithTradedQuantity && // 2
                status != OrderStatus.Code.Filled && // U2
                status != OrderStatus.Code.FilledManually // U4
            )
            {
                return true;
            }

            return false;
        }

        public static int GetCumulativeChildOrderSize(string parentOrderID)
        {
            // The repository does the summing; this passes UseSizeTotal as the per-status test.
            return TradeBook.Instance.Repository.GetCumulativeChildOrderSize(parentOrderID, UseSizeTotal);
        }

        #endregion
    }
}
