/*
 * The quality of a quote; UNKOWN is 0, which is the enum's default value.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2
{
    public enum QuoteType
    {
        UNKOWN = 0,
        INDICATIVE = 1,
        TRADEABLE = 2
    }
}
