// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// An object that can say whether its current state is valid and reports when that changes.
    /// </summary>
    public interface IValidatable
    {
        bool IsValid { get; }

        event TwoParamsDelegate<IValidatable, bool> ValidationChanged;
    }
}
