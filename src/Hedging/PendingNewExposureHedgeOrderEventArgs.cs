using System.ComponentModel;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Hedging
{
    /// <summary>
    /// Event data for a hedge trade about to be placed. A handler sets Cancel to veto the trade.
    /// </summary>
    public class PendingNewExposureHedgeOrderEventArgs : CancelEventArgs
    {
        private readonly string _exposureId;
        private readonly string _orderRef;
        private readonly string _client;
        private readonly string _account;
        private readonly string _symbol;
        private readonly TradeDirection _side;
        private readonly string _price;
        private readonly decimal _size;

        public PendingNewExposureHedgeOrderEventArgs(string exposureId, string orderRef, string client, string account,
            string symbol, TradeDirection side, string price, decimal size)
        {
            _exposureId = exposureId;
            _orderRef = orderRef;
            _client = client;
            _account = account;
            _symbol = symbol;
            _side = side;
            _price = price;
            _size = size;
        }

        public string ExposureId => _exposureId;

        public string OrderRef => _orderRef;

        public string Client => _client;

        public string Account => _account;

        public string Symbol => _symbol;

        public TradeDirection Side => _side;

        /// <summary>
        /// The price as text, exactly as passed to PlaceTrade.
        /// </summary>
        public string Price => _price;

        public decimal Size => _size;
    }
}
