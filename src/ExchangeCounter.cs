namespace CALRIRIX.Business
{
    /// <summary>
    /// Process-wide count of the exchanges whose instrument download was requested and of those
    /// whose download has finished (one end-of-batch marker each).
    /// </summary>
    public class ExchangeCounter
    {
        private static readonly ExchangeCounter _instance = new ExchangeCounter();

        private ExchangeCounter()
        {
        }

        public static ExchangeCounter Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Number of exchanges whose instruments were requested.
        /// </summary>
        public int Requested { get; set; }

        /// <summary>
        /// Number of exchanges whose download has completed.
        /// </summary>
        public int Recieved { get; set; }
    }
}
