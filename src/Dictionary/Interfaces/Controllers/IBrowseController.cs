/*
 * Controller contract for the dictionary browse view. It owns an IBrowseModel, starts on
 * OnViewLoad and tracks the selected node and exchange. It raises events when exchanges are added,
 * symbol entries are bulk updated or instruments expire, and it is disposable.
 */
using System;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.Business.Dictionary.Interfaces.Models;


namespace CALRIRIX.Business.Dictionary.Interfaces.Controllers
{
    public interface IBrowseController : IDisposable
    {
        IBrowseModel Model { get; }
        void OnViewLoad();
        event EventHandler<SymbolEntryUpdateEventArgs> ExchangeAddedEvent;
        event EventHandler<SymbolEntryUpdateEventArgs> SymbolEntryBulkUpdateEvent;
        event EventHandler<SymbolEntryMassUpdateEventArgs> InstrumentsExpiredEvent;
        void SetSelectedNode(SymbolEntry node);
        void SetSelectedExchange(string exchange);
        string SelectedExchange { get; }
        void SetContextMenu(IDictionaryMenu contextMenu);
    }
}
