namespace CALRIRIX.Business.Pricing.L1.Tier
{
    /// <summary>
    /// One step of a price-in-size ladder: up to Size the prices are Bid and Ask. Tier 1 is the
    /// size quoted at the L1 touch.
    /// </summary>
    public class TierModel
    {
        public TierModel(int tier, string currency, decimal size, double bid, double ask)
        {
            Tier = tier;
            Currency = currency;
            Size = size;
            Bid = bid;
            Ask = ask;
        }

        public int Tier { get; }
        public string Currency { get; }
        public decimal Size { get; }
        public double Bid { get; }
        public double Ask { get; }
    }
}
