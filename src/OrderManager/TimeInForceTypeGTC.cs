/*
 * Uses "1" as the id and the type code, and reports that the order does not expire the same day.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeGTC : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "1"; } } 
		protected override string TypeCore { get { return "1"; } } 
		public override bool ExpiresSameDay { get { return false; } }
	} 
}
