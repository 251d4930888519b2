/*
 * Describes one pricing row in the dictionary grid. The row extends ISymbolProvider, is filled by
 * Init from a search result and carries an L1 update. It exposes derived values such as net, high,
 * low and scale, and gives back and text colours by cell name.
 */
using System.Drawing;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;

namespace CALRIRIX.Business.Dictionary.Interfaces
{
    #region interface
    public interface IInstrumentPricingRow : ISymbolProvider
    {
        // interface
        PriceUpdateL1 L1Update { get; set; }
        void SetTickCells();
        /// <summary>
        /// Bid and Ask are read-only, unlike Net, High and Low.
        /// </summary>
        double Bid { get; }
        double Ask { get; }
        double Net { get; set; }
        double High { get; set; }
        double Low { get; set; }
        string SymbolSfx { get; set; }
        bool IsOTC { get; set; }
        bool IsShare { get; set; }
        double ScaleVal { get; set; }
        Color GetBackColor( string cellName );
        Color GetTextColor( string cellName );
        /// <summary>
        /// Write-only: the row receives a flash timer that callers cannot read back.
        /// </summary>
        FlashTimer FlashTimer { set; }
        void Init( SymbolSearchResultElement data );
        IFormatString FormatString { get; set; }
    }
    #endregion interface
}
