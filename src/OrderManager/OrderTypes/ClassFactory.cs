/*
 * Maps order type identifiers to the static factory methods of the order type classes and decides
 * which order type an order belongs to. The protected constructor runs once, for the static
 * singleton. It registers each class's CreateInstance method under that class's Type value, and
 * each IsOrderType method in a probe list. CreateInstance builds an instance through the singleton
 * by identifier. GetOrderTypeFromOrder asks each IsOrderType method in list order and returns the
 * first OrderType answer.
 */
namespace CALRIRIX.Business.OrderManager.OrderTypes
{
	public class ClassFactory : GenericClassFactory<string>
	{
		/// <summary>
		/// Because the constructor is protected, _instance is the only instance outside subclasses;
		/// AddEntry is inherited from GenericClassFactory.
		/// </summary>
		protected ClassFactory()
		{
			// GetMethod looks up a public method by name alone, so adding an overload named
			// CreateInstance to one of these classes would make this lookup throw an
			// AmbiguousMatchException.
			AddEntry(OrderType_Market.Type, typeof(OrderType_Market).GetMethod("CreateInstance"));			//MARKET
			AddEntry(OrderType_Limit.Type, typeof(OrderType_Limit).GetMethod("CreateInstance"));			//LIMIT
			AddEntry(OrderType_Stop.Type, typeof(OrderType_Stop).GetMethod("CreateInstance"));			//STOP
			AddEntry(OrderType_StopLimit.Type, typeof(OrderType_StopLimit).GetMethod("CreateInstance"));		//STOPLIMIT
			AddEntry(OrderType_LimitOrBetter.Type, typeof(OrderType_LimitOrBetter).GetMethod("CreateInstance"));	//LIMITORBETTER
			AddEntry(OrderType_Iceberg.Type, typeof(OrderType_Iceberg).GetMethod("CreateInstance"));		//ICEBERGLIMIT
			AddEntry(OrderType_HiddenLimit.Type, typeof(OrderType_HiddenLimit).GetMethod("CreateInstance"));
			AddEntry(OrderType_MarketLimit.Type, typeof(OrderType_MarketLimit).GetMethod("CreateInstance"));		//MARKETLIMIT
			AddEntry(OrderType_AtQuote.Type, typeof(OrderType_AtQuote).GetMethod("CreateInstance"));			//ATQUOTE
			AddEntry(OrderType_LimitOTC.Type, typeof(OrderType_LimitOTC).GetMethod("CreateInstance"));	//LIMITOTC
			AddEntry(OrderType_StopOTC.Type, typeof(OrderType_StopOTC).GetMethod("CreateInstance"));	//STOPOTC
			AddEntry(OrderType_Parent.Type, typeof(OrderType_Parent).GetMethod("CreateInstance"));			//PARENT
			AddEntry(OrderType_OnClose.Type, typeof(OrderType_OnClose).GetMethod("CreateInstance"));			//ONCLOSE
			AddEntry(OrderType_LimitOnClose.Type, typeof(OrderType_LimitOnClose).GetMethod("CreateInstance"));	//LIMITONCLOSE
			AddEntry(OrderType_Funari.Type, typeof(OrderType_Funari).GetMethod("CreateInstance"));	//FUNARI
			AddEntry(OrderType_PeggedMarket.Type, typeof(OrderType_PeggedMarket).GetMethod("CreateInstance"));		//PEGGEDMARKET
			AddEntry(OrderType_PeggedMidPrice.Type, typeof(OrderType_PeggedMidPrice).GetMethod("CreateInstance"));	//PEGGEDMIDPRICE
			AddEntry(OrderType_PeggedPrimary.Type, typeof(OrderType_PeggedPrimary).GetMethod("CreateInstance"));	//PEGGEDPRIMARY
			AddEntry(OrderType_PeggedMarketTBBO.Type, typeof(OrderType_PeggedMarketTBBO).GetMethod("CreateInstance")); //PEGGEDMARKETTBBO
			AddEntry(OrderType_PeggedMarketEBBO.Type, typeof(OrderType_PeggedMarketEBBO).GetMethod("CreateInstance")); //PEGGEDMARKETEBBO
			AddEntry(OrderType_MarketOnClose.Type, typeof(OrderType_MarketOnClose).GetMethod("CreateInstance"));	//MARKETONCLOSE
			AddEntry(OrderType_MarketForex.Type, typeof(OrderType_MarketForex).GetMethod("CreateInstance")); //MARKETFOREX
			AddEntry(OrderType_LimitForex.Type, typeof(OrderType_LimitForex).GetMethod("CreateInstance"));   //LIMITFOREX
			AddEntry(OrderType_ClientTradeReport.Type, typeof(OrderType_ClientTradeReport).GetMethod("CreateInstance"));   //CLIENTTRADEREPORT
			AddEntry(OrderType_InternalTradeReport.Type, typeof(OrderType_InternalTradeReport).GetMethod("CreateInstance"));   //INTERNALTRADEREPORT
			AddEntry(OrderType_IcebergPeggedMarket.Type, typeof(OrderType_IcebergPeggedMarket).GetMethod("CreateInstance"));   //ICEBERGPEGGEDMARKET
			AddEntry(OrderType_IcebergPeggedMidPrice.Type, typeof(OrderType_IcebergPeggedMidPrice).GetMethod("CreateInstance"));   //ICEBERGPEGGEDMIDPRICE
			AddEntry(OrderType_IcebergPeggedPrimary.Type, typeof(OrderType_IcebergPeggedPrimary).GetMethod("CreateInstance"));   //ICEBERGPEGGEDPRIMARY
			AddEntry(OrderType_IcebergPeggedMarketTBBO.Type, typeof(OrderType_IcebergPeggedMarketTBBO).GetMethod("CreateInstance")); //ICEBERGPEGGEDMARKETTBBO
			AddEntry(OrderType_IcebergPeggedMarketEBBO.Type, typeof(OrderType_IcebergPeggedMarketEBBO).GetMethod("CreateInstance")); //ICEBERGPEGGEDMARKETEBBO

			AddEntry(OrderType_SyntheticPeggedPrimary.Type, typeof(OrderType_SyntheticPeggedPrimary).GetMethod("CreateInstance")); //SYNTHETICPEGGEDPRIMARY
			AddEntry(OrderType_SyntheticPeggedPrimaryIceberg.Type, typeof(OrderType_SyntheticPeggedPrimaryIceberg).GetMethod("CreateInstance")); //SYNTHETICPEGGEDPRIMARYICEBERG
			AddEntry(OrderType_SyntheticPeggedHybrid.Type, typeof(OrderType_SyntheticPeggedHybrid).GetMethod("CreateInstance")); //SYNTHETICPEGGEDHYBRID
			AddEntry(OrderType_SyntheticPeggedHybridIceberg.Type, typeof(OrderType_SyntheticPeggedHybridIceberg).GetMethod("CreateInstance")); //SYNTHETICPEGGEDHYBRIDICEBERG





			// Probe order decides the result when several IsOrderType methods accept the same
			// order, because GetOrderTypeFromOrder stops at the first match. The synthetic pegged
			// checks therefore run before PeggedPrimary, and the OTC and pegged checks run before
			// plain Limit and Market.
			_SpecialTypes.Add(typeof(OrderType_SyntheticPeggedPrimary).GetMethod("IsOrderType"));//SYNTHETICPEGGEDPRIMARY
			_SpecialTypes.Add(typeof(OrderType_SyntheticPeggedPrimaryIceberg).GetMethod("IsOrderType"));//SYNTHETICPEGGEDPRIMARYICEBERG
			_SpecialTypes.Add(typeof(OrderType_SyntheticPeggedHybrid).GetMethod("IsOrderType")); //SYNTHETICPEGGEDHYBRID
			_SpecialTypes.Add(typeof(OrderType_SyntheticPeggedHybridIceberg).GetMethod("IsOrderType")); //SYNTHETICPEGGEDHYBRIDICEBERG


			_SpecialTypes.Add(typeof(OrderType_LimitOTC).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_StopOTC).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_AtQuote).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_PeggedMarketEBBO).GetMethod("IsOrderType")); //PEGGEDMARKETEBBO
			_SpecialTypes.Add(typeof(OrderType_PeggedMarketTBBO).GetMethod("IsOrderType")); //PEGGEDMARKETTBBO
			_SpecialTypes.Add(typeof(OrderType_PeggedMarket).GetMethod("IsOrderType"));	//PEGGEDMARKET
			_SpecialTypes.Add(typeof(OrderType_PeggedPrimary).GetMethod("IsOrderType"));	//PEGGEDPRIMARY
			_SpecialTypes.Add(typeof(OrderType_PeggedMidPrice).GetMethod("IsOrderType"));	//PEGGEDMIDPRICE
			_SpecialTypes.Add(typeof(OrderType_IcebergPeggedMarketEBBO).GetMethod("IsOrderType")); //ICEBERGPEGGEDMARKETEBBO
			_SpecialTypes.Add(typeof(OrderType_IcebergPeggedMarketTBBO).GetMethod("IsOrderType")); //ICEBERGPEGGEDMARKETTBBO
			_SpecialTypes.Add(typeof(OrderType_IcebergPeggedMarket).GetMethod("IsOrderType"));   //ICEBERGPEGGEDMARKET
			_SpecialTypes.Add(typeof(OrderType_IcebergPeggedPrimary).GetMethod("IsOrderType"));   //ICEBERGPEGGEDPRIMARY
			_SpecialTypes.Add(typeof(OrderType_IcebergPeggedMidPrice).GetMethod("IsOrderType"));   //ICEBERGPEGGEDMIDPRICE

			// These general types are probed after the synthetic, OTC, pegged and iceberg pegged
			// variants above.
			_SpecialTypes.Add(typeof(OrderType_MarketLimit).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_Iceberg).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_HiddenLimit).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_Market).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_Limit).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_Stop).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_StopLimit).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_LimitOrBetter).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_OnClose).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_PeggedMarketTBBO).GetMethod("IsOrderType")); //PEGGEDMARKETTBBO
			_SpecialTypes.Add(typeof(OrderType_LimitOnClose).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_Funari).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_MarketOnClose).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_MarketForex).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_LimitForex).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_ClientTradeReport).GetMethod("IsOrderType"));
			_SpecialTypes.Add(typeof(OrderType_InternalTradeReport).GetMethod("IsOrderType"));
		}

		/// <summary>
		/// Passes def as the single element of an argument array to the base factory lookup for
		/// idType on the singleton, and returns its result as an object.
		/// </summary>
		public static object CreateInstance(string idType, object def)
		{
			return (_instance.internalCreateInstance(idType, new object[] { def }));
		}

		/// <summary>
		/// Returns null when no IsOrderType method answers with an OrderType; a probe that returns
		/// null or any other value is skipped.
		/// </summary>
		public static OrderType GetOrderTypeFromOrder(IOrder Order)
		{
			foreach (var SpecialType in _SpecialTypes)
			{
				// A null target is passed, so each registered IsOrderType is invoked without an
				// instance, with the order as its only argument.
				var ret = SpecialType.Invoke(null, new object[] { Order });

				if (ret != null && ret is OrderType IsOrderType)
				{
					return IsOrderType;
				}
			}
			return null;
		}

		/// <summary>
		/// This must stay declared above _instance. Static field initializers run in textual order
		/// and the singleton's constructor fills this list, so the list would still be null if it
		/// were declared after.
		/// </summary>
		private static System.Collections.Generic.List<System.Reflection.MethodInfo> _SpecialTypes = new System.Collections.Generic.List<System.Reflection.MethodInfo>();

		/// <summary>
		/// The only instance, created during static initialization; CreateInstance goes through it
		/// and GetOrderTypeFromOrder through the list it filled.
		/// </summary>
		private static readonly ClassFactory _instance = new ClassFactory();
	}
}
