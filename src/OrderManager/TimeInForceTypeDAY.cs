/*
 * Uses the public static TifId, "0" unless reassigned, as both the id and the type code.
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeDay : TimeInForceType 
	{ 
		public static string TifId = "0";
		protected override string TimeInForceIDCore { get { return TifId; } } 
		protected override string TypeCore { get { return TifId; } } 
	} 
}
