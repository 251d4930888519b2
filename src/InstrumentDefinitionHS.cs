/*
 * Defines a HedgeStreet instrument that takes a fixed tick matrix from
 * TickMatrixFactory.GetHSMatrix and caches it after the first read. When the base class holds no
 * currency, the Currency getter logs an error and returns the USD mapping on each read, without
 * storing it.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.TickMatricies;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{

    public class InstrumentDefinitionHS : InstrumentDefinitionClass
    {

        /// <summary>
        /// instrumentType is ignored, and the suffix argument becomes the symbol.
        /// </summary>
        internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionHS(strSymbolSfx);
        }

        public static string FactoryKey

        {

            get { return "HS"; }

        }

        private ITickMatrix _LocalTick = null;

        public InstrumentDefinitionHS(string strSymbol) 
            : base(strSymbol)
        {
        }

        public override InstrumentDefinitionType Type => InstrumentDefinitionType.HedgeStreet;

        public override Currency Currency
        {
            get
            {
                if (base.Currency != null)
                {
                    return base.Currency;
                }
                else
                {
                    Logger.LogError($"no currency on HS instrument assuming USD");
                    return CurrencyMappingFactory.Instance.GetCurrency("USD");
                }
            }
            // Writes go to the base class, so a currency set here replaces the USD fallback.
            set => base.Currency = value;
        }


        public override ITickMatrix TickMatrix
        {
            get
            {
                if (_LocalTick is null)
                {
                    _LocalTick = TickMatrixFactory.GetHSMatrix();
                }

                // If the factory returns null, the base matrix is used and the factory is asked
                // again on the next read.
                if (_LocalTick is null) return base.TickMatrix;

                return _LocalTick;
            }
        }
    }
}
