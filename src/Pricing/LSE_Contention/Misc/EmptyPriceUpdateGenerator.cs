/*
 * Builds a level-1 FidMessage for one symbol with prices, volumes and related fields set to zero
 * strings, which is used to blank a symbol's level-1 data. Each call creates a fresh message, so a
 * message returned earlier is not changed by a later call.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System;

namespace CALRIRIX.Business.Pricing.LSE_Contention.Misc
{
    internal class EmptyPriceUpdateGenerator
    {
        private FidMessage _emptyPriceUpdate;

        internal FidMessage GetEmptyL1UpdateMsg(string symbol)
        {
            _emptyPriceUpdate = new FidMessage();
            _emptyPriceUpdate.Set(FidTag.mtyp, "lev1");
            _emptyPriceUpdate.Set(FidTag.epic, symbol);
            _emptyPriceUpdate.Set(FidTag.bavl, "0");
            _emptyPriceUpdate.Set(FidTag.bbvl, "0");
            _emptyPriceUpdate.Set(FidTag.bhpx, "0");
            _emptyPriceUpdate.Set(FidTag.bbid, "0");
            _emptyPriceUpdate.Set(FidTag.cprc, "0");
            _emptyPriceUpdate.Set(FidTag.adcl, "0");
            _emptyPriceUpdate.Set(FidTag.xauc, "0");
            _emptyPriceUpdate.Set(FidTag.ntch, "0");
            _emptyPriceUpdate.Set(FidTag.mkts, "11");
            _emptyPriceUpdate.Set(FidTag.matp, "0.0");
            _emptyPriceUpdate.Set(FidTag.midp, "0");
            _emptyPriceUpdate.Set(FidTag.oprc, "0");
            _emptyPriceUpdate.Set(FidTag.suvl, "0.0");
            _emptyPriceUpdate.Set(FidTag.ttvl, "0");
            _emptyPriceUpdate.Set(FidTag.shgh, "0");
            _emptyPriceUpdate.Set(FidTag.hlow, "0");
            // tist carries the local time as a short time string rather than a fixed value.
            _emptyPriceUpdate.Set(FidTag.tist, DateTime.Now.ToShortTimeString());
            _emptyPriceUpdate.Set(FidTag.hvol, "0");
            _emptyPriceUpdate.Set(FidTag.vwap, "0");
            _emptyPriceUpdate.Set(FidTag.ltde, "0");
            _emptyPriceUpdate.Set(FidTag.iavl, "0.0");
            return _emptyPriceUpdate;
        }
    }
}
