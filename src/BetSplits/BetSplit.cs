/*
 * Holds one bet split's limit, stop, size and client order id values, all as strings. Nothing is
 * parsed or validated, so each property returns exactly what was last assigned, null included.
 */
using CALRIRIX.Business.Utilities;

namespace CALRIRIX.Business.BetSplits
{
    public class BetSplit
    {
        private string _limitLevel;
        private string _limitDistance;
        private string _stopType;
        private string _stopLevel;
        private string _stopDistance;
        private string _splitSize;
        private string _clientOrderId;

        /// <summary>
        /// Arguments are stored in the order given, with no checks. The parameter order (limits,
        /// stops, size, client order id) differs from the order the properties are declared in, so
        /// callers must follow this signature.
        /// </summary>
        public BetSplit(string limitLevel, string limitDistance, string stopType, string stopLevel, string stopDistance, string splitSize, string clientOrderId)
        {
            _limitLevel = limitLevel;
            _limitDistance = limitDistance;
            _stopType = stopType;
            _stopLevel = stopLevel;
            _stopDistance = stopDistance;
            _splitSize = splitSize;
            _clientOrderId = clientOrderId;
        }

        #region Public properties
        public string SplitSize { get => _splitSize; set => _splitSize = value; }
        public string ClientOrderId { get => _clientOrderId; set => _clientOrderId = value; }
        public string LimitLevel { get => _limitLevel; set => _limitLevel = value; }
        public string LimitDistance { get => _limitDistance; set => _limitDistance = value; }
        public string StopType { get => _stopType; set => _stopType = value; }
        public string StopLevel { get => _stopLevel; set => _stopLevel = value; }
        public string StopDistance { get => _stopDistance; set => _stopDistance = value; }
        #endregion
    }
}
