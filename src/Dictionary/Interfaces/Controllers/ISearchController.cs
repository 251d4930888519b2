/*
 * Controller for the dictionary search view; it holds a SearchModel and switches active filters on
 * or off by value.
 */
using CALRIRIX.Business.Dictionary.DataModel;


namespace CALRIRIX.Business.Dictionary.Interfaces.Controllers
{
    public interface ISearchController
    {
        SearchModel Model { get; }
        void OnViewLoad();
        void UpdateActiveFilters(string value, bool selected);
        void SetContextMenu(IDictionaryMenu contextMenu);
    }
}
