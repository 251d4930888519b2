/*
 * Builds instrument handlers from incoming messages of type T. Subclasses supply the message
 * accessors, and CreateInstance uses them: it drops inactive messages, resolves an exchange from
 * the message's exchange symbol, then picks the first registered creator whose key is an alias of
 * that exchange. Exchange lookup tries the shared SegmentToExchangeLookup first and falls back to
 * the exchange definition service. When no usable exchange is found, the creator stored under
 * "TEST" is used; it also receives the segment, SOR and exchange services held by this instance.
 */
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Collections.Specialized;

namespace CALRIRIX.Business.InstrumentDefinition
{
    public abstract class InstrumentDefinition_FactoryBase<T> : IInstrumentFactory<T>, IDisposable
    {
        /// <summary>
        /// Shared by every closed generic type and keyed by each handler's FactoryKey; being
        /// ordered makes CreateInstance test keys in exactly this insertion order, so an exchange
        /// that aliases several keys gets the earliest one listed.
        /// </summary>
        public static readonly OrderedDictionary _dicOfInstrumentCreator = new OrderedDictionary()
        {
            { InstrumentDefinitionRENVOLIO.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionRENVOLIO.Create) },
            { InstrumentDefinitionHS.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionHS.Create) },
            { InstrumentDefinitionCurrencyPair.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionCurrencyPair.Create) },
            { InstrumentDefinitionForex.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionForex.Create) },
            { InstrumentDefinitionOTC.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionOTC.Create) },
            { InstrumentDefinitionFuture.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionFuture.Create) },
            { InstrumentDefinitionSets.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionSets.Create) },
            { InstrumentDefinitionSetsQX.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionSetsQX.Create) },
            { InstrumentDefinitionRSP.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionRSP.Create) },
            { InstrumentDefinitionDMA.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionDMA.Create) },
            { InstrumentDefinitionOTCBinary.FactoryKey, new Func<string, string, IInstrumentHandler>(InstrumentDefinitionOTCBinary.Create) },
            { InstrumentTypes.InstrumentDefinitionTEST.FactoryKey, new Func<string, ISegmentLookup, ISorLookup, IExchangeDefinitionService, IInstrumentHandler>(InstrumentTypes.InstrumentDefinitionTEST.Create) },
        };

        /// <summary>
        /// Passed to the four-argument creator and used as the fallback in GetExchange; Dispose
        /// sets it to null.
        /// </summary>
        protected IExchangeDefinitionService m_svc;
        private ISorLookup _sorLookup;
        private ISegmentLookup _segmentLookup;
        private bool m_disposed = false;

        /// <summary>
        /// Leaves _sorLookup and _segmentLookup null, so a TEST creator reached through this
        /// constructor receives null lookups.
        /// </summary>
        protected InstrumentDefinition_FactoryBase()
        {
            m_svc = ExchangeDefinitionService.Instance(false);
        }

        protected InstrumentDefinition_FactoryBase(IExchangeDefinitionService exchangeDefinitionService, ISorLookup sorLookup, ISegmentLookup segmentLookup)
        {
            this.m_svc = exchangeDefinitionService;
            this._sorLookup = sorLookup;
            this._segmentLookup = segmentLookup;
        }

        public abstract bool IsInstrumentActive(T msg);
        public abstract string GetPrimaryKey(T message);
        public abstract string GetExchangeSymbol(T message);
        public abstract string GetInstrumentType(T message);
        public abstract bool IsInstrumentRemove(T message);
        public abstract bool ValidateUpdateMessage(T Message, IInstrumentHandler obj);

        /// <summary>
        /// Returns null for inactive messages, an empty exchange symbol, or an exchange with no
        /// matching alias; otherwise returns whatever the chosen creator returns.
        /// </summary>
        public IInstrumentHandler CreateInstance(T message)
        {
            if (!IsInstrumentActive(message))
                return null;

            var currenyPair = GetExchangeSymbol(message);
            if (string.IsNullOrEmpty(currenyPair))
            {
                return null;
            }
            var Exchange = GetExchange(currenyPair);
            // The else branch runs both when no exchange is found and when the exchange has
            // CanViewInstruments false; both cases log "Exchange not found".
            if (Exchange != null && Exchange.CanViewInstruments)
            {
                foreach (string k in _dicOfInstrumentCreator.Keys)
                {
                    // wenn der ExchangeMappping die Exchange aufgfurt und der Key des instrumenttypes....
                    if (Exchange.HasAlias(k))
                    {
                        // Creators in the loop are two-string delegates, except the four-argument
                        // TEST creator, for which the `as` cast yields null.
                        Func<string, string, IInstrumentHandler> f = _dicOfInstrumentCreator[k] as Func<string, string, IInstrumentHandler>;
                        if (f == null)
                        {
                            Func<string, ISegmentLookup, ISorLookup, IExchangeDefinitionService, IInstrumentHandler> tf = _dicOfInstrumentCreator[k] as Func<string, ISegmentLookup, ISorLookup, IExchangeDefinitionService, IInstrumentHandler>;
                            // Only the primary key is passed here; the instrument type from the
                            // message is not used by this creator.
                            return tf.Invoke(GetPrimaryKey(message), _segmentLookup, _sorLookup, m_svc);
                        }
                        // Two-string creators get the primary key and the instrument type, both
                        // read again from the message.
                        return f.Invoke(GetPrimaryKey(message), GetInstrumentType(message));
                    }
                }
                // Reached only when the loop finds no alias, after which the method returns null.
                Logger.LogError("Exchange Alias not found : " + currenyPair);
            }
            else
            {
                Logger.LogError("Exchange not found : " + currenyPair);
                Func<string, ISegmentLookup, ISorLookup, IExchangeDefinitionService, IInstrumentHandler> ff = _dicOfInstrumentCreator["TEST"] as Func<string, ISegmentLookup, ISorLookup, IExchangeDefinitionService, IInstrumentHandler>;
                // Indexing by "TEST" assumes that key holds a four-argument delegate; any other
                // stored type makes the cast yield null.
                return ff.Invoke(GetPrimaryKey(message), _segmentLookup, _sorLookup, m_svc);
            }
            return null;
        }


        /// <summary>
        /// The segment lookup result wins when it is non-null; for example, a suffix found in
        /// SegmentToExchangeLookup never reaches m_svc.
        /// </summary>
        protected ExchangeDefinition GetExchange(string strSymbolSfx)
        {
            SegmentToExchangeLookup.Instance.TryGetValueSafe(strSymbolSfx, out ExchangeDefinition exchange);

            if (exchange == null)
            {
                exchange = m_svc.GetExchangeBySegmentID(strSymbolSfx);
            }

            return exchange;
        }

        #region IDisposable
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool bDispose)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!this.m_disposed)
            {
                this.m_disposed = true;
                this.m_svc = null;
            }
        }
        #endregion
    }
}
