/*
 * Level-2 price handler whose AddInterest returns the L2 update object for a hybrid symbol and
 * suffix.
 */
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.Business.Pricing.Level2;

namespace CALRIRIX.Business.Pricing.L2.Interface
{
    public interface IPriceHandlerL2 : IPriceHandler
    {
        PriceUpdateL2 AddInterest(string hybridSymbol, string hybridSymbolSfx);
    }
}
