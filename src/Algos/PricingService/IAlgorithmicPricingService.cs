/*
 * Exposes a price update event together with calls that subscribe and unsubscribe.
 */
using System;

namespace CALRIRIX.Business.Algos.PricingService
{
    public interface IAlgorithmicPricingService
    {
        event EventHandler<PriceUpdateEventArgs> PriceUpdate;

        void Subscribe();
        void Unsubscribe();
    }
}
