namespace CALRIRIX.Business.Positions.Updates
{
    /// <summary>
    /// A request to change the book cost of one holding, sent by an IPortfolioRequester. Values are
    /// the text that goes on the wire.
    /// </summary>
    public class BookCostUpdate
    {
        public string Account { get; set; }
        public string DealId { get; set; }
        public string Size { get; set; }
        public string PreviousBookCost { get; set; }
        public string NewBookCost { get; set; }
    }
}
