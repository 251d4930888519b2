namespace CALRIRIX.Business.Pricing.Level2.DepthParsing
{
    /// <summary>
    /// Depth parser for FX books by order (FXO): the same record layout and updates as the quote
    /// book (RSPDepthParser), one record per order.
    /// </summary>
    public class FXByOrderDepthParser : RSPDepthParser
    {
    }
}
