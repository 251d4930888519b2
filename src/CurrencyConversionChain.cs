/*
 * Ordered list of conversion legs whose rates multiply into one rate from From to To, so USD→EUR
 * followed by EUR→GBP converts USD to GBP. The product is cached, marked invalid whenever a wired
 * leg reports a new rate, and recomputed on the next read. Legs are wired to the chain only while
 * the reference-counted subscription is above zero, and Add wires late additions too. BustChain
 * unwires and empties the chain, and both events are raised through BeginInvoke so handlers run
 * apart from the caller. The list and the count are guarded by _obj.
 */
using System;
using CALRIRIX.Business.Instruments;
using System.Linq;
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    /// <summary>
    /// A list of <see cref="CurrencyConversionItem"/>s that will convert
    /// the currency of the <see cref="From"/> property into the currency
    /// of the <see cref="To"/> property.
    /// </summary>
    /// <remarks>
    /// Instances of this class should be created by a <see cref="CurrencyConverter"/>
    /// factory type class.
    /// </remarks>
    internal class CurrencyConversionChain : List<CurrencyConversionItem>
    {
        public delegate void signaldelegate();

        private readonly object _obj = new object();
        private double m_dExchangeRate = 1;
        /// <summary>
        /// Set only once every leg has had a live price update. Any leg update clears it, and so
        /// does BustChain.
        /// </summary>
        private bool m_bValidExchangeRate = false;

        private Currency _From;
        private Currency _To;
        /// <summary>
        /// Starts true, and CurrencyExchange clears it only when it caches the chain, so a chain
        /// that never reached the cache reads as busted.
        /// </summary>
        private bool _bBust = true;

        internal CurrencyConversionChain(Currency CurrencyFrom, Currency CurrencyTo)
        {
            _From = CurrencyFrom;
            _To = CurrencyTo;
        }

        /// <summary>
        /// Copies the legs but not the subscription count or event handlers, and leaves Bust true.
        /// The path search uses it to branch a partial chain without altering the original.
        /// </summary>
        internal CurrencyConversionChain(CurrencyConversionChain other)
            : base(other)
        {
            _From = other._From;
            _To = other._To;
            m_bValidExchangeRate = false;
        }

        /// <summary>
        /// Hides List.Add rather than overriding it, so calls made through a
        /// List&lt;CurrencyConversionItem&gt; reference skip this wiring. A leg added while the
        /// chain is subscribed is wired at once and reports updates like the others.
        /// </summary>
        internal void Add(CurrencyConversionItem item)
        {
            lock (_obj)
            {
                base.Add(item);
                if (m_nSubscriptionCount > 0)
                {
                    item.ExchangeRateUpdate +=ExchangeRateUpdate;
                    item.Subscribe();
                }
            }
        }

        public event signaldelegate BustEvent;
        public event signaldelegate ExchangeRateEvent;

        /// <summary>
        /// Double-checked under _obj. The product restarts at 1 and is marked valid only if every
        /// leg has been updated. Legs of 1.25 and 0.8 give 1.0 and set the flag. If any leg is
        /// still waiting, the read returns 1 and the flag stays false, so the next read tries
        /// again.
        /// </summary>
        internal double ExchangeRate
        {
            get
            {
                if (!m_bValidExchangeRate)
                {
                    lock (_obj)
                    {
                        if (!m_bValidExchangeRate)
                        {
                            m_dExchangeRate = 1; 
                            if (this.All(itm => itm.IsExchangeRateUpdated))
                            {
                                foreach (CurrencyConversionItem itm in this)
                                {
                                    m_dExchangeRate *= itm.ExchangeRate;
                                }

                                m_bValidExchangeRate = true;
                            }
                        }
                    }
                }

                return m_dExchangeRate;
            }
        }

        internal Currency From
        {
            get
            {
                return _From;
            }
        }

        internal Currency To
        {
            get
            {
                return _To;
            }
        }

        /// <summary>
        /// Besides an exact endpoint match, this is true when one leg goes straight from curFrom to
        /// curTo. It is also true when a leg starting at curFrom is followed later in the list by a
        /// leg ending at curTo, so with USD→EUR then EUR→GBP, Converts(USD, GBP) is true.
        /// CurrencyExchange uses it to find the cached chains to replace when a new direct pair
        /// appears.
        /// </summary>
        internal bool Converts(Currency curFrom, Currency curTo)
        {
            if (curFrom == From && curTo == To)
                return true;

            bool bFound = false;

            lock (_obj)
            {
                foreach (CurrencyConversionItem itm in this)
                {
                    if (bFound)
                    {
                        if (itm.ToCurrency == curTo)
                            return true;
                    }
                    else
                    {
                        if (itm.FromCurrency == curFrom && itm.ToCurrency == curTo)
                            return true;
                        if (itm.FromCurrency == curFrom)
                            bFound = true;
                    }
                }
            }
            return false;
        }

        internal bool IsValidExchangeRate
        {
            get
            {
                return m_bValidExchangeRate;
            }
        }

        /// <summary>
        /// Narrower than Converts: only the endpoints or a single leg count. This is how
        /// CurrencyExchange finds every chain that uses a removed leg.
        /// </summary>
        internal bool DirectlyConverts(Currency curFrom, Currency curTo)
        {
            if (curFrom == From && curTo == To)
                return true;

            lock (_obj)
            {
                foreach (CurrencyConversionItem itm in this)
                {
                    if (itm.FromCurrency == curFrom && itm.ToCurrency == curTo)
                        return true;
                }
            }
            return false;
        }


        public bool Bust
        {
            get
            {
                return _bBust;
            }
            internal set
            {
                _bBust = value;
            }
        }

        /// <summary>
        /// Bust is raised before the lock is taken, then every leg is unwired and unsubscribed and
        /// the list is emptied. Listeners are notified only after the lock is released, so a
        /// handler that rebuilds its chain does not run while _obj is held.
        /// </summary>
        internal void BustChain()
        {
            Bust = true;

            lock (_obj)
            {
                foreach (CurrencyConversionItem itm in this)
                {
                    itm.ExchangeRateUpdate -= ExchangeRateUpdate;
                    itm.Unsubscribe();
                }

                Clear();
                m_bValidExchangeRate = false;
            }

            if (BustEvent != null)
            {
                foreach (signaldelegate del in BustEvent.GetInvocationList())
                {
                    del.BeginInvoke(null, null);
                }
            }
        }

        private void ExchangeRateUpdate(object sender, EventArgs args)
        {
            UpdateExchangeRateCore();
        }

        /// <summary>
        /// Invalidates the cached product without taking the lock. The product itself is rebuilt
        /// only when ExchangeRate is next read.
        /// </summary>
        private void UpdateExchangeRateCore()
        {
            m_bValidExchangeRate = false;
            if (ExchangeRateEvent != null)
            {
                foreach (signaldelegate del in ExchangeRateEvent.GetInvocationList())
                {
                    del.BeginInvoke(null, null);
                }
            }
        }

        private int m_nSubscriptionCount = 0;

        /// <summary>
        /// Reference-counted: items are wired only on the first subscription, and later calls just
        /// bump the count. The count is read and changed under the same lock as Add.
        /// </summary>
        internal void Subscribe()
        {
            lock (_obj)
            {
                if (m_nSubscriptionCount == 0)
                {
                    foreach (CurrencyConversionItem itm in this)
                    {
                        itm.ExchangeRateUpdate += ExchangeRateUpdate;
                        // The chain handler is attached before the leg subscribes, because
                        // Subscribe seeds the leg rate at once and raises the leg's update event.
                        itm.Subscribe();
                    }
                }
                ++m_nSubscriptionCount;
            }
        }

        /// <summary>
        /// With all set, every leg is unwired and the count is forced to zero whatever its value.
        /// Otherwise the count drops by one, and legs are unwired only when it reaches zero. A call
        /// at zero does nothing.
        /// </summary>
        internal void Unsubscribe(bool all)
        {
            if (all)
            {
                lock (_obj)
                {
                    foreach (CurrencyConversionItem itm in this)
                    {
                        itm.ExchangeRateUpdate -= ExchangeRateUpdate;
                        itm.Unsubscribe();
                    }
                    m_nSubscriptionCount = 0;
                }
            }
            else
                lock (_obj)
                {
                    if (m_nSubscriptionCount > 0)
                    {
                        --m_nSubscriptionCount;
                        if (m_nSubscriptionCount == 0)
                        {
                            foreach (CurrencyConversionItem itm in this)
                            {
                                itm.ExchangeRateUpdate -= ExchangeRateUpdate;
                                itm.Unsubscribe();
                            }
                        }
                    }
                }
        }
    }
}
