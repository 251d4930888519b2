/*
 * Uses "3" as both the time-in-force id and the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeIOC : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "3"; } } 
		protected override string TypeCore { get { return "3"; } } 
	} 
}
