/*
 * Provides the "At the Close" time in force over TimeInForceTypeATC. CreateInstance builds a fresh
 * instance for the factory, and IsTimeInForce leaves order matching to BasicTimeInForceFromOrder.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_ATC : TimeInForce<TimeInForceTypeATC>
	{
		internal override string DisplayName
		{
			get { return "At the Close"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_ATC();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}	
	}
}
