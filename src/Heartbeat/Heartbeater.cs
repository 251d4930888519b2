/*
 * Keeps the latest timestamp seen on a level-one price subscription to one fixed symbol, as a
 * process-wide singleton. The first read of Instance builds the object, and its constructor
 * subscribes PricingCallback for the timestamp field. Each batch of updates then goes through
 * ProcessPrices, which leaves LatestTimeStamp at the batch's last timestamp. Dispose, or
 * DisposeInstance, removes the interest and disposes the handler, and the disposed flag turns
 * later calls into no-ops.
 */
using System;
using System.Collections.Generic;

using CALRIRIX.Business.Pricing.L1;

namespace CALRIRIX.Business.Heartbeat
{
    public class Heartbeater : IDisposable
    {
        private PriceHandlerL1 priceHandlerL1;
        #region fields
        /// <summary>
        /// Only the timestamp field is requested; the constructor turns each entry into a tag by
        /// its integer value.
        /// </summary>
        private readonly global::Pricing.Fields[] fields = new global::Pricing.Fields[] {
            global::Pricing.Fields.timestamp
        };

        private readonly String symbol = "HB.U.HEARTBEAT.IP";
        #endregion fields


        #region event handlers




        private void PricingCallback(List<PriceUpdateL1> prices)
        {
            ProcessPrices(prices);
        }

        private void ProcessPrices(List<PriceUpdateL1> prices)
        {
            // A null or empty batch leaves LatestTimeStamp unchanged.
            if (prices != null && prices.Count > 0)
            {
                if (prices.Count == 1)
                {

                    LatestTimeStamp = prices[0].L1.Timestamp;
                }
                else
                {
                    // Takes the first entry, drops it and recurses, so the value ends at the last
                    // (newest) entry's timestamp: three updates set it from [0], then [1], then
                    // [2]. The caller's list is left with one element.
                    LatestTimeStamp = prices[0].L1.Timestamp;
                    prices.RemoveAt(0);
                    ProcessPrices(prices);  // recursive call
                }
            }
        }

        #endregion event handlers


        #region Properties

        private object arrrLock = new object();
        private long latestTimeStamp;
        /// <summary>
        /// Writes happen under arrrLock; reads take no lock.
        /// </summary>
        public long LatestTimeStamp {get{return latestTimeStamp;} set{lock (arrrLock){latestTimeStamp = value;}}}

        #endregion Properties


        #region singleton_framework


        private static readonly object singletonPadlock = new object();
        private static Heartbeater instance = null;
        public static Heartbeater Instance
        {
            get
            {
                // The lock means concurrent first callers still create only one instance.
                lock (singletonPadlock)
                {
                    if (instance == null)
                    {
                        instance = new Heartbeater();
                    }
                    return instance;
                }
            }
        }
        #endregion singleton_framework
        private Heartbeater()
        {
            priceHandlerL1 = new PriceHandlerL1(new CALRIRIX.Business.Pricing.L1PriceUpdateDelegate(this.PricingCallback));
            // Each Pricing.Fields value is cast to int and then to FidTag, so the two enums must
            // share numeric values.
            priceHandlerL1.AddInterest(symbol, "POS", Array.ConvertAll(fields, f => (CALRIRIX.GeneralFunctionLibrary.Fid.FidTag)(int)f));
        }
        public static void DisposeInstance()
        {
            lock (singletonPadlock)
            {
                if (instance != null)
                    instance.Dispose();

            }
        }
        #region IMPLEMENT_IDISPOSABLE

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The interest is removed before the handler is disposed.
                if (priceHandlerL1 != null)
                {
                    priceHandlerL1.RemoveInterest(symbol);
                    priceHandlerL1.Dispose();

                }
                this.disposed = true;
            }
        }
        #endregion IMPLEMENT_IDISPOSABLE

    }
}
