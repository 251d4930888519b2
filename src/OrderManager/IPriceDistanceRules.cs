/*
 * Contracts for checking order prices: one measures how far a selected price is from the current
 * price and how far is allowed, and the other computes a notional value in euros from a currency,
 * a price and a size.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.OrderManager
{
    public interface IPriceDistanceRules
    {
        double CalculatePriceDistance(double currentPrice, double selectedPrice);
        double DistanceAllowed(double currentPrice);
        string DistanceText { get; set; }
        double MarketPrice { get; set; }
    }
}

namespace CALRIRIX.Business.OrderManager.PriceDistanceRules
{
    public interface INotionalRule
    {
        double CalculateNotionalValueInEUR(Currency currency, double price, decimal size);
    }
}
