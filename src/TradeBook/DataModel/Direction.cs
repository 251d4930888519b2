/*
 * Trade side stored as a byte; the numbering skips 4.
 */
namespace CALRIRIX.Business.TradeBook.DataModel
{
    public enum Direction : byte { Buy = 1, Sell = 2, Neutral = 3, ShortSell = 5 }
}
