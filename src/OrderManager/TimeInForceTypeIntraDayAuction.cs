/*
 * Uses "5" as the time-in-force id and "INTRA" as the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeIntraDayAuction : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "5"; } } 
		protected override string TypeCore { get { return "INTRA"; } } 
	} 
}
