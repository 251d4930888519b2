/*
 * Provides the "Good Through Crossing" time in force over TimeInForceTypeGTX. CreateInstance
 * builds a fresh instance for the factory, and IsTimeInForce leaves order matching to
 * BasicTimeInForceFromOrder.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_GTX : TimeInForce<TimeInForceTypeGTX>
	{
		internal override string DisplayName
		{
			get { return "Good Through Crossing"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_GTX();
		}

		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}
	}
}
