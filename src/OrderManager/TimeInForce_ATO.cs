/*
 * Provides the "At the Open" time in force over TimeInForceTypeATO. CreateInstance builds a fresh
 * instance for the factory, and IsTimeInForce leaves order matching to BasicTimeInForceFromOrder.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_ATO : TimeInForce<TimeInForceTypeATO>
	{
		internal override string DisplayName
		{
			get { return "At the Open"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_ATO();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}
	}
}
