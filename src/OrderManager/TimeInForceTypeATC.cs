/*
 * Uses "7" as both the time-in-force id and the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeATC : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "7"; } } 
		protected override string TypeCore { get { return "7"; } } 
	} 
}
