/*
 * Parses market depth from FID messages into dictionaries that the caller owns, keyed by string. A
 * snapshot fills the asks, bids and their alternate books along with the running volume totals.
 * Each update method changes one book and returns the changed items by key.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System.Collections.Generic;

namespace CALRIRIX.Business.Pricing.Level2
{
    public interface IDepthParser
    {
        /// <summary>
        /// The volume totals are passed by ref, so the parser updates the caller's variables in
        /// place.
        /// </summary>
        void ProcessSnapshot
        (
            FidMessage msg,
            FieldsL2 fields,
            IDictionary<string, PriceDepthItem> asks,
            IDictionary<string, PriceDepthItem> bids,
            IDictionary<string, PriceDepthItem> asksalt,
            IDictionary<string, PriceDepthItem> bidsalt,
            ref decimal askVolTotal,
            ref decimal bidVolTotal
        );

        bool UpdateLevel1Plus(FidMessage msg, FieldsL2 fields);

        IDictionary<string, PriceDepthItemUpdate> UpdateAsks
        (
            FidMessage msg,
            IDictionary<string, PriceDepthItem> asks,
            ref decimal askVolTotal
        );

        IDictionary<string, PriceDepthItemUpdate> UpdateBids
        (
            FidMessage msg,
            IDictionary<string, PriceDepthItem> bids,
            ref decimal bidVolTotal
        );

        /// <summary>
        /// Unlike UpdateAsks and UpdateBids, the alternate-book updates take no volume total.
        /// </summary>
        IDictionary<string, PriceDepthItemUpdate> UpdateAsksAlt
        (
            FidMessage msg,
            IDictionary<string, PriceDepthItem> asksalt
        );

        IDictionary<string, PriceDepthItemUpdate> UpdateBidsAlt
        (
            FidMessage msg,
            IDictionary<string, PriceDepthItem> bidsalt
        );
    }
}
