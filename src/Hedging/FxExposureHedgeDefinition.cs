/*
 * Describes an FX exposure hedge request by passing all nine string arguments unchanged to the
 * base definition. It adds one mutable flag that records whether its hedge order has been sent.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Hedging
{
    /// <summary>
    /// Class defining a new Exposure Hedge request
    /// </summary>      
    public class FxExposureHedgeDefinition : ExposureHedgeDefinition
    {
        /// <summary>
        /// Starts false and changes only through the public setter, which stores the value without
        /// validation or notification.
        /// </summary>
        private bool _isExposureHedgeOrderSent;

        public FxExposureHedgeDefinition(string symbol, string direction, string size
                                                            , string price, string account
                                                            , string exposureId, string currency
                                                            , string orderType, string timeInForce)
            : base(symbol, direction, size, price, account, exposureId, currency, orderType, timeInForce)
        {
        }

        public bool IsExposureHedgeOrderSent
        {
            get { return _isExposureHedgeOrderSent; }
            set
            {
                _isExposureHedgeOrderSent = value;
            }
        }
    }
}
