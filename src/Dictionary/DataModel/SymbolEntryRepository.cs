using System.Collections.Generic;
using CALRIRIX.Business.Dictionary.DataModel.DTO;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    /// <summary>
    /// Builds <b>SymbolEntry</b> nodes and turns them to and from their XML form SYMBOL_ENTRY.
    /// </summary>
    public static class SymbolEntryRepository
    {
        private const char PathSeparator = '#';

        /// <summary>
        /// A node from its XML form. Its Name is the last chunk of PATH.
        /// </summary>
        /// <param name="dataTransferObject">The XML form.</param>
        /// <param name="isNew">True for a node received from the server, false for one read from the hierarchy file.</param>
        public static SymbolEntry GetSymbolEntry(SYMBOL_ENTRY dataTransferObject, bool isNew)
        {
            var path = dataTransferObject.PATH ?? string.Empty;
            var chunks = path.Split(PathSeparator);

            return new SymbolEntry(chunks[chunks.Length - 1], path)
            {
                ParentRoot = dataTransferObject.PARENT_ROOT ?? string.Empty,
                Symbol = string.IsNullOrEmpty(dataTransferObject.SYMBOL) ? path : dataTransferObject.SYMBOL,
                SymbolSfx = dataTransferObject.EXCHANGE ?? string.Empty,
                VersionNumber = dataTransferObject.VERSION,
                Deleted = dataTransferObject.DELETED,
                IsEuropean = dataTransferObject.EUROPEAN,
                IsNew = isNew
            };
        }

        /// <summary>
        /// A root or branch node: it carries its path as its symbol.
        /// </summary>
        public static SymbolEntry GetSymbolEntry(string name, string path, string symbolSfx)
        {
            return new SymbolEntry(name, path)
            {
                ParentRoot = string.Empty,
                Symbol = path,
                SymbolSfx = symbolSfx ?? string.Empty,
                IsNew = true
            };
        }

        /// <summary>
        /// The XML form of one node, without its children.
        /// </summary>
        public static SYMBOL_ENTRY GetDataTransferObject(SymbolEntry symbolEntry)
        {
            return new SYMBOL_ENTRY
            {
                PATH = symbolEntry.Path,
                PARENT_ROOT = symbolEntry.ParentRoot,
                SYMBOL = symbolEntry.Symbol,
                EXCHANGE = symbolEntry.SymbolSfx,
                VERSION = symbolEntry.VersionNumber,
                DELETED = symbolEntry.Deleted,
                EUROPEAN = symbolEntry.IsEuropean
            };
        }

        /// <summary>
        /// Appends the XML form of every descendant of the node, each parent before its children.
        /// </summary>
        public static void GetChildrenRecursively(SymbolEntry symbolEntry, ref List<SYMBOL_ENTRY> nodes)
        {
            if (symbolEntry.Children == null) return;

            foreach (var child in symbolEntry.Children)
            {
                nodes.Add(GetDataTransferObject(child));
                GetChildrenRecursively(child, ref nodes);
            }
        }
    }
}
