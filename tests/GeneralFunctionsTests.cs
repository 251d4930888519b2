using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class GeneralFunctionsTests
    {
        [Fact]
        public void FidTextPairsKeysWithValuesAndDropsAnOddTail()
        {
            // The text splits into five pieces: bbid, 1.25, bask, 1.5 and tail. They pair up in
            // order, so the unpaired tail is dropped and two entries remain.
            var fields = GeneralFunctions.CreateFIDMessageDictionary("bbid\u00021.25\u0001bask\u00021.5\u0001tail");

            Assert.Equal(2, fields.Count);
            Assert.Equal("1.25", fields["bbid"]);
            Assert.Equal("1.5", fields["bask"]);
        }

        [Fact]
        public void FixTextIsKeyedByTagNumber()
        {
            var fields = GeneralFunctions.CreateFIXMessageDictionary("35=D\u000155=VOD.L\u000138=100\u0001");

            Assert.Equal("D", fields["35"]);
            Assert.Equal("VOD.L", fields["55"]);
            Assert.Equal("100", fields["38"]);
        }
    }
}
