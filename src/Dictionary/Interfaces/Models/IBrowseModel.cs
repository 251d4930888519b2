/*
 * Holds browse view state: the selected exchange, a node selected by exchange, plugin config, the
 * implied prices flag, section titles and the context menu. Updates are announced through
 * ModelUpdatedEvent.
 */
using System;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Launcher;


namespace CALRIRIX.Business.Dictionary.Interfaces.Models
{
    public interface IBrowseModel
    {
        event EventHandler<BrowseModelEventArgs> ModelUpdatedEvent;
        string SelectedExchange { get; set; }
        /// <summary>
        /// Both the setter and the getter take the exchange.
        /// </summary>
        void SetSelectedNode(string exchange, SymbolEntry node);
        SymbolEntry GetSelectedNode(string exchange);
        IL2LocalConfigRepositoryPluginHandle PluginConfigOptions { get; set; }
        bool ImpliedPrices { get; set; }
        string BrowseSectionTitle { get; set; }
        string SearchSectionTitle { get; set; }
        IDictionaryMenu ContextMenu { get; set; }
    }
}
