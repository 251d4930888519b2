// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>Constants shared by the trading code.</summary>
    public static class GeneralConstants
    {
        /// <summary>Units in one FX lot step of notional volume.</summary>
        public const int FXMultiplier = 1000;
    }
}
