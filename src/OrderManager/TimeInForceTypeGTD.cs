/*
 * Uses "6" as the id and the type code, and reports that the order does not expire the same day.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeGTD : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "6"; } } 
		protected override string TypeCore { get { return "6"; } } 
		public override bool ExpiresSameDay { get { return false; } }
	} 
}
