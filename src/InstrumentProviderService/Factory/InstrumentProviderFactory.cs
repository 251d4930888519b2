/*
 * Builds an instrument provider from a legacy database service by looking up a static creator
 * function for the requested provider kind. The creator table is filled on first use and then
 * reused. Any null or unrecognised kind falls back to the default kind, which starts as the
 * DB-plus-REST adapter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.InstrumentProviderService.Providers;

namespace CALRIRIX.Business.InstrumentProviderService.Factory{

    public class InstrumentProviderFactory : IInstrumentProviderFactory
    {
        public enum InstrumentProviderType
        {
            DbProvider, 
            DbRestAdapterProvider,
            OnDemandProvider
        }


        private Dictionary<InstrumentProviderType, Func<IMainInstrumentLegacy, IInstrumentProvider>> _creatorMethods;

        private Dictionary<InstrumentProviderType, Func<IMainInstrumentLegacy, IInstrumentProvider>> CreatorMethods
        {
            get
            {
                // The table is filled on the first read of this property, and every later read
                // returns the same dictionary.
                return _creatorMethods ?? (_creatorMethods =
                    new Dictionary<InstrumentProviderType, Func<IMainInstrumentLegacy, IInstrumentProvider>>
                    {
                        { InstrumentProviderType.DbProvider, DbProvider.Creator}, 
                        { InstrumentProviderType.DbRestAdapterProvider, DbRestAdapterProvider.Creator}, 
                        { InstrumentProviderType.OnDemandProvider, OnDemandProvider.Creator}, 
                    });
            }
        }


        /// <summary>
        /// Used whenever CreateInstance gets no usable kind, so it must remain a key of the creator
        /// table or GetInstance will throw.
        /// </summary>
        private InstrumentProviderType _default = InstrumentProviderType.DbRestAdapterProvider;

        private InstrumentProviderType Default
        {
            get => _default;
            set => _default = value;
        }

        private IInstrumentProvider GetInstance(InstrumentProviderType type, IMainInstrumentLegacy dbService)
        {
            // The indexer throws KeyNotFoundException for a kind missing from the table, unlike
            // the TryGetValue path in CreateInstance.
            var createInstanceMethod = CreatorMethods[type];
            return createInstanceMethod(dbService);
        }

        public IInstrumentProvider CreateInstance([Optional] InstrumentProviderType? type, IMainInstrumentLegacy dbService)
        {
            Func<IMainInstrumentLegacy, IInstrumentProvider> createInstanceMethod;
            // Both a null kind and a value outside the table, such as an integer cast to the enum,
            // take the default path instead of throwing.
            if (type == null || !CreatorMethods.TryGetValue(type.Value, out createInstanceMethod))
            {
                return GetInstance(Default, dbService);
            }
            return createInstanceMethod(dbService);
        }
    }
}
