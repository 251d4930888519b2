using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System.Collections.Generic;

namespace CALRIRIX.Business.Pricing.Level2
{
    /// <summary>
    /// Explicit values are part of the contract. Changing one changes which incoming field the name
    /// matches.
    /// </summary>
    public enum PriceFidL2
    {
        // L2 only specific tags which aren't in any L1 structures
        SellVolume = 1819244129,   // NCRD variant of 'S'
        BuyVolume = 1819244130,   // NCRD variant of 'T'
        Volume = 1819244136,	// 'h'
        VWAP = 1885435766,	// 'v'
        DateClosingPrice = 1668309860,   // 'cdte'
        DateOpeningPrice = 1668312932,	// 'odte'
    }

    /// <summary>
    /// Level 2 depth books for both sides, plus alternative books and volume totals.
    /// </summary>
    public interface IPriceDataL2 : IPriceData
    {
        IDictionary<string, PriceDepthItem> Asks { get; }
        IDictionary<string, PriceDepthItem> AsksAlt { get; }
        /// <summary>
        /// Settable so the parser can keep the total in line with the Asks book.
        /// </summary>
        decimal AskVolTotal { get; set; }

        IDictionary<string, PriceDepthItem> Bids { get; }
        IDictionary<string, PriceDepthItem> BidsAlt { get; }
        decimal BidVolTotal { get; set; }

        FieldsL2 Fields { get; }
    }
}
