/*
 * Creates an instrument provider over a legacy instrument store. The provider type is nullable and
 * marked Optional even though a required parameter follows it.
 */
using System.Runtime.InteropServices;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentProviderService.Factory
{

    public interface IInstrumentProviderFactory
    {

        IInstrumentProvider CreateInstance([Optional]InstrumentProviderFactory.InstrumentProviderType? type, IMainInstrumentLegacy dbService);
    }
}
