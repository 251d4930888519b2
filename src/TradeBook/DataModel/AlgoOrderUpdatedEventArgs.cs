/*
 * Carries a single BaseOrder as event data; the order is set once in the constructor and exposed
 * read-only through Order.
 */
namespace CALRIRIX.Business.TradeBook.DataModel
{
    public class AlgoOrderUpdatedEventArgs : System.EventArgs
    {

        private BaseOrder _order;

        public AlgoOrderUpdatedEventArgs(BaseOrder order)
        {
            Order = order;
        }


        public BaseOrder Order
        {
            get
            {
                return _order;
            }
            private set
            {
                _order = value;
            }
        }
    }
}
