/*
 * An update that can be cleared, adding Clear to IUpdate.
 */
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces
{
    public interface IInstrumentUpdate : IUpdate
    {
        void Clear();
    }
}
