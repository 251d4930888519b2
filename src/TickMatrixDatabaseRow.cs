/*
 * A TickMatrixBound that also carries its matrix name and Deleted flag, so one flat database row
 * can stand on its own.
 */
namespace CALRIRIX.Business
{
    public class TickMatrixDatabaseRow : TickMatrixBound
    {
        private string _tickMatrixName;

        public TickMatrixDatabaseRow(string tickMatrixName, double lowerBound, decimal tickSize, string version, bool deleted)
            : base(lowerBound, tickSize, version)
        {
            _tickMatrixName = tickMatrixName;
            Deleted = deleted;
        }

        public string TickMatrixName
        {
            get { return _tickMatrixName; }
            set { _tickMatrixName = value; }
        }
    }
}
