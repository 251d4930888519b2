/*
 * Shares time-in-force id "6" with GTD but uses its own type code, "O6".
 */
namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForceTypeGFD : TimeInForceType 
	{ 
		protected override string TimeInForceIDCore { get { return "6"; } } 
		protected override string TypeCore { get { return "O6"; } } 
	} 
}
