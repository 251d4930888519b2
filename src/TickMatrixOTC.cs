using System;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// An OTC Tick Matrix for factors; its operations are based on the native
    /// instrument's tick matrix:
    ///     (1) GetTickSize, Increment and Decrement return the native
    ///         instrument's values;
    ///     (2) Validate and DecimalPlaces forward their arguments to the
    ///         corresponding operations of the native instrument's tick matrix,
    ///         after premultiplying them by the scale, which has been passed into 
    ///         this tick matrix's constructor.
    /// </summary>
    public class TickMatrixOTC : ITickMatrix
    {
        /// <summary>
        /// The scale is applied only in Validate and DecimalPlaces. Stepping and tick size use the
        /// wrapped matrix unchanged.
        /// </summary>
        private decimal m_scale;

        private ITickMatrix m_matrix;

        public TickMatrixOTC(ITickMatrix matrix, decimal scale)
        {
            m_scale = scale;
            m_matrix = matrix;
        }

        public decimal GetTickSize(decimal value)
        {
            return m_matrix.GetTickSize(value);
        }

        public decimal Increment(decimal value)
        {
            return m_matrix.Increment(value);
        }

        public decimal Decrement(decimal value)
        {
            return m_matrix.Decrement(value);
        }

        public bool Validate(decimal value)
        {
            return m_matrix.Validate(value * this.m_scale);
        }

        public int DecimalPlaces(double value)
        {
            int iDecimalPlaces = 0;
            try
            {
                // A failure in the wrapped matrix is logged and reported as zero decimal places
                // instead of being thrown.
                iDecimalPlaces = m_matrix.DecimalPlaces(value * Convert.ToDouble(m_scale));
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message, e);
            }
            return iDecimalPlaces;
        }
    }
}
