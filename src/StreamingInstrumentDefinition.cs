/*
 * Provides three concrete instrument kinds on top of InstrumentDefinitionClass: a currency pair,
 * an equity, and a DMA instrument that derives from the equity. The currency pair and DMA types
 * pair a static Create method with a static FactoryKey string, which the base GetFactoryKey reads
 * through reflection. The equity tracks tick numerator and denominator from both FIX tags and
 * "L2_" names and caches a tick matrix built from them. When SOR_Value names a different
 * instrument, the equity uses that instrument's tick matrix instead, and its prices keep two fixed
 * decimals unless overridden.
 */
using System;
using System.Collections.Concurrent;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.TickMatricies.Core;

namespace CALRIRIX.Business
{
    public class InstrumentDefinitionCurrencyPair : InstrumentDefinitionClass
    {
        /// <summary>
        /// instrumentType is not used, and the first argument is stored as the symbol.
        /// </summary>
        internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionCurrencyPair(strSymbolSfx);
        }

        public static string FactoryKey
        {
            get { return "CUR"; }
        }

        /// <summary>
        /// Protected, so outside code obtains instances through Create.
        /// </summary>
        protected InstrumentDefinitionCurrencyPair(string strSymbol)
            : base(strSymbol)
        { }
        public override InstrumentDefinitionType Type
        {
            get { return InstrumentDefinitionType.CurrencyPair; }
        }
    }

    public class InstrumentDefinitionDMA : InstrumentDefinitionEquity
    {
        internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionDMA(strSymbolSfx);
        }

        public static string FactoryKey
        {
            get { return "INTERNATIONAL"; }
        }

        /// <summary>
        /// Adds only its factory key; tick handling, decimals and the Share type are inherited from
        /// the equity.
        /// </summary>
        protected InstrumentDefinitionDMA(string strSymbol)
            : base(strSymbol)
        { }
    }

    public class InstrumentDefinitionEquity : InstrumentDefinitionClass
    {
        #region Local ITickMatrix field
        /// <summary>
        /// Cache built lazily from Numerator and Denominator and cleared whenever either tick tag
        /// arrives, even with an unchanged value.
        /// </summary>
        private ITickMatrix _LocalTick = null;
        #endregion  

        #region Constructors
        public InstrumentDefinitionEquity(string strSymbol)
                : base(strSymbol)
        { }
        #endregion

        #region Object overrides
        public override string ShortName
        {
            // Name followed by DisplaySymbol in parentheses.
            get { return Name + " (" + DisplaySymbol + ")"; }
        }
        #endregion

        #region IInstrumentPreferences Members
        public override InstrumentDefinitionType Type
        {
            get { return InstrumentDefinitionType.Share; }
        }
        #endregion

        #region Process
        protected override bool ProcessTag(FixTag tag, string strValue)
        {

            switch (tag)
            {
                case FixTag.TICK_Numerator:
                case FixTag.TICK_Denominator:              
                    // Clearing happens before SetField, so the next TickMatrix read rebuilds the
                    // matrix from the current numerator and denominator.
                    _LocalTick = null;
                    
                    if (SetField(tag, strValue))
                    {
                        if (tag == FixTag.TICK_Numerator)
                            Numerator = strValue.ConvertTo<decimal>(decimal.Zero);
                        else
                            Denominator = strValue.ConvertTo<decimal>(decimal.Zero);
                        _update.Add(tag);
                    };
                    break;
                default:
                    return base.ProcessTag(tag, strValue);
            }
            return true;
        }

        /// <summary>
        /// Handles any non-fix tags
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="strValue"></param>
        protected override bool ProcessTag(string tag, string strValue)
        {
            switch (tag)
            {
                case "L2_TickNumerator":
                 
                    _LocalTick = null;

                    if (SetField(FixTag.TICK_Numerator, strValue))
                    {
                        Numerator = strValue.ConvertTo<decimal>(decimal.Zero);
                        _update.Add(FixTag.TICK_Numerator);
                    }
                    break;

                case "L2_TickDenominator":
                    _LocalTick = null;

                    if (SetField(FixTag.TICK_Denominator, strValue))
                    {
                        Denominator = strValue.ConvertTo<decimal>(decimal.Zero);
                        _update.Add(FixTag.TICK_Denominator);
                    }
                break;
                default:
                    return base.ProcessTag(tag, strValue);
            }
            return true;
        }
        #endregion

        #region Tick size
        public override ITickMatrix TickMatrix
        {
            get
            {
                // A different instrument named by SOR_Value supplies the matrix when the service
                // finds it. Otherwise the local numerator/denominator matrix is used, and if that
                // cannot be built, the base matrix is used.
                if (!string.IsNullOrEmpty(SOR_Value))
                {
                    //Cannot hybrid with a hybrid - or the hybrid is the SOR value!
                    if (string.Compare(Symbol, SOR_Value) != 0)
                    {
                        var service = InstrumentDefinitionService.Instance;
                        InstrumentDefinitionClass arb;
                        if (service.GetInstrument(SOR_Value, out arb))
                        {
                            return arb.TickMatrix;
                        }
                    }
                }
                if (_LocalTick == null)
                {
                    _LocalTick = TickMatricies.Core.TickMatrixFactory.GetEquityMatrix(Numerator, Denominator);
                }
                if (_LocalTick == null)
                {
                    return base.TickMatrix;
                }
                else
                    return _LocalTick;
            }
        }
        protected override int MinDecimalPlaces(double price, bool bOverride)
        {
            // Without the override, prices always show at least two decimals, for example
            // "0.00########" with a maximum of 10.
            if (!bOverride)
            {
                return 2;  //Equity should always mean 2 decimals
            }

            return base.MinDecimalPlaces(price, bOverride);
        }
        #endregion
    }
}
