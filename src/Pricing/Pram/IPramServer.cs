namespace CALRIRIX.Business.Pricing.Pram
{
    /// <summary>
    /// Disposable: dispose of the server to drop what it holds.
    /// </summary>
    public interface IPramServer : System.IDisposable
    {
        /// <summary>
        /// Every Subscribe should be matched by an Unsubscribe for the same requester.
        /// </summary>
        void Subscribe(PramRequest requester);
        void Unsubscribe(PramRequest requester);

        /// <summary>
        /// Creates a new PricingGateway subscription, adds the new subscription to PramRequest
        /// and adds the PramRequest to the PricingGateway dictionary
        /// </summary>
        void AddPricingGatewayRequest(string pricePusher, string subscriptionRequestType, PramRequest pramRequst);
    }
}
