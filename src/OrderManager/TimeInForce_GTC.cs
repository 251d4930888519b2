using System.Diagnostics;
using CALRIRIX.Business.Positions.Model;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_GTC : TimeInForce<TimeInForceTypeGTC>
	{
		internal override string DisplayName
		{
			get { return "Good Till Cancel"; }
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_GTC();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}
	}
}
