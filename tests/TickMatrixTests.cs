using CALRIRIX.Business;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class TickMatrixTests
    {
        [Fact]
        public void SimpleMatrixStepsAndValidatesOnItsTick()
        {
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
            ITickMatrix matrix = new TickMatrixForex(0.0001m);

            Assert.Equal(1.2350m, matrix.Increment(1.23456m));
            Assert.Equal(1.2345m, matrix.Decrement(1.23456m));
            Assert.True(matrix.Validate(1.2346m));
            Assert.False(matrix.Validate(1.23456m));
            Assert.Equal(4, matrix.DecimalPlaces(1.2));
        }

        [Fact]
        public void FuturesMatrixValidatesWholeTicksInItsBase()
        {
            ITickMatrix quarters = new TickMatrixFuture(10m, 0.25m);
            Assert.True(quarters.Validate(100.25m));
            Assert.False(quarters.Validate(100.3m));

            ITickMatrix thirtySeconds = new TickMatrixFuture(32m, 0.01m);
            Assert.True(thirtySeconds.Validate(1.31m));
            Assert.False(thirtySeconds.Validate(1.32m));
        }
    }
}
