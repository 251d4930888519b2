/*
 * Uses "4" as both the time-in-force id and the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeFOK : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "4"; } } 
		protected override string TypeCore { get { return "4"; } } 
	} 
}
