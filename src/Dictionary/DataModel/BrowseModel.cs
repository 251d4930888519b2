/*
 * Holds browse view state (selected exchange, a selected symbol per exchange, an implied-prices
 * flag, two section titles, a context menu and a plugin config handle) and announces changes
 * through ModelUpdatedEvent. Most setters raise the event only when the value actually differs,
 * but PluginConfigOptions and SetSelectedNode raise it on every call. Listeners receive args
 * wrapping this model, so they read current values from it.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Dictionary.Interfaces;
using CALRIRIX.Business.Dictionary.Interfaces.Models;
using CALRIRIX.GeneralFunctionLibrary.Launcher;

namespace CALRIRIX.Business.Dictionary.DataModel {
    public class BrowseModel : IBrowseModel {
        public event EventHandler<BrowseModelEventArgs> ModelUpdatedEvent;

        private bool                                                  _impliedPrices;
        private string                                                _selectedExchange;
        private string                                                _browseSectionTitle;
        private string                                                _searchSectionTitle;
        private IDictionaryMenu                                       _contextMenu;
        /// <summary>
        /// Holds one entry per exchange key, so switching SelectedExchange away and back keeps that
        /// exchange's earlier selection.
        /// </summary>
        private readonly Dictionary<string, SymbolEntry>              _selectedNodes;
        private IL2LocalConfigRepositoryPluginHandle                  _pluginConfigOptions;

        public BrowseModel() {
            // Starts with a default handle so PluginConfigOptions is non-null before any
            // assignment.
            _pluginConfigOptions = new PluginConfigOptions();
            _selectedNodes       = new Dictionary<string, SymbolEntry>();
        }

        public string SelectedExchange {
            get => _selectedExchange;
            set {
                // Strings compare by value here, so setting the same text again raises nothing.
                if (_selectedExchange != value) {
                    _selectedExchange = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        /// <summary>
        /// Replaces or adds, then raises the event even when the same node is stored again; a null
        /// exchange throws from the dictionary.
        /// </summary>
        public void SetSelectedNode(string exchange, SymbolEntry node) {
            if (_selectedNodes.ContainsKey(exchange)) {
                _selectedNodes[exchange] = node;
            } else {
                _selectedNodes.Add(exchange, node);
            }
            RaiseModelChangedEvent();
        }

        public SymbolEntry GetSelectedNode(string exchange) {
            // Exchanges never set yield null rather than throwing.
            SymbolEntry node = null;
            if (_selectedNodes.ContainsKey(exchange)) {
                node = _selectedNodes[exchange];
            }
            return node;
        }

        public IL2LocalConfigRepositoryPluginHandle PluginConfigOptions {
            get => _pluginConfigOptions;
            // Unlike the other setters, there is no equality check here, so reassigning the same
            // handle still notifies listeners.
            set {
                _pluginConfigOptions = value;
                RaiseModelChangedEvent();
            }
        }

        public bool ImpliedPrices {
            get => _impliedPrices;
            set {
                if (_impliedPrices != value) {
                    _impliedPrices = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public string BrowseSectionTitle {
            get => _browseSectionTitle;
            set {
                if (_browseSectionTitle != value) {
                    _browseSectionTitle = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public string SearchSectionTitle {
            get => _searchSectionTitle;
            set {
                if (_searchSectionTitle != value) {
                    _searchSectionTitle = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public IDictionaryMenu ContextMenu {
            get => _contextMenu;
            set {
                // Interface references compare by identity, so only a different menu object raises
                // the event.
                if (_contextMenu != value) {
                    _contextMenu = value;
                    RaiseModelChangedEvent();
                }
            }
        }

        public void RaiseModelChangedEvent() {
            // Copying to a local keeps the null check and the invoke on the same delegate if a
            // handler unsubscribes in between.
            var handler = ModelUpdatedEvent;
            handler?.Invoke(this, new BrowseModelEventArgs(this));
        }
    }
}
