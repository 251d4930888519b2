namespace CALRIRIX.Business.Dictionary.Controllers
{
    using GeneralFunctionLibrary.Translator;
    using Interfaces;
    using Interfaces.Controllers;
    using DataModel;
    using InstrumentProviderService;
    using Instruments;
    using System.Collections.Generic;

    /// <summary>
    /// Class that controls the searching of instruments through the data model.
    /// </summary>
    public class SearchController : ISearchController
    {
        /// <summary>
        /// All three fields are set once in the constructor; the model instance is the one exposed
        /// through Model, so views bind to it directly.
        /// </summary>
        private readonly SearchModel _model;
        private readonly ITranslator _translator;
        private readonly ISearchService _searchService;

        /// <summary>
        /// Constructor used by DI process that hooks up the search service.
        /// </summary>
        /// <param name="model">The data model for the search controller.</param>
        /// <param name="translator">The translator used to translate text.</param>
        /// <param name="searchService">The search service to use.</param>
        internal SearchController(SearchModel model, ITranslator translator, ISearchService searchService)
        {
            // Construct the search controller out of the model and translator.
            this._model = model;
            // The search service must be assigned before the client registration below, which
            // calls through this field.
            this._translator = translator;
            // Registration happens once per controller; a second controller would register the
            // "Dictionary" client name again.
            this._searchService = searchService;

            // Custom service adding in the client so we can customise the way we access the service.
            this._searchService.AddSearchClient("Dictionary");

            // Add an event for when we do our searching.
            this._searchService.UpdateSearchEventForClient("Dictionary",
                OnSearchServiceSearchDone);

            // The search keeps only results of the kinds switched on in the model.
            this._searchService.UpdateFilterForClient("Dictionary", this._model.IsOfActiveKind);
        }

        /// <summary>
        /// Constructor used internally to specify default parameters.
        /// </summary>
        public SearchController()
            :
            this(new SearchModel(),
                Translator.Instance,
                SearchService.Instance)
        {
        }

        /// <summary>
        /// Gets the data model.
        /// </summary>
        public SearchModel Model
        {
            get
            {
                return this._model;
            }
        }

        /// <summary>
        /// Allows the ability to load the translations for the strings on the view.
        /// </summary>
        public void OnViewLoad()
        {
            // Captions are filled only when the view loads, not at construction, so titles stay
            // unset until then.
            this.PerformTranslations();
        }

        /// <summary>
        /// Updates our data model with new selection information.
        /// </summary>
        /// <param name="value">The new updated value.</param>
        /// <param name="selected">Whether it's selected or not.</param>
        public void UpdateActiveFilters(string value, bool selected)
        {
            // The model filter is updated before the search runs, so the search sees the new
            // selection.
            this._model.UpdateFilter(value, selected, true);
            int searchId = 0;

            // The search is keyed by the "Dictionary" client name, so it must match the name
            // registered in the constructor. The id starts at zero and the call may replace it by
            // reference.
            this._searchService.SearchForClientObject("Dictionary", true,
                ref searchId);
        }

        /// <summary>
        /// Allows the dictionary to display the context menu for the results.
        /// </summary>
        /// <param name="contextMenu">The menu to set in the data model.</param>
        public void SetContextMenu(IDictionaryMenu contextMenu)
        {
            // The menu is stored on the model only; nothing here checks for null.
            this._model.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Event that is raised when the search is complete.
        /// </summary>
        /// <param name="results">The results of the search.</param>
        private void OnSearchServiceSearchDone(List<SymbolSearchResultElement> results)
        {
            // Update the model search results.
            this._model.SearchResults = results;
        }

        /// <summary>
        /// Performs the translations for all words on the screen.
        /// </summary>
        private void PerformTranslations()
        {
            // Our translations.
            this._model.SearchBoxTitle = this._translator.GetWord("Dictionary_SearchBox");
            // Each caption is looked up by its key; the keys must match those the translator holds
            // for the dictionary screen.
            this._model.SearchOptionsTitle = this._translator.GetWord(
                "Dictionary_SearchOptions");
            // The results title is translated by the same route as the other two captions.
            this._model.SearchResultsTitle = this._translator.GetWord(
                "Dictionary_SearchResultsTitle");
        }
    }
}
