/*
 * Defines a foreign-exchange instrument whose display name is its symbol and whose ISIN and
 * country are null. Tick-denominator updates arrive either as a FixTag enum value or as the tag's
 * string name. Both paths store the value in Denominator, record the tag in _update and clear the
 * cached tick matrix. TickMatrix then rebuilds the matrix lazily from the denominator, using a
 * metals variant when the symbol suffix is "MET". Price formats are built purely from the
 * decimal-place count for the price.
 */
using System;
using CALRIRIX.Business.TickMatricies;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.Protobuf.Models;
namespace CALRIRIX.Business

{

    public class InstrumentDefinitionForex : InstrumentDefinitionClass
    {

        /// <summary>
        /// Compared against SymbolSfx in TickMatrix to choose the metals forex matrix.
        /// </summary>
        public const string MetalsIdentifier = "MET";

        /// <summary>
        /// instrumentType is ignored, and the suffix argument becomes the instrument's symbol
        /// through the constructor.
        /// </summary>
        protected internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionForex(strSymbolSfx);
        }

        public static string FactoryKey

        {

            get { return "FOREX"; }

        }

        /// <summary>
        /// Cached matrix for TickMatrix; null means it is rebuilt on the next read.
        /// </summary>
        private ITickMatrix _LocalTick = null;
        public InstrumentDefinitionForex(string strSymbol)
            : base(strSymbol)
        {

        }

        public override string Name
        {
            get
            {
                return Symbol;
            }
        }

        public override string DisplayIsin
        {
            get
            {
                // FX is not known by Isin. So there is no sense to display dummy values
                return null;
            }
        }

        public override string Country
        {
            get
            {
                // FX is not known by Country. Return null no sense display values.
                return null;
            }
        }

        public override InstrumentDefinitionType Type
        {

            get { return InstrumentDefinitionType.Forex; }

        }

        public override string ShortName
        {

            // For example, Name "EURUSD" with suffix "FX" gives "EURUSD (FX)".
            get { return Name + " (" + SymbolSfx + ")"; }

        }

        protected override bool ProcessTag(FixTag tag, string strValue)
        {

            switch (tag)
            {
                case FixTag.L2_TickDenominator:
                    // The cache is cleared before SetField, so it is reset even when SetField
                    // returns false.
                    _LocalTick = null;
                    if (SetField(tag, strValue))
                    {
                        // decimal.Zero is the fallback passed to ConvertTo, and a zero Denominator
                        // makes TickMatrix use the base matrix.
                        Denominator = strValue.ConvertTo(decimal.Zero);
                        _update.Add(tag);
                    }
                    break;
                default:
                    return base.ProcessTag(tag, strValue);
            }

            // True means this class handled the tag, whether or not SetField accepted the value.
            return true;
        }


        /// <summary>
        /// Same handling as the FixTag overload, for tags identified by name.
        /// </summary>
        protected override bool ProcessTag(string tag, string strValue)
        {

            switch (tag)
            {
                case "L2_TickDenominator":
                    _LocalTick = null;
                    if (SetField(FixTag.L2_TickDenominator, strValue))
                    {
                        Denominator = strValue.ConvertTo(decimal.Zero);
                        _update.Add(FixTag.L2_TickDenominator);
                    }
                    break;
                default:
                    return base.ProcessTag(tag, strValue);
            }

            return true;
        }

        public override ITickMatrix TickMatrix
        {

            get
            {

                if (_LocalTick is null)
                {

                    // A zero denominator leaves the cache null, so this check runs again on every
                    // read until a denominator arrives.
                    if (Denominator != 0.0m)

                    {
                        // A null suffix is treated as non-metals; the error is logged on every
                        // rebuild.
                        bool isMetals = SymbolSfx != null && SymbolSfx == MetalsIdentifier;
                        if (SymbolSfx== null)
                        {
                            Logger.LogError("InstrumentDefinition.SymbolSfx is null - Can't check for Metals NWFX ");
                        }
                        _LocalTick = TickMatrixFactory.GetForexMatrix(Denominator, isMetals);
                    }
                }

                if (_LocalTick is null) return base.TickMatrix;

                return _LocalTick;
            }

            
        }

        /// <summary>
        /// maxDecimals and bOverride are not used; a DecimalPlaces result of 3 gives "0.000", and 0
        /// or less gives "0".
        /// </summary>
        public override string PriceFormatSpecifier(double price, int maxDecimals, bool bOverride)
        {
            var formatSpecifier = "0";

            var iDecimalPlaces = DecimalPlaces(price);

            if (iDecimalPlaces > 0)
            {

                formatSpecifier += ".";
                while (iDecimalPlaces > 0)
                {
                    formatSpecifier += "0";
                    iDecimalPlaces--;
                }
            }

            return formatSpecifier;
        }



    }

}
