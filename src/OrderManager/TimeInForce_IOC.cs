/*
 * Provides the "Execute and Eliminate" time in force over TimeInForceTypeIOC. CreateInstance
 * builds a fresh instance for the factory, and IsTimeInForce leaves order matching to
 * BasicTimeInForceFromOrder.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_IOC : TimeInForce<TimeInForceTypeIOC>
	{
		internal override string DisplayName
		{
			get { return "Execute and Eliminate"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_IOC();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}
	}
}
