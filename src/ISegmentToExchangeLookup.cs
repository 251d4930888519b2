/*
 * Returns the exchange names available to the user.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
	public interface ISegmentToExchangeLookup
	{
		IEnumerable<string> GetUserExchangeList();
	}
}
