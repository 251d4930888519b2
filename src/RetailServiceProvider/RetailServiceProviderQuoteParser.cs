/*
 * Turns a dictionary of FIX entries, keyed by tag, into an accepted or a rejected quote object.
 * Each required field is checked with ContainsKey and then read. The first missing field throws
 * RetailServiceProviderQuoteException, so a partly built quote is never returned. The numeric bid
 * and offer fields are parsed with the invariant culture, and text that will not parse becomes
 * zero rather than an error.
 */
using System.Globalization;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.RetailServiceProvider
{
    internal static class RetailServiceProviderQuoteParser
    {
        //FIX tags are defined in CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.cs

        public static RetailServiceProviderAcceptedQuote ParseAcceptedRetailServiceProviderQuote(IDictionary<FixTag, FixEntry> fixEntries)
        {
            // The accepted status is passed in here. Fields are then set one at a time, and if any
            // check below throws, this object is discarded.
            RetailServiceProviderAcceptedQuote quote = new RetailServiceProviderAcceptedQuote(RetailServiceProviderQuoteStatus.Accepted);

            //SenderComponentId
            if (fixEntries.ContainsKey(FixTag.SenderCompId))
            {
                var senderComponentId = fixEntries[FixTag.SenderCompId].Value;
                quote.SenderComponentId = senderComponentId;
            }
            else
            {
                // Fields are checked in this order: sender, target, reference quote id, quote id,
                // currency, the bid pair, then the offer pair. The exception does not say which
                // tag was missing.
                throw new RetailServiceProviderQuoteException();
            }

            //TargetComponentId
            if (fixEntries.ContainsKey(FixTag.TargetCompId))
            {
                var targetComponentId = fixEntries[FixTag.TargetCompId].Value;
                quote.TargetComponentId = targetComponentId;
            }
            else
            {
                throw new RetailServiceProviderQuoteException();
            }


            //QuoteRequestId
            if (fixEntries.ContainsKey(FixTag.ReferenceQuoteId))
            {
                // QuoteRequestId comes from the ReferenceQuoteId tag. The quote's own QuoteId tag
                // is read separately below.
                var quoteRequestId = fixEntries[FixTag.ReferenceQuoteId].Value;
                quote.QuoteRequestId = quoteRequestId;
            }
            else
            {
                throw new RetailServiceProviderQuoteException();
            }


            //QuoteId
            if (fixEntries.ContainsKey(FixTag.QuoteId))
            {
                var quoteId = fixEntries[FixTag.QuoteId].Value;
                quote.QuoteId = quoteId;
            }
            else
            {
                throw new RetailServiceProviderQuoteException();
            }


            //Currency
            if (fixEntries.ContainsKey(FixTag.Currency))
            {
                var currency = fixEntries[FixTag.Currency].Value;
                quote.Currency = currency;
            }
            else
            {
                throw new RetailServiceProviderQuoteException();
            }

            //Bid
            if (fixEntries.ContainsKey(FixTag.BidPrice) && fixEntries.ContainsKey(FixTag.BidSize))
            {
                var bidPrice = fixEntries[FixTag.BidPrice].Value;
                var bidSize = fixEntries[FixTag.BidSize].Value;

                decimal bp;
                // NumberStyles.Any with the invariant culture accepts signs, whitespace, thousands
                // separators, exponents and parentheses. For example, "1,234.5" gives 1234.5,
                // "1.5E2" gives 150 and "(5)" gives -5. Empty or invalid text falls to 0.
                if (!decimal.TryParse(bidPrice, NumberStyles.Any, CultureInfo.InvariantCulture, out bp))
                {
                    bp = 0;
                }

                decimal bs;
                if (!decimal.TryParse(bidSize, NumberStyles.Any, CultureInfo.InvariantCulture, out bs))
                {
                    bs = 0;
                }

                RetailServiceProviderPriceVolumeQuote bidQuote = new RetailServiceProviderPriceVolumeQuote(
                    bp,
                    bs
                    );

                quote.Bid = bidQuote;
            }
            else
            {
                // A price without its size, or a size without its price, counts as missing and
                // throws.
                throw new RetailServiceProviderQuoteException();
            }

            //Offer
            if (fixEntries.ContainsKey(FixTag.OfferPrice) && fixEntries.ContainsKey(FixTag.OfferSize))
            {
                // Parsed exactly like the bid: invariant culture, any number style, and 0 on
                // failure.
                var offerPrice = fixEntries[FixTag.OfferPrice].Value;
                var offerSize = fixEntries[FixTag.OfferSize].Value;

                decimal op;
                if (!decimal.TryParse(offerPrice, NumberStyles.Any, CultureInfo.InvariantCulture, out op))
                {
                    op = 0;
                }

                decimal os;
                if (!decimal.TryParse(offerSize, NumberStyles.Any, CultureInfo.InvariantCulture, out os))
                {
                    os = 0;
                }

                RetailServiceProviderPriceVolumeQuote offerQuote = new RetailServiceProviderPriceVolumeQuote(
                    op,
                    os
                    );

                quote.Offer = offerQuote;
            }
            else
            {
                throw new RetailServiceProviderQuoteException();
            }

            return quote;
        }

        /// <summary>
        /// A rejected quote needs only the Text tag, whose value becomes the rejection reason. Any
        /// other tags are ignored.
        /// </summary>
        public static RetailServiceProviderRejectedQuote ParseRejectedRetailServiceProviderQuote(IDictionary<FixTag, FixEntry> fixEntries)
        {
            RetailServiceProviderRejectedQuote quote = new RetailServiceProviderRejectedQuote(RetailServiceProviderQuoteStatus.Rejected);

            //QuoteRejectionReason
            if (fixEntries.ContainsKey(FixTag.Text))
            {
                var quoteRejectionReason = fixEntries[FixTag.Text].Value;
                quote.QuoteRejectionReason = quoteRejectionReason;
            }
            else
            {
                throw new RetailServiceProviderQuoteException();
            }

            return quote;
        }
    }
}
