/*
 * Browse view contract that receives its controller through SetController and exposes a settable
 * menu.
 */
using CALRIRIX.Business.Dictionary.Interfaces.Controllers;

namespace CALRIRIX.Business.Dictionary.Interfaces.Views
{
    public interface IBrowseView
    {
        void SetController(IBrowseController controller);
        IDictionaryMenu Menu { get; set; }
    }
}
