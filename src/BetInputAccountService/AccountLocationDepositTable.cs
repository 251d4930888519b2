/*
 * Reads the CRDepositCorrectionTable config section once, as name/value pairs, and looks up a
 * decimal correction factor per location, defaulting to 1 when none is found.
 */
using System;
using System.Xml.Serialization;
using Polly;
using Polly.Caching;
using Polly.CircuitBreaker;
using Polly.Fallback;
using Polly.Retry;
using Polly.Timeout;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary;
using System.Configuration;
using System.Collections.Specialized;
using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class AccountLocationDepositTable
    {
        private static NameValueCollection _configData=null;

        /// <summary>
        /// If the section is missing or is not a NameValueCollection, _configData stays null and
        /// every lookup returns false with a factor of 1.
        /// </summary>
        static AccountLocationDepositTable()
        {
            _configData = ConfigurationManager.GetSection("CRDepositCorrectionTable") as NameValueCollection;
        }

        public static bool GetCorrectionFactor(string location, out decimal result)
        {
            result = 1;
            if (_configData != null && !String.IsNullOrEmpty(location))
            {
                string val = _configData[location];
                if (!string.IsNullOrEmpty(val))
                {
                    // Parsed with invariant culture and float style, so "0.95" gives 0.95 and
                    // "1e-1" gives 0.1. A malformed value throws rather than returning false.
                    result = Decimal.Parse(val, NumberStyles.Float,CultureInfo.InvariantCulture);
                    return true;
                }
            }

            return false;
        }

    }
}
