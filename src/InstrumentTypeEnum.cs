/*
 * Instrument categories with explicit values 0 to 8; Share is the default.
 */
namespace CALRIRIX.Business
{
    public enum InstrumentTypeEnum
    {
        Share = 0,
        Binary = 1,
        Option = 2,
        Bungee = 3,
        Indices = 4,
        Commodities = 5,
        Forex = 6,
        Other = 7,
        Knockout = 8
    }
}
