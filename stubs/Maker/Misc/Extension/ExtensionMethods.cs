// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.GeneralFunctionLibrary.Extension
{
    /// <summary>
    /// Conversions and checks on the values the business layer passes around. decimal.MinValue is
    /// the library's "not set" marker and decimal.MaxValue its "no quote" marker.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Converts to decimal rounded to 15 significant digits, so 0.1 becomes 0.1m. NaN and
        /// negative values too large for a decimal give decimal.MinValue (not set); positive values
        /// too large give decimal.MaxValue.
        /// </summary>
        public static decimal ToDecimal(this double value)
        {
            if (double.IsNaN(value))
            {
                return decimal.MinValue;
            }
            if (value >= (double)decimal.MaxValue)
            {
                return decimal.MaxValue;
            }
            if (value <= (double)decimal.MinValue)
            {
                return decimal.MinValue;
            }
            return (decimal)value;
        }

        /// <summary>
        /// True when the value is the "not set" marker decimal.MinValue.
        /// </summary>
        public static bool IsMinValue(this decimal value)
        {
            return value == decimal.MinValue;
        }

        public static bool IsZero(this decimal value)
        {
            return value == decimal.Zero;
        }

        /// <summary>
        /// True for a usable amount: set (not MinValue), not the MaxValue marker, and not zero.
        /// </summary>
        public static bool IsL2Valid(this decimal value)
        {
            return value != decimal.MinValue && value != decimal.MaxValue && value != decimal.Zero;
        }

        /// <summary>
        /// Converts a value (usually wire text) to T, invariant culture. Null, empty text or a value
        /// that does not convert gives defaultValue. T may be nullable (double?, long?).
        /// </summary>
        public static T ConvertTo<T>(this object value, T defaultValue = default(T))
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is T same)
            {
                return same;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object converted;
                if (value is string text)
                {
                    text = text.Trim();
                    if (text.Length == 0)
                    {
                        return defaultValue;
                    }
                    converted = ParseText(text, target);
                }
                else if (target.IsEnum)
                {
                    converted = Enum.ToObject(target, value);
                }
                else
                {
                    converted = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
                return (T)converted;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return defaultValue;
            }
        }

        private static object ParseText(string text, Type target)
        {
            if (target == typeof(decimal))
            {
                return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (target == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (target == typeof(float))
            {
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (target == typeof(bool))
            {
                // FIX booleans are Y/N.
                if (text == "Y" || text == "y" || text == "1") return true;
                if (text == "N" || text == "n" || text == "0") return false;
                return bool.Parse(text);
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decodes base64 text. Null text, or text that is not base64, gives null; the failure is
        /// logged to logger (the library log when logger is null).
        /// </summary>
        public static byte[] DecodeBase64(this string encoded, ILogger logger)
        {
            if (encoded == null)
            {
                return null;
            }
            try
            {
                return Convert.FromBase64String(encoded.Trim());
            }
            catch (FormatException ex)
            {
                LogFailure(logger, "DecodeBase64: text is not valid base64", ex);
                return null;
            }
        }

        /// <summary>
        /// Releases the semaphore once. Returns false, and logs, when it is already at its maximum
        /// count or has been disposed.
        /// </summary>
        public static bool TrySemaphoreRelease(this Semaphore semaphore, ILogger logger)
        {
            if (semaphore == null)
            {
                return false;
            }
            try
            {
                semaphore.Release();
                return true;
            }
            catch (Exception ex) when (ex is SemaphoreFullException || ex is ObjectDisposedException)
            {
                LogFailure(logger, "TrySemaphoreRelease: semaphore not released", ex);
                return false;
            }
        }

        /// <summary>
        /// Passes the task's result through, logging a fault or cancellation before it propagates
        /// to the awaiter unchanged.
        /// </summary>
        public static async Task<T> Interceptor<T>(this Task<T> task)
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch (OperationCanceledException ex)
            {
                GeneralFunctionLibrary.Logger.Logger.LogDebug("Task cancelled: " + ex.Message, ex);
                throw;
            }
            catch (Exception ex)
            {
                GeneralFunctionLibrary.Logger.Logger.LogError("Task failed: " + ex.Message, ex);
                throw;
            }
        }

        private static void LogFailure(ILogger logger, string message, Exception ex)
        {
            if (logger != null)
            {
                logger.Error(message, ex);
            }
            else
            {
                GeneralFunctionLibrary.Logger.Logger.LogError(message, ex);
            }
        }
    }
}
