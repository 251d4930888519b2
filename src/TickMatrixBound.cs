/*
 * Holds one band of a tick schedule: the lower bound where it starts, its tick size, a version
 * string and a deleted flag. Increment and Decrement move a value to the neighbouring multiple of
 * the tick size, and each handles negatives by mirroring through the other. Validate tests whether
 * a value is such a multiple. The nested comparer orders bounds by version, reading versions as
 * timestamps when both parse and as strings otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CALRIRIX.Business
{
    /// <summary>
    /// The max and min bound of tick matrix bound.
    /// </summary>
    public class TickMatrixBound
    {
        #region Private Fields

        private double m_lowerBound;

        private decimal m_tickSize;

        private int m_decimalPlaces;

        private bool m_bDeleted;

        private string m_version = "0";

        #endregion

        #region Constructor

        public TickMatrixBound(double lowerBound, decimal tickSize, string version)
        {
            m_lowerBound = lowerBound;
            m_tickSize = tickSize;
            m_version = version;
            // This is computed once here, and since the tick size has no setter the cached count
            // stays valid.
            m_decimalPlaces = CalculateDecimalPlaces(m_tickSize);
        }

        public TickMatrixBound(double lowerBound, decimal tickSize, string version, bool deleted)
            : this(lowerBound, tickSize, version)
        {
            Deleted = deleted;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Lower bound of tickSize.
        /// </summary>
        public double Lower
        {
            get { return m_lowerBound; }
        }

        /// <summary>
        /// Version of ticksize.
        /// </summary>
        public string Version
        {
            get { return m_version; }
        }

        public decimal TickSize
        {
            get { return m_tickSize; }
        }

        #endregion

        #region Public Methods

        public decimal Increment(decimal value)
        {
            if (value < 0.0m)
            {
                //Negative values, do inverse
                return -Decrement(-value);
            }

            // This always moves up to the next multiple, even from a value already on a tick: with
            // tick 0.25, 1.30 gives Floor(5.2)=5 and so 1.50, and 1.25 also gives 1.50.
            decimal val = System.Math.Floor(value / TickSize);
            return (val + 1) * TickSize;
        }

        public decimal Decrement(decimal value)
        {
            if (value < 0.0m)
            {
                //Negative values, do inverse
                return - Increment(-value);
            }

            // This mirrors Increment: with tick 0.25, 1.30 gives Ceiling(5.2)=6 and so 1.25, and
            // 1.25 gives 1.00.
            decimal val = System.Math.Ceiling(value / TickSize);
            return (val - 1) * TickSize;
        }

        public bool Validate(decimal value)
        {
            // Abs makes the test sign-free: 1.25 / 0.25 = 5 passes, while 1.30 / 0.25 = 5.2 fails.
            decimal val = System.Math.Abs(value / TickSize);
            return (System.Math.Truncate(val) == val);
        }

        /// <summary>
        /// Gets or sets whether this bound has been deleted.
        /// </summary>
        public bool Deleted
        {
            get { return m_bDeleted; }
            set { m_bDeleted = value; }
        }

        public int DecimalPlaces()
        {
            return m_decimalPlaces;
        }

        public static int CalculateDecimalPlaces(decimal tickSize)
        {
            decimal val = System.Math.Abs(tickSize);
            int decimalPlaces = 0;
            // The value is scaled by ten until no fraction is left, counting the steps: 0.125
            // becomes 1.25, 12.5 and 125, giving 3, and a whole tick size gives 0.
            while (System.Math.Truncate(val) != val)
            {
                val *= 10.0m;
                decimalPlaces++;
            }

            return decimalPlaces;
        }

        #endregion

        public static IComparer<TickMatrixBound> GetVersionComparer()
        {
            return new VersionComparer();
        }

        private class VersionComparer : IComparer<TickMatrixBound>
        {
            //Hack method to compare versions
            private static int CompareVersions(string ver1, string ver2)
            { 
                string[] formats = new [] {"yyMMddHHmm", "yyMMddHHmmss"};
                DateTime ver1Time, ver2Time;

                // Timestamp order applies only when both versions match one of the formats; if
                // either fails, both are compared as culture-invariant strings.
                if (DateTime.TryParseExact(ver1, formats ,null , DateTimeStyles.None, out ver1Time)
                    && DateTime.TryParseExact(ver2, formats, null, DateTimeStyles.None, out ver2Time))
                {
                    // Both succeeded
                    int r = DateTime.Compare(ver1Time, ver2Time);
                    return r;
                }
				
                int rc = String.Compare(ver1, ver2, StringComparison.InvariantCulture);
                return rc;
            }


            #region IComparer<TickMatrixBound> Members

            public int Compare(TickMatrixBound x, TickMatrixBound y)
            {
                int result = CompareVersions(x.Version, y.Version);
                return result;
            }

            #endregion
        }
    }
}
