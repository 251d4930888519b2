using System;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business
{
    public class InstrumentDefinition_ClassFactory : IFixMessageClassFactory, IDisposable
    {
        #region Declare Method Structure
        /// <summary>
        /// Pairs a factory key with the delegate that builds an object for it; neither value can
        /// change after construction.
        /// </summary>
        private sealed class Call
        {
            /// <summary>
            /// The key-based CreateInstance always passes null for instrumentType; only the
            /// message-based path supplies it.
            /// </summary>
            public delegate IFixObject CallDelegate(string strPriamryKey, string instrumentType);

            public Call(string strID, CallDelegate pMethod)
            {
                m_strName = strID;
                m_pFn = pMethod;
            }

            public string Name { get { return m_strName; } }
            public CallDelegate Fn { get { return m_pFn; } }

            private CallDelegate m_pFn;
            private string m_strName = string.Empty;
        };
        #endregion

        #region declare static and constants
        private ExchangeDefinitionService m_svc;
        #endregion

        #region Method Table

        /// <summary>
        /// Both lookups scan this table from the top and stop at the first match, so the order
        /// decides the winner when an exchange has aliases for several entries, or when two entries
        /// share a key.
        /// </summary>
        private Call[] m_CreateMethod = new Call[]
        {
            new Call(InstrumentDefinitionRENVOLIO.FactoryKey,          new Call.CallDelegate(InstrumentDefinitionRENVOLIO.Create)),
            new Call(InstrumentDefinitionHS.FactoryKey,             new Call.CallDelegate(InstrumentDefinitionHS.Create)),
            new Call(InstrumentDefinitionCurrencyPair.FactoryKey,   new Call.CallDelegate(InstrumentDefinitionCurrencyPair.Create)),
            new Call(InstrumentDefinitionForex.FactoryKey,          new Call.CallDelegate(InstrumentDefinitionForex.Create)),
            new Call(InstrumentDefinitionOTC.FactoryKey,            new Call.CallDelegate(InstrumentDefinitionOTC.Create)),
            new Call(InstrumentDefinitionFuture.FactoryKey,         new Call.CallDelegate(InstrumentDefinitionFuture.Create)),
            new Call(InstrumentDefinitionSets.FactoryKey,           new Call.CallDelegate(InstrumentDefinitionSets.Create)),
            new Call(InstrumentDefinitionSetsQX.FactoryKey,          new Call.CallDelegate(InstrumentDefinitionSetsQX.Create)),
            new Call(InstrumentDefinitionRSP.FactoryKey,            new Call.CallDelegate(InstrumentDefinitionRSP.Create)),
            new Call(InstrumentDefinitionDMA.FactoryKey,            new Call.CallDelegate(InstrumentDefinitionDMA.Create)),
            new Call(InstrumentDefinitionOTCBinary.FactoryKey,      new Call.CallDelegate(InstrumentDefinitionOTC.Create)),
        };
        #endregion

        #region Factory structure etc

        /// <summary>
        /// Uses the private constructor, so the returned factory holds the exchange definition
        /// service that message-based creation needs.
        /// </summary>
        public static IFixMessageClassFactory GetFactory()
        {
            return new InstrumentDefinition_ClassFactory();
        }

        private InstrumentDefinition_ClassFactory()
        {
            m_svc = ExchangeDefinitionService.Instance(false);
        }

        public InstrumentDefinition_ClassFactory(string name)
        {
        }

        /// <summary>
        /// The finalizer only clears the service reference through the same guarded Dispose path.
        /// </summary>
        ~InstrumentDefinition_ClassFactory()
        {
            Dispose(false);
        }

        #endregion

        #region IFixMessageClassFactory Members

        /// <summary>
        /// The Symbol tag is the primary key; a message without it yields null, and that null is
        /// passed on to the create delegate.
        /// </summary>
        public string GetPrimaryKey(FixMessage message)
        {
            if (message.Exists(FixTag.Symbol))
                return message.Get(FixTag.Symbol);
            return null;
        }

        public string GetExchangeSymbol(FixMessage message)
        {
            if (message.Exists(FixTag.SymbolSfx))
                return message.Get(FixTag.SymbolSfx);
            return null;
        }

        /// <summary>
        /// Linear scan using ordinal string equality; an unknown key is logged and gives null.
        /// </summary>
        public IFixObject CreateInstance(string strPrimaryKey, string strFactoryKey)
        {
            for (int i = 0; i < m_CreateMethod.Length; i++)
            {
                Call m = m_CreateMethod[i];
                if (strFactoryKey == m.Name)
                {
                    return m.Fn(strPrimaryKey, null);
                }
            }

            Logger.LogError("FactoryName not found : " + strFactoryKey);

            return null;
        }

        public IFixObject CreateInstance(FixMessage message)
        {
            string temp;
            // A "Y" here, compared case-insensitively, marks a reload message built by
            // ForceReinsert, which must not create a new object.
            if (message.TryGet(FixTag.ResendSendTime, out temp))
            {
                if ("Y" == temp.ToUpper()) return null;
            }

            // After Dispose the service is null, so every message is refused from here on.
            if (m_svc == null) return null;

            string securityExchange;
            if (message.TryGet(FixTag.SymbolSfx, out securityExchange))
            {
                string instrumentType;
                // The instrument type is optional; its absence is not treated as an error.
                message.TryGet(FixTag.InstrumentType, out instrumentType);

                ExchangeDefinition existing = null;
                // The cached segment lookup is tried first, and the service is queried only when
                // the cache has no entry.
                SegmentToExchangeLookup.Instance.TryGetValueSafe(securityExchange, out existing);

                if(existing == null)
                {
                    existing = m_svc.GetExchangeBySegmentID(securityExchange);
                }

                // An exchange that exists but does not allow viewing instruments takes the else
                // branch and is logged as "Exchange not found".
                if (existing != null && existing.CanViewInstruments)
                {
                    for (int i = 0; i < m_CreateMethod.Length; i++)
                    {
                        Call m = m_CreateMethod[i];
                        // The first table entry whose key is an alias of this exchange builds the
                        // object, with the Symbol as primary key.
                        if (existing.HasAlias(m.Name))
                        {
                            return m.Fn(GetPrimaryKey(message), instrumentType);
                        }
                    }

                    Logger.LogError("Exchange Alias not found : " + securityExchange);
                }
                else
                {
                    Logger.LogError("Exchange not found : " + securityExchange);
                }

                return null; // stop it passing back anything
            }

            // A message without SymbolSfx is ignored without logging.
            return null;
        }

        /// <summary>
        /// Create a message to force a definition to be reloaded.
        /// Messages already marked as handled are not processed again, to avoid a recursive update loop.
        /// </summary>
        /// <param name="Message">Message the update is based on</param>
        /// <param name="obj">object to update</param>
        /// <returns>The update message, or null if no update is needed</returns>
        public FixMessage ForceReinsert(FixMessage Message, IFixObject obj)
        {
            if (obj == null) return null;
            if (Message == null) return null;

            string temp;
            // Unlike CreateInstance, this comparison is case-sensitive, so a lowercase "y" still
            // produces a reinsert message.
            if (Message.TryGet(FixTag.ResendSendTime, out temp) && "Y" == temp) return null;

            InstrumentDefinitionClass tempObj = obj as InstrumentDefinitionClass;
            if (tempObj == null) return null;

            // The reload message carries only three tags: the flag, the incoming Symbol, and the
            // suffix held by the existing object rather than the incoming message.
            FixMessage update = new FixMessage();
            update.Set(FixTag.ResendSendTime, "Y"); // mark as handled
            update.Set(FixTag.Symbol, Message.Get(FixTag.Symbol));
            update.Set(FixTag.SymbolSfx, tempObj.SymbolSfx);
            return update;
        }

        /// <summary>
        /// Returns true for an unflagged message with a newer version. A message flagged with
        /// ResendSendTime "Y" must also match the object's Symbol and SymbolSfx. Every failure is
        /// logged with all its reasons joined.
        /// </summary>
        public bool ValidateUpdateMessage(FixMessage Message, IFixObject obj)
        {
            if (obj == null)
            {
                Logger.LogError("ValidateUpdateMessage Failed because - IFixObject was null");
                return false;
            }

            if (Message == null)
            {
                Logger.LogError("ValidateUpdateMessage Failed because - FixMessage was null");
                return false;
            }

            InstrumentDefinitionClass tempObj = obj as InstrumentDefinitionClass;
            if (tempObj == null)
            {
                Logger.LogError("ValidateUpdateMessage Failed because - InstrumentDefinition was null");
                return false;
            }

            bool failed = false;
            string failReason = string.Empty;

            string symbol;
            Message.TryGet(FixTag.Symbol, out symbol);

            string securityExchange;
            Message.TryGet(FixTag.SymbolSfx, out securityExchange);

            string messageVersion;
            // The update's version travels in the EncodedDataLen tag.
            Message.TryGet(FixTag.EncodedDataLen, out messageVersion);

            if (!string.IsNullOrEmpty(messageVersion))
            {
                long mVersion;
                // A version that does not parse as a long leaves failed false, so it passes. For
                // example, with an existing nVersion of 5, "5" fails, "6" passes and "abc" passes.
                if (long.TryParse(messageVersion, out mVersion))
                {
                    if (mVersion <= tempObj.nVersion)   // if the version of the mesasge is the same or lower, fail - no update is possible
                    {
                        failReason = string.Format("The version number in the update ({0}) is earlier or the same as the existing instrument ({1})", mVersion.ToString(), tempObj.nVersion.ToString());
                        failed = true;
                    }
                }
            }
            else
            {
                failReason = "No version number was present in the update";
                failed = true;
            }

            string possDupFlag = string.Empty;
            Message.TryGet(FixTag.ResendSendTime, out possDupFlag);
            // An unflagged message with an acceptable version is accepted without comparing Symbol
            // or SymbolSfx.
            if (!failed && possDupFlag != "Y")
            {
                return true;
            }

            // check message works against this object
            if (!failed && tempObj.Symbol == symbol && tempObj.SymbolSfx == securityExchange)
            {
                return true;
            }
            else
            {
                // Also reached after a version failure, so the symbol checks still add their
                // reasons to the log text.
                if (tempObj.Symbol != symbol)
                {
                    // Reasons are joined with " and ", and each carries the object's value first
                    // and then the message's value.
                    failReason = string.Format("{0}{1}{2} ({3},{4})", failReason, string.IsNullOrEmpty(failReason) ? "" : " and ", "the Symbols do not match", tempObj.Symbol, symbol);
                    failed = true;
                }

                if(tempObj.SymbolSfx != securityExchange)
                {
                    failReason = string.Format("{0}{1}{2} ({3},{4})", failReason, string.IsNullOrEmpty(failReason) ? "" : " and ", "the SymbolSfx do not match", tempObj.SymbolSfx, securityExchange);
                    failed = true;
                }

                // For example, object Symbol ABC and a message with no version and Symbol XYZ give
                // "ValidateUpdateMessage Failed - Instrument=ABC No version number was present in
                // the update and the Symbols do not match (ABC,XYZ)".
                failReason = string.Format("ValidateUpdateMessage Failed - {0}{1}", !string.IsNullOrEmpty(tempObj.Symbol) ? string.Format("Instrument={0} ", tempObj.Symbol) : "", failReason);
                Logger.LogError(failReason);
                return false;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Makes Dispose idempotent: the second and later calls do nothing.
        /// </summary>
        private bool m_disposed;

        public void Dispose()
        {
            Dispose(true);
            // The finalizer would only repeat the work just done, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool bDispose)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                m_svc = null;
            }
        }
        #endregion
    }
}
