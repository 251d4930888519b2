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

    }
}
