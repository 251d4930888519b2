/*
 * Level-1 price handler: adding interest returns the L1 update object, interest can be removed for
 * specific fields, and a pulse and a batch callback can be set.
 */
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.L1
{
	public interface IPriceHandlerL1 : IPriceHandler
	{
		PriceUpdateL1 AddInterest(string hybridSymbol, string hybridSymbolSfx);
		void RemoveInterest(string symbol, FidTag[] fields);

	    void SetPulse(int p);
	    void SetCallback(L1PriceUpdateDelegate callback);
	}
}
