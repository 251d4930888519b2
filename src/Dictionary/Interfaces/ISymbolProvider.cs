namespace CALRIRIX.Business.Dictionary.Interfaces
{
    /// <summary> 
    /// Interface to get the props out of the symbol browser - data used to provide items like equity pages read directly from underlying instrument definition model. 
    /// Needed so that the dictionary control can be over-ridden by the independant equity searcher.
    /// </summary>
    public interface ISymbolProvider
    {
        /// <summary>
        /// Both members are strings, IsPermissioned included.
        /// </summary>
        string Symbol { get; set; }
        string IsPermissioned { get; set; }
    }
}
