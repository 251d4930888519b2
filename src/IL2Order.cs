/*
 * An editable order: instrument, currency, decimal quantity, side, size unit and an optional
 * premium factor, plus read-only order text.
 */
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business
{
	public interface IL2Order
	{
		InstrumentDefinitionClass Instrument { get; set; }
		string Currency { get; set; }
		decimal Quantity { get; set; }
		IOrderSide Side { get; set; }
		SizeUnitType SizeUnitType { get; set; }
		double? LimitedRiskPremiumFactor { get; set; }		

		string ListOfPositionOrderIDsPretty();
		string Order { get; }
	}
}
