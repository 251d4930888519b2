using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.Dictionary.Interfaces;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.Dictionary.DataModel {
    /// <summary>
    /// State of the dictionary search view: captions, the active filters, the context menu and the
    /// latest results. Every change raises ModelUpdatedEvent with the model itself.
    /// </summary>
    public class SearchModel {
        public event EventHandler<SearchModelEventArgs> ModelUpdatedEvent;

        private string                              _searchBoxTitle;
        private string                              _searchOptionsTitle;
        private string                              _searchResultsTitle;
        private IDictionaryMenu                     _contextMenu;
        private List<SymbolSearchResultElement>     _searchResults;
        private readonly List<string>               _activeFilters;

        public SearchModel() {
            _searchResults = new List<SymbolSearchResultElement>();
            _activeFilters = new List<string>();
        }

        public string SearchBoxTitle {
            get => _searchBoxTitle;
            set {
                if (_searchBoxTitle != value) {
                    _searchBoxTitle = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public string SearchOptionsTitle {
            get => _searchOptionsTitle;
            set {
                if (_searchOptionsTitle != value) {
                    _searchOptionsTitle = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public string SearchResultsTitle {
            get => _searchResultsTitle;
            set {
                if (_searchResultsTitle != value) {
                    _searchResultsTitle = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public IDictionaryMenu ContextMenu {
            get => _contextMenu;
            set {
                if (_contextMenu != value) {
                    _contextMenu = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        /// <summary>
        /// The results of the latest search; never null.
        /// </summary>
        public List<SymbolSearchResultElement> SearchResults {
            get => _searchResults;
            set {
                _searchResults = value ?? new List<SymbolSearchResultElement>();
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// The filter values switched on, in the order they were switched on.
        /// </summary>
        public IList<string> ActiveFilters => _activeFilters.AsReadOnly();

        /// <summary>
        /// Switches one filter value on or off; raiseEvent decides whether listeners are told.
        /// </summary>
        public void UpdateFilter(string value, bool selected, bool raiseEvent) {
            if (string.IsNullOrEmpty(value)) return;

            bool changed;
            if (selected) {
                changed = !_activeFilters.Contains(value);
                if (changed) _activeFilters.Add(value);
            } else {
                changed = _activeFilters.Remove(value);
            }

            if (changed && raiseEvent) RaiseModelChangedEvent();
        }

        /// <summary>
        /// Whether a result is of a kind switched on (Equities, Futures, FX, OTC, RENVOLIO: the kinds
        /// the search service tells it holds); every result while none is on.
        /// </summary>
        public bool IsOfActiveKind(SymbolSearchResultElement element) {
            return _activeFilters.Count == 0 || _activeFilters.Any(kind =>
                kind == "Equities" && element.IsEquity || kind == "Futures" && element.IsFuture || kind == "FX" && element.IsForex ||
                kind == "OTC" && element.IsOTC || kind == "RENVOLIO" && element.IsRENVOLIO);
        }

        public void RaiseModelChangedEvent() {
            var handler = ModelUpdatedEvent;
            handler?.Invoke(this, new SearchModelEventArgs(this));
        }
    }
}
