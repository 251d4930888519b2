/*
 * Provides the "Day" time in force over TimeInForceTypeDay. CreateInstance builds a fresh instance
 * for the factory, and IsTimeInForce leaves order matching to BasicTimeInForceFromOrder.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_Day : TimeInForce<TimeInForceTypeDay>
	{
		internal override string DisplayName
		{
			get { return "Day"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_Day();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}
	}
}
