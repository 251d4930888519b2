/*
 * Internal store of tick matrix bounds keyed by T. It looks up a matrix by key or by name and
 * version, adds or removes single bounds, and updates bounds in bulk from a dictionary.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    internal interface ITickMatrixKeyCollection< T >
	{
        ITickMatrix GetTickMatrix( T key );

	    ITickMatrix GetTickMatrixWithVersion(string tickMatrixName, string version);

        void AddBound( T key, TickMatrixBound bound );

	    void RemoveBound(T key, TickMatrixBound bound);

	    void UpdateBounds( IDictionary<T, TickMatrixBoundsCollection> collection );
	}
}
