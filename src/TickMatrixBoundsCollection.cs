using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Represents a collection of TickMatrixBound instances, one for each region.
    /// This class is inadequate for ticksize schedules including a second type of ticksize,
    /// for example in VIX Forex
    /// </summary>
    public class TickMatrixBoundsCollection : ITickMatrix
    {
        #region private fields
        private readonly string _tickMatrixName;
        private readonly Currency _cur;
        #endregion
        #region Private Constructor
        /// <summary>
        /// Used on UpdateBoundsWith
        /// </summary>
        public TickMatrixBoundsCollection(Currency cur)
        {
            _cur = cur;
        }
        #endregion

        #region Public Constructor

		public TickMatrixBoundsCollection(string tickMatrixName)
        {
            _tickMatrixName = tickMatrixName;
        }

        #endregion



        #region public ITickMatrix implementations

        public Currency Currency
        {
            get
            {
                return _cur;
            }
        }

        public string TickMatrixName
        {
            get
            {
                return _tickMatrixName;
            }
        }

        public long Count
        {
            // Reading Count builds the snapshot, so no later updates are accepted.
            get { return Bounds.Count; }
        }

        public void UpdateBoundsWith(TickMatrixBound bound)
        {
            _boundsCollection.UpdateWith(bound); 
        }


        private readonly BoundsCollection _boundsCollection = new BoundsCollection();
        /// <summary>
        /// The first read freezes the bounds, and any UpdateBoundsWith after that throws.
        /// </summary>
        private volatile List<TickMatrixBound> _completeList;
        private readonly object _boundLock = new object();

        /// <summary>
        /// A snapshot of all the bounds, i.e. after all updates have been applied.
        /// </summary>
        /// 
        public List<TickMatrixBound> Bounds
        {
            get
            {
                if (_completeList == null)  
                {
                    lock (_boundLock)
                    {
                        if (_completeList == null) //double-lock
                        {
                            _completeList = _boundsCollection.GetCompleteList();                            
                        }
                    }
                }

                return _completeList;
            }
        }

        /// <summary>
        /// Picks the bound with the highest Lower that is at or below the value, so a price exactly
        /// on a boundary uses the upper bound's tick.
        /// </summary>
        private TickMatrixBound IncrementGetBound(double value)
        {
            TickMatrixBound maxBound = null; //The highest bound not above the value
            foreach (TickMatrixBound bound in Bounds)
            {
                if (bound.Lower <= value) //If this bounds is lower than the required value
                {
                    if (maxBound == null //If I have not gotten any yet
                        ||
                        maxBound.Lower < bound.Lower) //or if the max bound is lower than the current bound
                    {
                        maxBound = bound;
                    }
                }

            }
            return maxBound; //return the highest matching bound
        }

        /// <summary>
        /// Uses a strict comparison so that decrementing from a boundary uses the lower band. For
        /// example, with bounds at 0 (0.01) and 10 (0.05), 10 decrements to 9.99.
        /// </summary>
        private TickMatrixBound DecrementGetBound(double value)
        {
            TickMatrixBound maxBound = null; //The highest bound below the value
            foreach (TickMatrixBound bound in Bounds)
            {
                if (bound.Lower < value) //If this bounds is lower than the required value
                {
                    if (maxBound == null //If I have not gotten any yet
                        ||
                        maxBound.Lower < bound.Lower) //or if the max bound is lower than the current bound
                    {
                        maxBound = bound; //Put this bound as the max
                    }
                }

            }
            return maxBound; //return the highest matching bound
        }

        #endregion

        #region TickMatrix operations


        public decimal GetTickSize(decimal value)
        {
            TickMatrixBound bound = IncrementGetBound((double)value);
            if (bound != null)
            {
                return bound.TickSize;
            }
            // A price below every bound has no tick size and reports zero.
            return 0.0m;
        }

        public decimal Increment(decimal value)
        {
            _logger.Debug(@"Using tick matrix '{0}'", TickMatrixName);
            TickMatrixBound bound = IncrementGetBound((double)value);
            if (bound != null)
            {
                return bound.Increment(value);
            }
            // With no matching bound the value comes back unchanged instead of throwing.
            return value;
        }

        public decimal Decrement(decimal value)
        {
            _logger.Debug(@"Using tick matrix '{0}'", TickMatrixName);
            TickMatrixBound bound = DecrementGetBound((double)value);
            if (bound != null)
            {
                return bound.Decrement(value);
            }
            return value;
        }

        public bool Validate(decimal value)
        {
            TickMatrixBound bound = IncrementGetBound((double)value);
            if (bound != null)
            {
                return bound.Validate(value);
            }
            // A price outside every bound is treated as valid.
            return true;
        }

        public int DecimalPlaces(double value)
        {
            TickMatrixBound bound = IncrementGetBound(value);
            if (bound != null)
            {
                return bound.DecimalPlaces();
            }
            return 0;
        }

        #endregion
        
        private static readonly Logger _logger = new Logger(typeof (TickMatrixBoundsCollection));

        /// <summary>
        /// Bounds are grouped by lower bound, and one update list is kept per band until the first
        /// read.
        /// </summary>
        private class BoundsCollection
        {
            private bool _complete;
            private readonly SortedDictionary<double, List<TickMatrixBound>> _bounds = new SortedDictionary<double, List<TickMatrixBound>>();

            public void UpdateWith(TickMatrixBound bound)
            {
                lock (_bounds)
                {
                    if (_complete)
                        throw new InvalidOperationException("Cannot update after completion");

                    var lower = bound.Lower;
                    List<TickMatrixBound> boundList;
                    if (!_bounds.TryGetValue(lower, out boundList))
                    {
                        boundList = new List<TickMatrixBound>();
                        _bounds.Add(lower, boundList);
                    }
                    boundList.Add(bound);
                }                
            }

            public List<TickMatrixBound> GetCompleteList() 
            {
                lock (_bounds)
                {
                    _complete = true;

                    var completeBounds = new List<TickMatrixBound>();
                    foreach (var boundList in _bounds.Values)
                    {
                        // Sorting by version then reversing puts the newest version first, and
                        // only that version decides the band. A newest version marked deleted
                        // removes the band completely, and older versions do not reappear.
                        boundList.Sort(TickMatrixBound.GetVersionComparer());
                        boundList.Reverse();
                        var bound = boundList[0];

                        if (bound.Deleted == false)
                        {
                            //pick most recent one
                            completeBounds.Add(bound);
                        }
                    }

                    return completeBounds;
                }
            }

            
        }
    }
}
