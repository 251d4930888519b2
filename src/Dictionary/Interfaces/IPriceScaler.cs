/*
 * Scales a price either from an explicit symbol, OTC flag and scale, or from an order.
 */
namespace CALRIRIX.Business.Dictionary.Interfaces
{
    public interface IPriceScaler
    {
        double ScalePrice(string symbol, bool isOtc, double price, double scale);
        double ScalePrice(IL2Order order, double price);
    }
}
