using CALRIRIX.Business.Dictionary.DataModel;

namespace CALRIRIX.Business.Instruments
{
    /// <summary>
    /// What a search row keeps of the dictionary entry it was found for: the entry's name and
    /// place in the instrument hierarchy.
    /// </summary>
    public class SymbolEntryDescriptor
    {
        public SymbolEntryDescriptor(SymbolEntry symbolEntry)
        {
            Name = symbolEntry.Name;
            Path = symbolEntry.Path;
            Symbol = symbolEntry.Symbol;
            SymbolSfx = symbolEntry.SymbolSfx;
        }

        public string Name { get; }
        /// <summary>
        /// The '#'-separated path of the entry from its root.
        /// </summary>
        public string Path { get; }
        public string Symbol { get; }
        public string SymbolSfx { get; }
    }
}
