using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// The side of an order. It writes the FIX Side (tag 54); the TradeDirection values are the
    /// FIX codes (Buy 1, Sell 2, SellShort 5).
    /// </summary>
    public class OrderSide : IOrderSide
    {
        private TradeDirection _direction;

        public OrderSide(TradeDirection direction)
        {
            _direction = direction;
        }

        public TradeDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        /// <summary>
        /// Sets tag 54 from the direction; with no side chosen the tag is left as it was.
        /// </summary>
        public void ProcessFixMessage(ref FixMessage msg)
        {
            if (_direction == TradeDirection.None)
                return;
            msg.Set(FixTag.Side, ((byte)_direction).ToString(CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return _direction.ToString();
        }
    }
}
