namespace CALRIRIX.Business.Pricing.L1.Tier
{
    /// <summary>
    /// Warning that an order is larger than the size available at the quoted price.
    /// </summary>
    public class PriceInSizeWarning
    {
        public PriceInSizeWarning(string message, decimal size, decimal availableSize)
        {
            Message = message;
            Size = size;
            AvailableSize = availableSize;
        }

        public string Message { get; }
        public decimal Size { get; }
        public decimal AvailableSize { get; }

        public override string ToString()
        {
            return Message;
        }
    }
}
