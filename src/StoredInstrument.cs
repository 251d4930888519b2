/*
 * Holds one instrument's reference data as a FIX message. The data is kept either as the message
 * itself or as a tag-value string that is parsed into a message the first time Message is read.
 * ConvertTagsToString and ConvertStringToTags convert between the two forms, and Fields exposes
 * the string form. The type flags either come from "Y" strings given to the constructor or are
 * worked out once from the exchange definition that SegmentToExchangeLookup holds for the symbol
 * suffix, then cached. Version checks compare the streaming sequence tag, and updates are merged
 * into the message tag by tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    public class StoredInstrument
    {
        /// <summary>
        /// Separates every token of the string form, tags and values alike, so a simple entry is
        /// written as tag, divider, value, divider.
        /// </summary>
        private const char _tagDivider = '\u001e';
        private FixMessage _message;
        private string _rawString;

        /// <summary>
        /// Cached message values; null means not read yet, so the getters read the message on
        /// demand.
        /// </summary>
        private string _key = null;
        private string _symSFX = null;
        private string _instrumentType = null;
        private string _secDesc = null;
        private string _secStatus = null;
        
        /// <summary>
        /// Each flag has a companion Set field so that a cached false can be told apart from a
        /// value not yet worked out.
        /// </summary>
        private bool _isFuture = false;
        private bool _isFutureSet = false;

        private bool _isEquity = false;
        private bool _isEquitySet = false;

        private bool _isOTC = false;
        private bool _isOTCSet = false;

        private bool _isFX = false;
        private bool _isFXSet = false;

        /// <summary>
        /// Defaults used when the message has no order book or quote flag tag.
        /// </summary>
        private bool _isOrderBook = true;
        private bool _isQuoteBook = false;
        
        private bool _isRENVOLIO = false;
        private bool _isRENVOLIOSet = false;
        
        #region constructors
        /// <summary>
        /// Takes the message as is; RawString stays null, so the string form is only produced on
        /// request through Fields.
        /// </summary>
        public StoredInstrument(FixMessage message)
        {
            Message = message;
        }

        /// <summary>
        /// Parses the whole string at construction rather than on first access.
        /// </summary>
        public StoredInstrument(String instAsString)
            : this(ConvertStringToTags(instAsString))
        {
        }

        /// <summary>
        /// Keeps the raw string unparsed and fills the cached fields from the given values. Every
        /// flag that is not exactly "Y", including null, becomes false and is marked set, so these
        /// instances never consult the exchange lookup for those five flags.
        /// </summary>
        public StoredInstrument(string instAsString, string symbolSFX, string isEquity, string isOTC, string key, string instType, string secDesc, string isFX, string isFuture, string isRENVOLIO, string secStatus)
        {
            SymbolSFX = symbolSFX;
            IsEquity = isEquity == "Y";
            IsOTC = isOTC == "Y";
            Key = key;
            L2_InstrumentType = instType;
            SecurityDesc = secDesc;
            IsFX = isFX == "Y";
            IsFuture = isFuture == "Y";
            IsRENVOLIO = isRENVOLIO == "Y";
            SecurityStatus = secStatus;
            RawString = instAsString;
        }
        #endregion

        #region Properties
        public string Key
        {
            get
            {
                // Without a key from the constructor, the key is built from Symbol, which forces
                // the raw string to be parsed.
                if (_key == null)
                {
                    Key = GenerateKey(Symbol);
                }

                return _key;
            }
            private set
            {
                _key = value;
            }
        }

        /// <summary>
        /// Upper-cases with the current culture, so "abc" and "ABC" map to the same key; a null
        /// symbol throws NullReferenceException.
        /// </summary>
        public static string GenerateKey(string symbol)
        {
            return symbol.ToUpper();
        }

        /// <summary>
        /// Builds the same key straight from a message, without wrapping it in a StoredInstrument.
        /// </summary>
        internal static string GetKey(FixMessage msg)
        {
            string symbol = String.Empty;
            msg.TryGet(FixTag.v55_Symbol, out symbol);

            return GenerateKey(symbol);
        }

        public FixMessage Message
        {
            get
            {
                // Parses the raw string once and then drops it, so the text and the parsed message
                // are not both held. Afterwards RawString reads null, and the string form must
                // come from Fields.
                if( _message == null )
                {
                    _message = ConvertStringToTags(RawString);
                    RawString = null;
                }

                return _message;
            }
            set { _message = value; }
        }
       
        /// <summary>
        /// Read from the message on every call, unlike SymbolSFX, which is cached.
        /// </summary>
        public string Symbol
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(FixTag.v55_Symbol, out value);

                return value;
            } 
        }

        public String SymbolSFX
        {
            get
            {
                // Cached after the first read, and a value given to the constructor wins over the
                // message. The flag properties look up exchanges by this value, so it decides
                // which exchange definition they see.
                if (_symSFX == null)
                {
                    String value = String.Empty;

                    Message.TryGet(FixTag.v65_SymbolSfx, out value);

                    _symSFX = value;
                }

                return _symSFX;
            }
            private set { _symSFX = value; }
        }

        public String L2_InstrumentType
        {
            get
            {
                if (_instrumentType == null)
                {
                    String value = String.Empty;

                    Message.TryGet(L2Tags.L2_InstrumentType, out value);

                    _instrumentType = value;
                }

                return _instrumentType;
            }
            private set { _instrumentType = value; }
        }

        public String SecurityID
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(FixTag.v48_SecurityID, out value);

                return value;
            }
        }

        public String Currency
        {
            get
            {
                string cur = string.Empty;

                string tempL2 = string.Empty;
                string temp = string.Empty;

                Message.TryGet(FixTag.v15_Currency, out tempL2);
                Message.TryGet(FixTag.v20790_ClassfulFailinCCY, out temp);

                // Tag 15 is kept whole and bracketed parts are appended: "AUD" gives "AUD[AUD]",
                // and "AUD,USD,GBP,EUR" appends the items at odd positions, giving
                // "AUD,USD,GBP,EUR[USD][EUR]". Tag 20790 is used, as "[value]", only when tag 15
                // is empty; with neither tag, the result is empty.
                if (!string.IsNullOrEmpty(tempL2))
                {
                    cur = tempL2;
                    String[] currencies = tempL2.Split(new char[] { ',' });
                    if (currencies.Length == 1) //list only contains 1 item, surround with [ ] as per old rule (AU033)
                    {
                        cur += "[";
                        cur += currencies[0];
                        cur += "]";
                    }
                    if (currencies.Length > 1) // we have multi-currency.. skip the first (AUD) and surround the rest (BUG 4237)
                    {
                        for (int index = 1; index < currencies.Length; index += 2)
                        {
                            cur += "[";
                            cur += currencies[index];
                            cur += "]";
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(temp))
                {
                    // the tag15 currency is overwritten via reutertomtfconvertor, always use the classful instead //
                    cur = String.Format("[{0}]", temp);
                }
                
                return cur;
            }
        }
        
        public String SecurityDesc
        {
            get
            {
                if (_secDesc == null)
                {
                    // The out value is cached directly; if it comes back null, the next get reads
                    // the message again.
                    Message.TryGet(FixTag.v107_SecurityDesc, out _secDesc);
                }

                return _secDesc;
            }
            private set { _secDesc = value; }
        }
        
        public String L2_RICCode
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(L2Tags.L2_RICCode, out value);

                return value;
            }
        }

        public string L2_MTFTicker
        {
            get
            {
                var value = string.Empty;

                Message.TryGet(L2Tags.MTFTicker, out value);

                return value;
            }
        }

        public String SecurityStatus
        {
            get
            {
                if (_secStatus == null)
                {
                    // Same caching as SecurityDesc, including a fresh read while the result is
                    // null.
                    Message.TryGet(FixTag.v965_SecurityStatus, out _secStatus);
                }

                return _secStatus;
            }
            private set { _secStatus = value; }
        }

        public String L2_RICCodeFutures
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(L2Tags.L2_RICCodeFutures, out value);

                return value;
            }
        }

        public String L2_RICCodeMultileg
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(L2Tags.L2_RICCodeMultileg, out value);

                return value;
            }
        }

        /// <summary>
        /// Rebuilt from the message on every call, which also forces a pending raw string to be
        /// parsed.
        /// </summary>
        public string Fields
        {
            get
            {
                string msg = string.Empty;

                msg = ConvertTagsToString(Message);

                return msg;
            }
        }

        /// <summary>
        /// Writes entries in the order Entries yields them, as tag, divider, value, divider: 55=ABC
        /// and 65=L give 55, divider, ABC, divider, 65, divider, L. An entry with an empty value is
        /// written only if it is a complex entry, as its own text plus one divider; any other empty
        /// entry is dropped.
        /// </summary>
        private static string ConvertTagsToString(FixMessage msg)
        {
            StringBuilder strBld = new StringBuilder();
            int count = 0;
            foreach (KeyValuePair<FixTag, FixEntry> pair in msg.Entries)
            {
                count++;
                bool isEmpty = String.IsNullOrEmpty(pair.Value.Value);
                if (!isEmpty)
                {
                    uint tag = (uint)pair.Key;
                    strBld.Append(tag); //avoid double conversion issue caused by FixTag.v1_Account being set multiple times
                    strBld.Append(_tagDivider);
                    strBld.Append(pair.Value);
                    strBld.Append(_tagDivider);
                }
                else
                {
                    FixComplexEntry complex = pair.Value as FixComplexEntry;
                    if (complex != null)
                    {
                        complex.ToStringBuilder(strBld);
                        strBld.Append(_tagDivider);
                    }
                }
            }

	        //-- Remove any trailing DividerSeperator Chars --//
	        if (strBld.Length > 0)
	        {
		        // Dropping the final divider keeps the Split in ConvertStringToTags from producing
		        // a trailing empty token, which would be logged as an unparsable tag.
		        if (strBld[strBld.Length - 1] == _tagDivider)
		        {
			        strBld.Remove(strBld.Length - 1, 1);
		        }
	        }
	        return strBld.ToString();
        }

        private static FixMessage ConvertStringToTags(string msg)
        {
            FixMessage outMsg = new FixMessage();

            string[] currEntry = msg.Split(new char[] { _tagDivider });

            int ii = 0;
            int num = currEntry.Length;

            while (ii < num)
            {
                uint tagVal;
                if (uint.TryParse(currEntry[ii], out tagVal))
                {
                    // Simple Tag
                    FixTag tag = (FixTag)tagVal;
                    outMsg.Set(tag, currEntry[ii + 1]);
                    ii = ii + 2;
                }
                else if (FixMessage.IsComplex(currEntry[ii]) == true)
                {
                    // Complex Tag
                    FixMessage cMsg = new FixMessage();
                    cMsg.Parse(currEntry[ii]);

                    if (cMsg.Entries.Count > 0)
                    {
                        foreach (KeyValuePair<FixTag, FixEntry> pair in cMsg.Entries)
                        {
                            // Only the first entry of the parsed complex token is copied, and the
                            // position moves on by one token whatever the entry count.
                            FixComplexEntry etr = cMsg.GetComplexEntry(pair.Key);
                            outMsg.Set(etr);
                            ii += 1;
                            break;	// the number of etrs in one message is SIX at most..!
                        }
                    }
                    else
                    {
                        // A complex token that parses to no entries is logged with the full input
                        // and skipped.
                        Logger.LogError(@"Error parsing Complex tag in ConvertStringToTags " + msg);
                        ii += 1;
                    }
                }
                else
                {
                    // Neither
                    Logger.LogError(@"Error parsing FixTag in ConvertStringToTags " + msg);
                    ii += 1;
                }
            }
            return outMsg;
        }

        internal void MergeInstrumentMessage(StoredInstrument newSI)
        {
            MergeInstrumentMessage(newSI.Message);
        }

        /// <summary>
        /// Tags present only in the stored message are kept, and each incoming entry replaces the
        /// stored entry for its tag. Reading Message here parses any pending raw string first.
        /// </summary>
        internal void MergeInstrumentMessage(FixMessage instrumentUpdateMessage)
        {
            foreach (KeyValuePair<FixTag, FixEntry> pair in instrumentUpdateMessage.Entries)
            {
                // Incoming entries overwrite existing ones tag by tag.
                Message.Set(pair.Value);
            }
        }

        /// <summary>
        /// Worked out once from the exchange alias. A false result is cached even when the segment
        /// was missing or the lock timed out, so an exchange added later is not picked up. Unlike
        /// the other flags, the setter is public.
        /// </summary>
        public bool IsFuture
        {
            get
            {
                if (_isFutureSet)
                {
                    return _isFuture;
                }
                else
                {
                    ExchangeDefinition exch = null;
                    if (SegmentToExchangeLookup.Instance.TryGetValueSafe(SymbolSFX, out exch))
                    {
                        if (exch.HasAlias(@"FUTURE"))
                        {
                            _isFuture = true;
                        }
                    }
                    _isFutureSet = true;
                    return _isFuture;
                }
            }
            set
            {
                _isFuture = value;
                _isFutureSet = true;
                
            }
        }

        /// <summary>
        /// Not cached: the exchange lookup runs on every read, so it follows later changes to the
        /// lookup.
        /// </summary>
        public bool IsHS
        {
            get
            {
                ExchangeDefinition exch = null;
                if (SegmentToExchangeLookup.Instance.TryGetValueSafe(SymbolSFX, out exch))
                {
                    if (exch.HasAlias(@"HS"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsEquity
        {
            get
            {
                if (_isEquitySet)
                    return _isEquity;
                else
                {
                    ExchangeDefinition exch = null;
                    if (SegmentToExchangeLookup.Instance.TryGetValueSafe(SymbolSFX, out exch))
                    {
                        // Any one of the four aliases marks the instrument as equity.
                        if (exch.HasAlias(@"INTERNATIONAL")
                            || exch.HasAlias(@"RSP")
                            || exch.HasAlias(@"SETS")
                            || exch.HasAlias(@"SETSqx"))
                        {
                            _isEquity = true;
                        }
                    }
                    _isEquitySet = true;
                    return _isEquity;
                }
            }
            private set
            {
                _isEquity = value;
                _isEquitySet = true;
            }
        }

        public bool IsOTC
        {
            get
            {
                if (_isOTCSet)
                    return _isOTC;
                else
                {
                    ExchangeDefinition exch = null;
                    if (SegmentToExchangeLookup.Instance.TryGetValueSafe(SymbolSFX, out exch))
                    {
                        if (exch.HasAlias(@"OTC")
                            || exch.HasAlias(@"OTCBIN"))
                        {
                            _isOTC = true;
                        }
                    }
                    _isOTCSet = true;
                    return _isOTC;
                }
            }
            private set
            {
                _isOTC = value;
                _isOTCSet = true;
            }
        }

        public bool IsFX
        {
            get
            {
                if (_isFXSet)
                    return _isFX;
                else
                {
                    ExchangeDefinition exch = null;
                    if (SegmentToExchangeLookup.Instance.TryGetValueSafe(SymbolSFX, out exch))
                    {
                        if (exch.HasAlias(@"FOREX"))
                        {
                            _isFX = true;
                        }
                    }
                    _isFXSet = true;
                    return _isFX;
                }
            }
            private set
            {
                _isFX = value;
                _isFXSet = true;
            }
        }

        /// <summary>
        /// When the message carries the tag, its value decides on every read, true only for exactly
        /// "Y", and the result overwrites the field. A value from the setter therefore only shows
        /// while the tag is absent.
        /// </summary>
        public bool IsOrderBook
        {
            get
            {
                bool retVal = false;
                String value = String.Empty;

                retVal = Message.TryGet(L2Tags.L2_IsOrderBook, out value);

                if (retVal == true)
                    _isOrderBook = value.Equals("Y");

                return _isOrderBook;
            }
            set
            {
                _isOrderBook = value;
            }
        }
        /// <summary>
        /// Same rule as IsOrderBook, using the quote-required tag and defaulting to false.
        /// </summary>
        public bool IsQuoteBook
        {
            get
            {
                bool retVal = false;
                String value = String.Empty;

                retVal = Message.TryGet(L2Tags.L2_IsQuoteRequired, out value);

                if (retVal == true)
                    _isQuoteBook = value.Equals("Y");

                return _isQuoteBook;
            }
            set
            {
                _isQuoteBook = value;
            }
        }

        public bool IsRENVOLIO
        {
            get
            {
                if (_isRENVOLIOSet)
                    return _isRENVOLIO;
                else
                {
                    ExchangeDefinition exch = null;
                    if (SegmentToExchangeLookup.Instance.TryGetValueSafe(SymbolSFX, out exch))
                    {
                        // Decided by exchange ID equality rather than by an alias.
                        if (exch.ExchangeID ==  "RENVOLIO")
                        {
                            _isRENVOLIO = true;
                        }
                    }
                    _isRENVOLIOSet = true;
                    return _isRENVOLIO;
                }
            }
            private set
            {
                _isRENVOLIO = value;
                _isRENVOLIOSet = true;
            }
        }
        public bool IsOlderThan(StoredInstrument otherSI)
        {
            return IsOlderThan(otherSI.Message);
        }

        /// <summary>
        /// Compares streaming sequence numbers as longs, with a missing or unparsable number
        /// counting as 0. Stored 12 against update 15 is older, while 15 against 15 or 15 against
        /// 12 is not.
        /// </summary>
        public bool IsOlderThan(FixMessage instrumentUpdateMessage)
        {
            bool retVal = false;

            String val= "0";
            Message.TryGet(FixTag.v10404_StreamingSequence, out val);
            long current = 0;
            long.TryParse(val, out current);

            String valUpdate = "0";
            instrumentUpdateMessage.TryGet(FixTag.v10404_StreamingSequence, out valUpdate);
            long newVal = 0;
            long.TryParse(valUpdate, out newVal);

            if (current < newVal)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same parsing, so two messages that both lack the sequence count as the same
        /// version.
        /// </summary>
        public bool IsSameVersion(FixMessage instrumentUpdateMessage)
        {
            bool retVal = false;

            String val = "0";
            Message.TryGet(FixTag.v10404_StreamingSequence, out val);
            long current = 0;
            long.TryParse(val, out current);

            String valUpdate = "0";
            instrumentUpdateMessage.TryGet(FixTag.v10404_StreamingSequence, out valUpdate);
            long newVal = 0;
            long.TryParse(valUpdate, out newVal);

            if (current == newVal)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether [has different exchange symbol] [the specified instrument update message].
        /// 
        /// This method checks the change in tag 65 (Symbol SFX).
        /// When the symbol changes, we have to perform some clean up, 
        /// because we will then create a new exchange exchange def.
        /// 
        /// on change we delete stored versions of instruments.
        /// </summary>
        /// <param name="instrumentUpdateMessage">The instrument update message.</param>
        /// <returns>
        ///   <c>true</c> if [has different exchange symbol] [the specified instrument update message]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasDifferentExchangeSymbol(FixMessage instrumentUpdateMessage)
        {
            bool retVal = false;

            String val = string.Empty;
            Message.TryGet(FixTag.v65_SymbolSfx, out val);
            
            String valUpdate = string.Empty;
            instrumentUpdateMessage.TryGet(FixTag.v65_SymbolSfx, out valUpdate);

            // Plain string inequality, so the comparison is ordinal and case-sensitive: suffix "L"
            // against "l" counts as different.
            if (val != valUpdate)
            {
                retVal = true;
            }

            return retVal;
        }
        /// <summary>
        /// Returns the raw sequence text, not the parsed number that IsOlderThan uses.
        /// </summary>
        public String Version
        {
            get
            {
                String value = "0";
                Message.TryGet(FixTag.v10404_StreamingSequence, out value);

                return value;
            }
        }

        public String SOR
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(L2Tags.L2_SOR_Exchange, out value);

                return value;
            }
        }

        public String TickMatrixName
        {
            get
            {
                String value = String.Empty;

                Message.TryGet(L2Tags.MIN_TICK_INCREMENT_STRUCTURE_TYPE, out value);

                return value;
            }
        }

        /// <summary>
        /// Null once Message has parsed it, and null from the start for instances built from a
        /// message or parsed in the string constructor.
        /// </summary>
        public string RawString
        {
            get { return _rawString; }
            set { _rawString = value; }
        }

        /// <summary>
        /// Decided by the helper from SymbolSFX alone and not cached.
        /// </summary>
        public bool IsOption
        {
            get { return InstrumetHelperCls.IsOption(SymbolSFX); }
        }
        #endregion
    }
}
