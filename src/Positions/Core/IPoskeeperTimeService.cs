/*
 * Converts between UTC times and position-keeper date strings: it parses a string with a given
 * format and formats a nullable time.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.Positions.Core
{
    interface IPoskeeperTimeService
    {
        bool TryParseDate(string s, string format, out DateTime utcTime);
        string ToPoskeeperValue(DateTime? utcTime);

        string DatetimeFormat { get; }
    }
}
