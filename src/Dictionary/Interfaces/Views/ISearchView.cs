/*
 * Search view contract that receives its controller through SetController and exposes a settable
 * menu.
 */
using CALRIRIX.Business.Dictionary.Interfaces.Controllers;

namespace CALRIRIX.Business.Dictionary.Interfaces.Views
{
    public interface ISearchView
    {
        void SetController(ISearchController controller);
        IDictionaryMenu Menu { get; set; }
    }
}
