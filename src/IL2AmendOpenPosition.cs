/*
 * Combines the position and order views to amend an open position. It carries the position's
 * string fields, its order IDs and order manager, parent and wave flags, validation state, and the
 * last and base orders. Lifecycle calls initialise, delete, restore, reset and dispose the
 * amendment. Events report order changes, instrument population, placement, deletion and
 * validation changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	public interface IL2AmendOpenPosition : IL2Position, IL2Order
	{
		string PositionCurrency { get; }
		string AllocQty { get; }
		string DealType { get; }
		string Prompt { get; }
		string ControlledRisk { get; }
		string ForceOpen { get; }
		string TimeInForce { get; }
		string OrdType { get; }
		IOpenPositionDefinition Position { get; }
		List<string> ListOfPositionOrderIDs { get; set; }
		IL2OrderManager OrderManager { get; set; }
		bool Parent { get; set; }
		double PriceMultiplier { get; set; }
		bool WaveChild { get; }
		bool OverrideCapCheck { get; set; }
		string MetaData { get; set; }
		string BetInputUser { get; }
		string InternalSymbol { get; }
		IOrder LastOrder { get; }
		IOrder BaseOrder { get; }
		string Symbol { get; }
		string SymbolSfx { get; }
		bool IsValid { get; }
		void InitialiseOrder();
		StopType StopType { get; }
		List<string> TALSANIAPositionIds { get; set; }
		event SingleParamDelegate<L2Order> OrderChangedEvent;
		event SingleParamDelegate<L2Order> BaseOrderUpdateEvent;
		event MethodInvoker PopulateInstrument;
		event MethodInvoker PostPlaceOrderEvent;
		event SingleParamDelegate<FixMessage> OnBusinessEvent;
		/// <summary>
		/// Also declared on IL2Order; one public method satisfies both declarations.
		/// </summary>
		string ListOfPositionOrderIDsPretty();
		string DeleteOrder();
		void Restore();
		void Reset();
		event TwoParamsDelegate<IValidatable, bool> ValidationChanged;
		event EventHandler<EventArgs<string>> PlaceOrderEvent;
		event EventHandler<EventArgs<string>> DeleteOrderEvent;
		void Dispose();
		void TESTING_SetInstrument(InstrumentDefinitionClass def);
	}
}
