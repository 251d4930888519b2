using System;
using CALRIRIX.Business.Dictionary.Interfaces.Models;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    /// <summary>
    /// Event arguments for the event <b>UpdateEvent</b>.
    /// </summary>
    public class SymbolEntryUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Create new instance of the class.
        /// </summary>
        /// <param name="symbolEntry">The <b>SymbolEntry</b> node</param>
        public SymbolEntryUpdateEventArgs(SymbolEntry symbolEntry)
        {
            // SymbolEntry may be null. RequestHierarchyData sends null to signal an empty
            // hierarchy.
            _symbolEntry = symbolEntry;
        }

        /// <summary>
        /// Symbol entry corresponding to received update.
        /// </summary>
        public SymbolEntry SymbolEntry
        {
            get { return _symbolEntry; }
        }

        private readonly SymbolEntry _symbolEntry;
    }

    /// <summary>
    /// Event arguments for the event <b>BrowseMemberUpdateEvent</b>.
    /// </summary>
    public class BrowseModelEventArgs : EventArgs
    {
        /// <summary>
        /// Create new instance of the class.
        /// </summary>
        /// <param name="model">The <b>IBrowseModel</b> for a browse node.</param>
        public BrowseModelEventArgs(IBrowseModel model)
        {
            // The model is stored as given, and the Model property returns it unchanged.
            _model = model;
        }

        /// <summary>
        /// Browse model corresponding to received/processed update.
        /// </summary>
        public IBrowseModel Model
        {
            get { return _model; }
        }

        private readonly IBrowseModel _model;
    }
}
