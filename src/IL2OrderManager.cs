/*
 * Sends raw FIX strings to a named server, places orders returning a string, and issues client
 * order IDs that distinguish parent orders. It builds L2Order objects for new, close, delete,
 * split and client trade-booking requests from untyped details, and reports which order types an
 * instrument supports.
 */
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business
{
	public interface IL2OrderManager
	{
		string UserAccount { get; }
		bool IGUser {get;}
		event SingleParamDelegate<FixMessage> OnBusinessEvent;
		void SendMessage(string fixMessage, string server);
		IBusinessAccountManager AccountMan { get; }
		IL2AmendOpenPosition AmendOrder(PositionDefinition openPosition);
		string PlaceOrder(string fixMessage, string strServer, bool bIsParent, string clientOrderID);
		string NewClientOrderID(bool isParent);
		L2Order CloseOrder(object order_details);
		L2Order DeleteOrder(object order_details);
		L2Order SplitOrder(object order_details);
		L2Order NewOrder(object order_details);
		L2Order NewOrderEx(object order_details, bool unitTest);
		L2Order ClientTradeBooking(object order_details);
		List<Type> SupportedOrderTypes(InstrumentDefinitionClass definition);
		bool OrderSupported(InstrumentDefinitionClass definition, Type requiredType);
		void Dispose();
	}

	/// <summary>
	/// None, plus new and amend modes, each for a plain order, a parent and a wave.
	/// </summary>
	public enum EActionModes
	{
		None,
		NewOrder,
		NewParent,
		NewWave,
		AmendOrder,
		AmendParent,
		AmendWave
	}
}
