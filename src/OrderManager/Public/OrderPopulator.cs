/*
 * Fills instrument fields into a FIX order message. Populate first writes the common symbol,
 * security, currency and exchange tags for any instrument. It then runs the extra step registered
 * for the instrument's exact runtime type: DMA and Forex share one step, while Future, HS and OTC
 * each have their own. Instruments of any other type get only the common tags, and an extra step
 * can overwrite a tag that the common step set.
 */
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.OrderManager.Public
{
    public class OrderPopulator : IDisposable
    {
        /// <summary>
        /// Maps a concrete instrument definition type to its extra populate step; the constructor
        /// fills it once.
        /// </summary>
        private Dictionary<Type, Action<FixMessage, IInstrumentDefinitionClass>> _instrumentState = new Dictionary<Type, Action<FixMessage, IInstrumentDefinitionClass>>();
        
        public OrderPopulator()
        {
            _instrumentState.Add(typeof(InstrumentDefinitionDMA), PopulateDMA);
            _instrumentState.Add(typeof(InstrumentDefinitionForex), PopulateDMA);
            _instrumentState.Add(typeof(InstrumentDefinitionFuture), PopulateFuture);
            _instrumentState.Add(typeof(InstrumentDefinitionHS), PopulateHS);
            _instrumentState.Add(typeof(InstrumentDefinitionOTC), PopulateOTC);
        }

        public void Populate(FixMessage order, in IInstrumentDefinitionClass ins)
        {
            System.Type instrumentType = ins.GetType();

            // Runs before the type-specific step, so that step's fields win: for HS instruments
            // the instrument's Currency replaces BaseCurrency.
            PopulateBase(order, ins);

            // Types are compared with ==, so a subclass of a registered type matches no entry and
            // gets only the common tags.
            foreach(KeyValuePair<Type,Action<FixMessage,IInstrumentDefinitionClass>> pair in _instrumentState)
            {
                if(pair.Key ==  instrumentType)
                {
                    pair.Value(order, ins);
                }
            }
        }

        private void PopulateBase(FixMessage order, IInstrumentDefinitionClass ins)
        {
            order.Set(FixTag.Symbol,ins.Symbol);
            order.Set(FixTag.SymbolSfx,ins.SymbolSfx);
            order.Set(FixTag.SecurityID,ins.Isin);
            order.Set(FixTag.Currency,ins.BaseCurrency);
            order.Set(FixTag.SecurityExchange,ins.SecurityExchange);
            order.Set(FixTag.SecurityType,ins.SecurityType);
            order.Set(FixTag.IDSource,ins.IDSource);

        }

        private void PopulateDMA(FixMessage order, IInstrumentDefinitionClass ins)
        {
            // ExDestination is taken from SymbolSfx only for instruments not enabled for RSP;
            // otherwise this step leaves the tag untouched.
            if (!ins.IsEnabledForRSP)
            {
                order.Set(FixTag.ExDestination, ins.SymbolSfx);
            }

        }

        private void PopulateFuture(FixMessage order, IInstrumentDefinitionClass ins)
        {
            order.Set(FixTag.StrategyDescription, ins.StrategyDescription);

        }

        private void PopulateHS(FixMessage order, IInstrumentDefinitionClass ins)
        {
            order.Set(FixTag.ExDestination, ins.SymbolSfx);
            // A null Currency writes an empty string instead of leaving the base currency in
            // place.
            order.Set(FixTag.Currency, ins.Currency == null ? "" : ins.Currency.IsoCode);
        }

        private void PopulateOTC(FixMessage order, IInstrumentDefinitionClass ins)
        {
            InstrumentDefinitionOTC def = ins as InstrumentDefinitionOTC;

            order.Set(FixTag.SecurityDesc, ins.Name);
            order.Set(FixTag.StrategyDescription, ins.StrategyDescription);
            
            // CFICode and DeliveryForm are written as empty strings for every OTC order.
            order.Set(FixTag.CFICode, string.Empty);

            order.Set(FixTag.DeliveryForm, string.Empty);

            // The checks run after the description tags are written, so a throw leaves the message
            // partly filled; a LotSize for which IsMinValue is true counts as not set.
            if (def.LotSize.IsMinValue())
            {
                throw new ArgumentException("Lot Size property not set");
            }

            if(string.IsNullOrEmpty(ins.SiteType))
            {
                throw new ArgumentException("Site Type property not set");
            }

            order.Set(FixTag.LotSize, def.LotSize.ToString());
            order.Set(FixTag.SiteType, ins.SiteType);
        }

        public void Dispose()
        {
            _instrumentState = null;
        }
    }
}
