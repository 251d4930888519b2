/*
 * Uses "8" as both the time-in-force id and the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeGTX : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "8"; } } 
		protected override string TypeCore { get { return "8"; } } 
	} 
}
