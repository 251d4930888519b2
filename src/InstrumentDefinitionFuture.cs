/*
 * Defines a futures instrument whose prices may be written in tick notation, where the digits
 * after the point count ticks rather than decimal fractions. Protobuf and FIX messages are first
 * mapped onto this instance by future-specific mappers and then handed to base processing. Tick
 * numerator and denominator tags update those fields and clear both the cached tick matrix and the
 * cached price format. The futures matrix supplies a Radix and a digit count, which drive
 * conversion between tick notation and true decimals. Conversion is skipped when the radix is a
 * power of ten.
 */
using System;
using CALRIRIX.Business.TickMatricies;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Protobuf.Models;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary;
using System.Data.SQLite;

namespace CALRIRIX.Business
{

    public class InstrumentDefinitionFuture : InstrumentDefinitionClass
    {



        /// <summary>
        /// Digit count that matches _priceFormat; it is meaningful only while _priceFormat is
        /// non-null.
        /// </summary>
        private int _decimalPlaces;

        private ITickMatrix _localTick;

        /// <summary>
        /// Null means UpdatePriceFormat recomputes both this field and _decimalPlaces from
        /// Denominator.
        /// </summary>
        private string _priceFormat;
        private string _RICCodeFutures;

        private string _RICCodeMultileg;

        /// <summary>
        /// Protected, so instances are built through Create, which passes the suffix argument as
        /// the symbol.
        /// </summary>
        protected InstrumentDefinitionFuture(string strSymbol)
            : base(strSymbol)
        {
        }

        internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionFuture(strSymbolSfx);
        }

        public static string FactoryKey
        {
            get { return "FUTURE"; }
        }

        public string RICCodeFutures { get => _RICCodeFutures; set => _RICCodeFutures = value; }

        public string RICCodeMultileg { get => _RICCodeMultileg; set => _RICCodeMultileg = value; }

        public override InstrumentDefinitionClass AltInstrument
        {
            get
            {
                // When the ISIN text equals the symbol, ignoring case, the instrument acts as its
                // own alternate.
                if (Isin != null && Isin.Equals(Symbol, StringComparison.OrdinalIgnoreCase))
                    return this;
                return base.AltInstrument;
            }
        }

        public override string Name
        {
            get { return Symbol; }
        }


        public override InstrumentDefinitionType Type
        {
            get { return InstrumentDefinitionType.Future; }
        }


        public override string ShortName
        {
            get { return Name; }
        }

        public override string DisplayIsin
        {
            get
            {
                // Futures is not known by Isin. So there is no sense to display dummy values
                return null;
            }
        }

        public override ITickMatrix TickMatrix
        {
            get
            {
                if (_localTick == null)
                {
                    // Unlike forex, the matrix is built even when Numerator or Denominator is
                    // zero.
                    _localTick = TickMatrixFactory.GetFuturesMatrix(Numerator, Denominator);
                }

                return _localTick;
            }
        }

        public override IUpdate Process(Instrument message)
        {
            // The future-specific mapping writes into this instance before base processing runs.
            MapperProbuf.MapFuture(message, this);
            return base.Process(message);
        }

        public override IUpdate Process(FixMessage message)
        {
            FixMsgMapper.MapFuture(message, this);

            return base.Process(message);
        }

        protected override bool ProcessTag(FixTag tag, string strValue)
        {

            switch (tag)
            {
                // Both tags share one path, and the tag itself decides which field receives the
                // value.
                case FixTag.L2_TickNumerator:
                case FixTag.L2_TickDenominator:
                    // Both caches depend on the tick fields, so they are cleared before SetField
                    // whether or not it accepts the value.
                    _localTick = null;
                    _priceFormat = null;
                    if (SetField(tag, strValue))
                    {
                        if (tag == FixTag.L2_TickNumerator)
                            Numerator = strValue.ConvertTo(decimal.Zero);
                        else
                            Denominator = strValue.ConvertTo(decimal.Zero);
                        _update.Add(tag);
                    }

                    break;
                default:
                    return base.ProcessTag(tag, strValue);
            }

            return true;
        }



        protected override bool ProcessTag(string tag, string strValue)
        {

            switch (tag)
            {
                case "L2_TickNumerator":
                    _localTick = null;
                    _priceFormat = null;
                    if (SetField(FixTag.L2_TickNumerator, strValue))
                    {
                        Numerator = strValue.ConvertTo(decimal.Zero);
                        _update.Add(FixTag.L2_TickNumerator);
                    }
                    break;
                case "L2_TickDenominator":
                    _localTick = null;
                    _priceFormat = null;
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



        /// <summary>
        /// Converts tick notation to a decimal. For example, with Radix 32 and 2 digits, 101.16
        /// splits into 101 and 0.16. The fraction is inflated by 100 to 16, and 16/32 gives 0.5, so
        /// the result is 101.5. A zero value or a power-of-ten radix is returned unchanged. Any
        /// exception, including failures of the matrix lookups, is logged and the input is returned
        /// as a decimal.
        /// </summary>
        public override decimal ConvertPriceToDecimal(double value)
        {
            //This function gets passed a double from the loaders.(From InsDef). These double values look decimalesqe, but in Futures lands, are not.
            
                try
                {
                    if (DoesThisInstrumentHaveDecimalBase(value) == false)
                    {
                        if (Math.Abs(value - 0) >
                            double.Epsilon)
                        {

                            decimal wholeNumber =
                                Math.Truncate(
                                    value.ToDecimal()); //Split the number into a number we ouput with a .0 extension. 
                            decimal decimalPart = value.ToDecimal() - wholeNumber; //isolate the part we want to inflate.

                            // GetNumDPs returns an int, which is widened here so it can be passed
                            // to Math.Pow.
                            double numDPs = GetNumDPs(); //get the number of DPs as a double.

                            decimal inflation = Math.Pow(10, numDPs)
                                .ToDecimal(); //This line calculates how we convert the number to a nice integeresqe looking value.

                            decimal inflatedValue = decimalPart * inflation; //Up the decimal part so it looks nice.
                            decimal tickDecimal =
                                inflatedValue / GetFuturesTickMax();
                            decimal combined = wholeNumber +
                                               tickDecimal;
                            return combined; //send it back.
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogCritical(this.Type + ": couldn't convert value " + value + "for ConvertPriceToDecimal (ex: " + e.Message + ")");
                    return value.ToDecimal(); //just spit it  back it's not likely a big deal.
                }




            return value.ToDecimal();


        }

        /// <summary>
        /// The cached format derived from Denominator takes priority, and the base format is used
        /// only if UpdatePriceFormat left it null.
        /// </summary>
        public override string PriceFormatSpecifier(double price, int maxDecimals, bool bOverride)
        {
            UpdatePriceFormat();
            if (_priceFormat != null)
                return _priceFormat;
            return base.PriceFormatSpecifier(price, maxDecimals, bOverride);
        }

        public override int DecimalPlaces(double price)
        {
            UpdatePriceFormat();
            if (_priceFormat != null)
                return _decimalPlaces;
            return base.DecimalPlaces(price);
        }

        /// <summary>
        /// Gets the futures tick max.
        /// </summary>
        private decimal GetFuturesTickMax()
        {

            // The as-cast yields null for a non-futures matrix; every caller of this method wraps
            // the call in try/catch.
            TickMatrixFuture tickets = TickMatrix as TickMatrixFuture;
            return tickets.Radix;


        }


        /// <summary>
        /// Gets the num d ps.
        /// </summary>
        private int GetNumDPs()
        {
            // Falls back to 0 when the matrix is not a futures matrix or its DecimalPlaces call
            // throws.
            int retVal=0;
            TickMatrixFuture matrixData = TickMatrix as TickMatrixFuture;
            if (matrixData!=null)
            {
                try
                {
                    retVal = matrixData.DecimalPlaces(0);
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message,e);
                   
                }
            }

            return retVal;
        }



        /// <summary>
        /// Inverse of ConvertPriceToDecimal. For example, with Radix 32 and 2 digits, 101.5 splits
        /// into 101 and .5, and .5×32 gives 16, so the result is 101.16. Similarly, 101.03125 gives
        /// a tick count of 1, which is padded to "01" and yields 101.01. Convert.ToInt64 rounds the
        /// tick count to the nearest integer.
        /// </summary>
        public virtual double ConvertPriceFromDecimal(double value)
        {

                try
                {
                    if (DoesThisInstrumentHaveDecimalBase(value) == false)
                    {
                        if (Math.Abs(value - 0) > double.Epsilon)
                        {
                            string TempNum = value.ToString();
                            int intPos = TempNum.IndexOf(".");
                            double leftNum = Convert.ToInt64(TempNum.Substring(0, intPos));
                            decimal rightNum = Convert.ToDecimal(TempNum.Substring(intPos, TempNum.Length - intPos));
                            string sr = Convert.ToString(Convert.ToInt64(rightNum * GetFuturesTickMax()));
                            // Left-pads the tick count to the digit width so that one tick reads
                            // as .01, not .1.
                            while (sr.Length < GetNumDPs()) { sr = sr.Insert(0, "0"); }
                            return Convert.ToDouble(leftNum.ToString() + "." + sr.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogCritical(this.Type + ": couldn't convert value " + value + "for ConvertPriceToDecimal (ex: " + e.Message + ")");
                    return value;
                }

            return value;

        }


        /// <summary>
        /// True when the radix is an exact power of ten. For example, Radix 100 gives log10 = 2, so
        /// the result is true, while Radix 32 gives about 1.505, so it is false. value is used only
        /// in the log message, and any exception yields false.
        /// </summary>
        public bool DoesThisInstrumentHaveDecimalBase(double value)
        {
            try
            {
                decimal ticker = GetFuturesTickMax();
                double fudgeFactor = Math.Log10(Convert.ToDouble(ticker));
                //floor to work out the rounding, 
                if (Math.Abs(fudgeFactor - Math.Floor(fudgeFactor) - 0) < double.Epsilon)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.LogCritical(this.Type + ": couldn't convert value " + value + "for DoesThisInstrumentHaveDecimalBase check (ex: " + e.Message + ")");
                return false;
            }
        }



        /// <summary>
        /// Builds the format from Denominator's text only when no format is cached. For example,
        /// "0.25" becomes "#.00" with 2 places. Text with an exponent such as "1E-05" becomes
        /// "#.00000" with 5 places. A whole number such as "4", or a non-negative exponent, becomes
        /// "#" with 0 places.
        /// </summary>
        private void UpdatePriceFormat()
        {
            if (_priceFormat == null)
            {
                var denominator = Denominator.ToString();

                if (denominator != null && denominator.Length > 0)
                {

                    var ndx = denominator.IndexOfAny(new[] {'E', 'e'});
                    if (ndx >= 0)
                    {
                        denominator = denominator.Substring(ndx + 1);
                        var scale = 0;
                        if (int.TryParse(denominator, out scale) && scale < 0)
                        {
                            _decimalPlaces = -scale;
                            _priceFormat = "#.";
                            while (scale < 0)
                            {
                                _priceFormat += "0";
                                scale++;
                            }
                        }

                        else
                        {
                            _decimalPlaces = 0;
                            _priceFormat = "#";
                        }
                    }

                    else
                    {
                        ndx = denominator.IndexOf('.');
                        if (ndx >= 0)
                        {
                            _priceFormat = "#.";
                            denominator = denominator.Substring(ndx + 1);
                            var len = denominator.Length;
                            // decimal keeps trailing zeros, so a denominator of 0.50m counts as 2
                            // places.
                            _decimalPlaces = len;
                            while (len > 0)
                            {
                                _priceFormat += "0";
                                len--;
                            }
                        }

                        else
                        {
                            _decimalPlaces = 0;
                            _priceFormat = "#";
                        }
                    }

                }

            }
        }


    }

}
