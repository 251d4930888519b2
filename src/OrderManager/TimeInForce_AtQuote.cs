/*
 * Reuses the Fill or Kill time-in-force behaviour and adds no members of its own.
 */
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Business.Positions.Model;

namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForce_AtQuote : TimeInForce_FOK
	{
	}
}
