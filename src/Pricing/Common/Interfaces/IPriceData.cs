/*
 * Base pricing contracts: price data that can be cloned and cleared, and a handler that checks,
 * removes and re-requests interest in symbols and can be disposed.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System;

namespace CALRIRIX.Business.Pricing.Common.Interfaces
{
    public interface IPriceData : ICloneable
    {
        void Clear();
    }

    public interface IPriceHandler
    {
        bool HasInterest(string symbol);
        void RemoveInterest(string symbol);
        void Rerequest(string symbol);
        void NotifyOfNeedForRerequest();
        void Dispose();
    }
}
