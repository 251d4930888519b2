/*
 * Wraps one trade book BaseOrder as a wave request; code in this assembly reads it through Order.
 */
namespace CALRIRIX.Business.OrderManager
{
    public class WaveOrderRequest
    {
        private CALRIRIX.Business.TradeBook.DataModel.BaseOrder _order;

        public WaveOrderRequest( CALRIRIX.Business.TradeBook.DataModel.BaseOrder order)
        {
            _order = order;
        }

        internal CALRIRIX.Business.TradeBook.DataModel.BaseOrder Order
        {
            get { return _order; }
        }
    }
}
