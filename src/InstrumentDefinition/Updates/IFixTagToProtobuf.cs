/*
 * Converts a FIX message into a protobuf InstrumentUpdate, either synchronously or as a Task.
 */
using System.Threading.Tasks;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentDefinition.Updates
{
    public interface IFixTagToProtobuf
    {
        InstrumentUpdate ConvertFixTagMsg(FixMessage msg);

        Task<InstrumentUpdate> ConvertFixTagMsgAsync(FixMessage msg);
    }
}
