// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Kind of an update object; two updates merge only when their kinds match.
    /// </summary>
    public enum UpdateType
    {
        UPDATE_TYPE_INSTRUMENT = 1,
        InstrumentDefinitionUpdate = 2,
        InstrumentDownload = 3,
        DefinitionExch = 4,
        DealUpdate = 5,
        UserDefinition = 6,
        UserDefinition_Web = 7
    }

    /// <summary>
    /// A change notification that can be merged with a later one of the same kind and copied.
    /// A final object (for example a deletion) takes no further merges.
    /// </summary>
    public interface IUpdate
    {
        bool Merge(IUpdate update);

        IUpdate Clone();

        UpdateType TypeID();

        void MakeFinalObject();

        bool SupportFinalObject();

        bool FinalObject();
    }
}
