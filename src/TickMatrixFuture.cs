using System;
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business
{
    /// <summary>
    /// The tick size for futures is based on different bases.
    /// A simple example would be a tick matrix
    ///     0  - 99 on Intervals X00   10  tick size
    /// 100 - 999 on Intervals X000 100 tick size
    /// The previous is an example of a tick matrix on base 10.
    /// 
    /// A future with base 32 with 2 decimal places on Treasury notes will be shown as:
    ///  1'05 / 64 on normal view
    ///  1105 tick
    /// So it has to be scaleda to 32 = 3200 + 5 / 64 (decimal) = 3205 with decimal places defincd to 2
    /// Notice the this tick matrix has 64 total ticks so as per the scaled number 
    ///   64 * 1.01 == 64.64  or a value at 100.64  ( 100'64 /64)
    ///   64 *1.00 = 64  or a value at 100.00
    /// So 100.32 is not a valid value
    /// </summary>
    public class TickMatrixFuture : ITickMatrix
    {
        /// <summary>
        /// Radix is the numerator base. For example, 32 gives 32nds, and a power of ten means plain
        /// decimal stepping.
        /// </summary>
        public decimal Radix=>_Radix;

        private decimal _Radix = 10;
        private decimal _TickIncrement = 1;
        private bool decBase = true;//True= base is decimal, false the base is not decimal and needs conversion
        private int _DecimalPlaces = 0;         //Number of decimal places on this matrix
        private decimal _decDecimalPlaces = 1.0m; 

        public TickMatrixFuture(decimal Numerator, decimal Denominator)
        {
            _Radix = Numerator;
            
            //Extract the number of decimal places until we get to an integer value
            _DecimalPlaces = 0;
            // Scales the denominator up to a whole number. For example, 0.25 becomes 25 with two
            // decimal places, and _decDecimalPlaces becomes 100.
            while(Denominator - System.Math.Floor(Denominator) > 0.0m)
            {
                Denominator *= 10.0m;
                _DecimalPlaces++;
            }
            _TickIncrement = Denominator;
            _decDecimalPlaces = System.Math.Pow(10.0d, _DecimalPlaces).ToDecimal();
                
            double log = System.Math.Log10(System.Convert.ToDouble(_Radix));
            // decBase is true only for radix values that are a power of ten, such as 10 or 100.
            decBase = ((log - System.Math.Floor(log)) == 0.0d);

        }


        #region ITickMatrix Members

        /// <summary>
        /// The tick size is fixed and is expressed in scaled units, not in price units.
        /// </summary>
        public decimal GetTickSize(decimal value)
        {
            return _TickIncrement;
        }

        public decimal Increment(decimal value)
        {
            if (value < 0.0m)
            {
                //Negative values, do inverse
                return -Decrement(-value);
            }
            return AjustTick(value, 1);
        }

        public decimal Decrement(decimal value)
        {
            if (value < 0.0m)
            {
                //Negative values, do inverse
                return -Increment(-value);

            }
            return AjustTick(value, -1);
        }

        public bool Validate(decimal value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int DecimalPlaces(double value)
        {
            return _DecimalPlaces;
        }

        #endregion

        /// <summary>
        /// In a non-decimal radix the fraction digits count units of the radix. For example, with
        /// radix 32, two places and tick 5, 1.05 becomes 37, then 40, which reads as 1.08.
        /// </summary>
        private decimal AjustTick(decimal value, int sign)
        {
            decimal dblPreDec = System.Math.Floor(value);
            if (_DecimalPlaces == 0)
            {
                // With no decimal places the fractional part is dropped before stepping. For
                // example, 5.7 incremented by 5 gives 10.
                return dblPreDec + (_TickIncrement * sign);
            }

            decimal val = value;
            if (decBase)
            {
                // In decimal bases the value steps by tick/10^places. For example, tick 25 with
                // two places moves 1.00 to 1.25.
                decimal incr = ((decimal)sign / _decDecimalPlaces) * _TickIncrement;
                return val + incr;
            }
            else
            {
                //Now transform
                value =(value - dblPreDec) * _decDecimalPlaces;      //Transform all the rest to decimals
                dblPreDec= dblPreDec * _Radix;      //Transform the non decimal section to the nominator
                //Add them both together, this will also convert the value to a single number
		        dblPreDec = dblPreDec + value;
                //Now add that number to the ticksize
                dblPreDec = ((sign > 0 ? System.Math.Floor(dblPreDec / _TickIncrement) : System.Math.Ceiling(dblPreDec / _TickIncrement)) + sign) * _TickIncrement;
                //Now Transform it back into a value with N decimal places
                value = System.Math.Floor(dblPreDec / _Radix);          //Get the integer part so that we get the non decimal bit
                //Now take that value away from the remainder
                dblPreDec = dblPreDec  - (value * _Radix);
                //Divide the remainder by the ticksize
                value = value +  (dblPreDec / _decDecimalPlaces);
                return value;
            }


        }


    }
}
