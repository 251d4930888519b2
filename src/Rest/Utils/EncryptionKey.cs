/*
 * Holds a key string, a timestamp and a not-found flag, built either empty or from a key and
 * timestamp.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public class EncryptionKey : ResponseBase
    {
        private string _encryptionKey;
        private long _timeStamp;
        private bool _notFound;

        public EncryptionKey()
        {
        }

        /// <summary>
        /// NotFound keeps its default of false when this constructor is used.
        /// </summary>
        public EncryptionKey(string encryptionKey, long timeStamp)
        {
            _encryptionKey = encryptionKey;
            _timeStamp = timeStamp;
        }

        public string encryptionKey
        {
            get { return this._encryptionKey; }
            set { this._encryptionKey = value; }
        }

        public long timeStamp
        {
            get { return this._timeStamp; }
            set { this._timeStamp = value; }
        }

        public bool NotFound
        {
            get { return this._notFound; }
            set { this._notFound = value; }
        }
    }
}
