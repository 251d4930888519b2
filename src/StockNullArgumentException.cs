/*
 * Declares four internal exception types, one each for null arguments, out-of-range arguments, use
 * after disposal and timeouts. Each passes its single string to the matching base constructor, so
 * code can catch these stock failures by type.
 */
using System;

namespace CALRIRIX.Business
{
    internal class StockNullArgumentException : ArgumentNullException
    {
        public StockNullArgumentException(string message)
            : base(message)
        {
        }
    }

    internal class StockNullArgumentOutOfRangeException : ArgumentOutOfRangeException
    {
        public StockNullArgumentOutOfRangeException(string message)
            : base(message)
        {
        }
    }

    internal class StockDisposedException : InvalidOperationException
    {
        public StockDisposedException(string message)
            : base(message)
        {
        }
    }

    internal class StockTimeoutException : ApplicationException
    {
        public StockTimeoutException(string message)
            : base(message)
        {
        }
    }
}
