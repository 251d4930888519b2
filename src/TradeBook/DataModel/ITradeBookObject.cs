namespace CALRIRIX.Business.TradeBook.DataModel
{
    /// <summary>
    /// Marks the objects the trade book holds (orders and executions).
    /// </summary>
    public interface ITradeBookObject
    {
    }
}
