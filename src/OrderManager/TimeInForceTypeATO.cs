/*
 * Uses "2" as both the time-in-force id and the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeATO : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "2"; } } 
		protected override string TypeCore { get { return "2"; } } 
	} 
}
