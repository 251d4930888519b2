/*
 * Holds one Execution in a read-only struct field that only the constructor sets.
 */
namespace CALRIRIX.Business.TradeBook.DataModel
{
    internal struct ExecutionUpdate
    {
        private readonly Execution _execution;

        public ExecutionUpdate(Execution execution)
        {
            _execution = execution;
        }

        public Execution Execution
        {
            get { return _execution; }
        }
    }
}
