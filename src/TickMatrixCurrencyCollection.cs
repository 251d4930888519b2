using System.Collections.Generic;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Holds tick schedules per currency and falls back to a default matrix for a null or unknown
    /// currency.
    /// </summary>
    internal class TickMatrixCurrencyCollection
    {
        #region TickMatrices for different currencies

        private object _padlock = new object();
        /// <summary>
        /// Stores tick matrices for different currencies.
        /// </summary>
        private Dictionary<Currency, TickMatrixBoundsCollection> _TickMatrices = null;
        /// <summary>
        /// Stores a default tick matrix in case one of the specified currencies is not found.
        /// </summary>
        private ITickMatrix _DefaultMatrix = null;
        #endregion

        #region Public Methods

        internal TickMatrixCurrencyCollection(decimal DefaultTickSize)
		{
            _DefaultMatrix = new DefaultTickMatrix(DefaultTickSize);
        }

        /// <summary>
        /// Returns a tick matrix for the specified currency.
        /// </summary>
        /// <param name="cur">A <see cref="Currency"/> instance</param>
        /// <returns>An instance of type <see cref="ITickMatrix"/></returns>
        public ITickMatrix GetTickMatrix(Currency cur)
        {
            // Lookups take _padlock so that they do not race with UpdateBounds filling the
            // dictionary.
            if (cur != null)
            {
				lock(_padlock)
				{
					if (_TickMatrices != null)
					{
						TickMatrixBoundsCollection boundsCollection = null;
						if (_TickMatrices.TryGetValue(cur, out boundsCollection))
						{
							return boundsCollection;
						}
					}
				}
            }

            return _DefaultMatrix;
        }

        #endregion

        /// <summary>
        /// Updates a bound for the specified currency.
        /// </summary>
        /// <param name="cur">A <see cref="Currency"/> instance</param>
        /// <param name="bound">An instance of type <see cref="TickMatrixBound"/></param>
        public void UpdateBound(Currency cur, TickMatrixBound bound)
        {
            if (bound == null) return;

            if (cur == null) return;

            TickMatrixBoundsCollection boundsCollection;
            lock (_padlock)
            {
                if(_TickMatrices == null)
                {
                    _TickMatrices = new Dictionary<Currency, TickMatrixBoundsCollection>();
                }

                if (!_TickMatrices.TryGetValue(cur, out boundsCollection))
                {
                    boundsCollection = new TickMatrixBoundsCollection(cur);
                    _TickMatrices.Add(cur, boundsCollection);
                }
            }

            if (boundsCollection != null)
            {
                // Throws InvalidOperationException once that collection's Bounds snapshot has been
                // taken.
                boundsCollection.UpdateBoundsWith(bound);
            }
        }

        /// <summary>
        /// Every bound of every source collection is merged under one lock, so readers see either
        /// none or all of a batch's dictionary entries.
        /// </summary>
        public void UpdateBounds(IDictionary<Currency, TickMatrixBoundsCollection> collection)
        {
            lock (_padlock)
            {
                foreach (var item in collection)
                {
                    foreach (var boundInfo in item.Value.Bounds)
                    {
                        UpdateBound(item.Key, boundInfo);
                    }
                }
            }
        }
    }
}
