/*
 * Provides the Intra-Day Auction time in force, visible only inside its assembly. It is recognised
 * only on a BaseOrder whose L2IntraDayAuction is "Y". Building its FIX message sets
 * IsIntraDayAuction to "Y" before the base processing runs.
 */
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
	internal class TimeInForce_IntraDayAuction : TimeInForce<TimeInForceTypeIntraDayAuction>
	{
		internal override string DisplayName
		{
			get { return "Intra-Day Auction"; }
		}

		internal override void ProcessFixMessage(ref FixMessage msg, InstrumentDefinitionClass Def)
		{
			msg.Set(FixTag.IsIntraDayAuction, "Y");
			base.ProcessFixMessage(ref msg, Def);
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_IntraDayAuction();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			BaseOrder bOrder = orgOrder as BaseOrder;
			if (bOrder != null && bOrder.L2IntraDayAuction == "Y")
			{
				// ProcessOrder copies the order's details into the new instance before it is
				// returned.
				TimeInForce tif = new TimeInForce_IntraDayAuction();
				if (tif != null)
					tif.ProcessOrder(orgOrder);
				return tif;
			}
			return null;
		}
	}
}
