/*
 * Provides the "Fill or Kill" time in force over TimeInForceTypeFOK. CreateInstance builds a fresh
 * instance for the factory, and IsTimeInForce leaves order matching to BasicTimeInForceFromOrder.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_FOK : TimeInForce<TimeInForceTypeFOK>
	{
		internal override string DisplayName
		{
			get { return "Fill or Kill"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_FOK();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}
	}
}
