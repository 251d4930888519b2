/*
 * Checks the stepping and validation of three ITickMatrix implementations, and how prices are
 * formatted when no matrix is available.
 */
using CALRIRIX.Business;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class TickMatrixTests
    {
        [Fact]
        public void SimpleMatrixStepsAndValidatesOnItsTick()
        {
            // With a tick of 0.25, the price 1.3 lies between 1.25 and 1.5, so Increment moves it
            // up to 1.5 and Decrement down to 1.25; negative prices mirror this, so -1.3
            // decrements to -1.5, and only exact multiples of the tick validate.
            ITickMatrix matrix = new DefaultTickMatrix(0.25m);

            Assert.Equal(1.5m, matrix.Increment(1.3m));
            Assert.Equal(1.25m, matrix.Decrement(1.3m));
            Assert.Equal(-1.5m, matrix.Decrement(-1.3m));
            Assert.True(matrix.Validate(1.5m));
            Assert.False(matrix.Validate(1.3m));
            Assert.Equal(2, matrix.DecimalPlaces(1.3));
        }

        [Fact]
        public void ForexMatrixStepsFiveTicksButValidatesOne()
        {
            // Steps land on multiples of 0.0005, five ticks, so 1.23456 goes up to 1.2350 and down
            // to 1.2345, yet any multiple of 0.0001 validates.
            ITickMatrix matrix = new TickMatrixForex(0.0001m);

            Assert.Equal(1.2350m, matrix.Increment(1.23456m));
            Assert.Equal(1.2345m, matrix.Decrement(1.23456m));
            Assert.True(matrix.Validate(1.2346m));
            Assert.False(matrix.Validate(1.23456m));
            Assert.Equal(4, matrix.DecimalPlaces(1.2));
        }

        /// <summary>
        /// In 32nds with a tick of 5, 1.05 is 37/32: it steps to the next tick up, 40 (1.08), or
        /// down, 35 (1.03).
        /// </summary>
        [Fact]
        public void FutureMatrixStepsToTheNextTickOfItsRadix()
        {
            ITickMatrix matrix = new TickMatrixFuture(32, 0.05m);

            Assert.Equal(1.08m, matrix.Increment(1.05m));
            Assert.Equal(1.03m, matrix.Decrement(1.05m));
        }

        [Fact]
        public void PricesWithoutAMatrixShowOnlyTheirOwnDecimals()
        {
            // 72.52 has two decimals, and the helper answers 2 even though 4 is passed.
            Assert.Equal(2, InstrumentDefinition.Core.Misc.InstrumetHelperCls.CurDecimalPlaces(72.52, 4));
            // With a null matrix the format string shows two decimals, as "0.00".
            Assert.Equal("0.00", new FormatStringFX(null).Format(72.52));
        }

    }
}
