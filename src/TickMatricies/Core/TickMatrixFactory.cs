using System;

namespace CALRIRIX.Business.TickMatricies.Core
{
    /// <summary>
    /// Gives each kind of instrument its tick matrix. Equity, forex, futures and event-contract
    /// matrices are built from the instrument's own tick fields; the general and OTC matrices come
    /// from the instrument's exchange segment (the named matrix, else the one for the currency).
    /// </summary>
    public static class TickMatrixFactory
    {
        /// <summary>
        /// Event contracts are priced from 0 to 100 in quarter-point steps.
        /// </summary>
        private const decimal HSTickSize = 0.25m;

        private static readonly ITickMatrix _hsMatrix = new DefaultTickMatrix(HSTickSize);

        /// <summary>
        /// The segment of the symbol suffix supplies the matrix; a tick matrix name is requested
        /// from the server the first time it is asked for. Null when the suffix has no segment.
        /// </summary>
        public static ITickMatrix GetGeneralMatrix(string symbolSfx, string tickMatrixName, Currency currency)
        {
            ExchangeSegment segment = GetSegment(symbolSfx);
            if (segment == null) return null;

            if (!string.IsNullOrEmpty(tickMatrixName))
            {
                segment.Initialise(tickMatrixName, "0");
            }

            return segment.TickMatrix(tickMatrixName, currency);
        }

        /// <summary>
        /// One fixed tick (the denominator) for a decimal numerator base; null when either value
        /// is not positive or the base is not a power of ten, so the general matrix is used.
        /// </summary>
        public static ITickMatrix GetEquityMatrix(decimal numerator, decimal denominator)
        {
            if (numerator <= 0m || denominator <= 0m) return null;

            double log = Math.Log10(Convert.ToDouble(numerator));
            if (log != Math.Floor(log)) return null;

            return new DefaultTickMatrix(denominator);
        }

        /// <summary>
        /// Currency pairs step five ticks at a time; metals step one tick. Null for a denominator
        /// that is not positive.
        /// </summary>
        public static ITickMatrix GetForexMatrix(decimal denominator, bool isMetals)
        {
            if (denominator <= 0m) return null;

            if (isMetals)
            {
                return new DefaultTickMatrix(denominator);
            }

            return new TickMatrixForex(denominator);
        }

        /// <summary>
        /// Numerator is the price base (10, 32, 64, ...), denominator the tick.
        /// </summary>
        public static ITickMatrix GetFuturesMatrix(decimal numerator, decimal denominator)
        {
            return new TickMatrixFuture(numerator, denominator);
        }

        /// <summary>
        /// The general matrix of the segment, validated on prices multiplied by the instrument's
        /// scale factor. Null when the suffix has no segment.
        /// </summary>
        public static ITickMatrix GetOTCMatrix(string symbolSfx, string tickMatrixName, Currency currency, decimal scale)
        {
            ITickMatrix matrix = GetGeneralMatrix(symbolSfx, tickMatrixName, currency);
            if (matrix == null) return null;

            return new TickMatrixOTC(matrix, scale);
        }

        public static ITickMatrix GetHSMatrix()
        {
            return _hsMatrix;
        }

        /// <summary>
        /// The segment lookup first, then the exchange service, as instruments find their segment.
        /// </summary>
        private static ExchangeSegment GetSegment(string symbolSfx)
        {
            if (string.IsNullOrEmpty(symbolSfx)) return null;

            SegmentLookup.Instance.TryGetValueSafe(symbolSfx, out ExchangeSegment segment);
            if (segment == null)
            {
                segment = ExchangeDefinitionService.Instance(false).GetSegment(symbolSfx);
            }

            return segment;
        }
    }
}
