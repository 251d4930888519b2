/*
 * Describes one exchange: its ID, display name, tradability, permission and visibility flags,
 * fractional size, and order-type and time-in-force lists. Time-in-force choices and names depend
 * on an order-type ID. Process applies a FIX message and returns an IUpdate. The two TESTING_
 * members feed XML or an order descriptor in directly.
 */
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Internal;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	public interface IExchangeDefinition
	{
		string ExchangeID { get; }
		string DisplayName { get; }
		bool Tradable { get; }
		double FractionalSize { get; }
		bool VisibleInstruments { get; }
		bool PublicHierarchy { get; }
		bool ShortSellEnabled { get; }
		bool CanViewInstruments { get; }
		bool PermissionLevel1 { get; }
		bool PermissionLevel2 { get; }
		bool Deleted { get; }
		string DefaultOrderTypeID { get; }
		
		string DefaultTimeInForceID(string orderTypeId);
		string GetPrimaryKey();
		IUpdate Process(FixMessage message);
		string GetProperty(string strKey);
		bool HasAlias(string strKey);
		string[] GetAliases();
		DisplayList GetOrderTypes();
		string GetOrderTypeDisplayName(string id);
		string GetTimeInForceDisplayName(string otid, string tifid);
		DisplayList TimeInForceExpireSameDay(string strOrderTypeId);
		DisplayList TimeInForce(string strOrderTypeId);
		void TESTING_processXML(string xml);
		void TESTING_SetOrderFromExchangeOrder_DescriptorThing(ExchangeOrder_Descriptor desc);
	}
}
