using System;

using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.OrderService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business
{
	/// <summary>
	/// An algorithmic order with a clorderid
	/// </summary>
	public class L2Order_Algo : L2Order_Fix
	{
		/// <summary>
		/// Keeps the concrete BaseOrder given at construction, separate from the base class's
		/// swappable BaseOrder, so the algo members below always read this original object.
		/// </summary>
		private BaseOrder _baseOrder;

		/// <summary>
		/// The algorithmic trade object
		/// </summary>
		/// <value>The algorithmic trade.</value>
		public AlgorithmicTrade AlgorithmicTrade
		{
			get
			{
				return _baseOrder.AlgorithmicTrade;
			}
		}

		/// <summary>
		/// Subscriptions are forwarded to the construction-time BaseOrder, so a later swap of the
		/// base order does not move them.
		/// </summary>
		public event EventHandler<AlgoOrderUpdatedEventArgs> AlgorithmicParamsUpdated
		{
			add
			{
				_baseOrder.AlgorithmicParamsUpdated += value;
			}
			remove
			{
				_baseOrder.AlgorithmicParamsUpdated -= value;
			}
		}

		public AlgorithmicOrderType? AlgorithmicOrderType
		{
			get
			{
				// May return null when the order type string is not recognised as an algorithmic
				// type.
				return AlgorithmicOrderService.GetAlgorithmicOrderType(_baseOrder.OrderTypeAsString);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="L2Order_Algo" /> class.
		/// </summary>
		/// <param name="orderManager">The order manager.</param>
		/// <param name="baseOrder">The base order.</param>
		/// <param name="userManager">The user manager.</param>
		/// <param name="instrumentDefinitionService">The instrument definition service.</param>
		protected L2Order_Algo(L2OrderManager orderManager,
			BaseOrder baseOrder,
			IUserManager userManager,
			IInstrumentDefinitionService instrumentDefinitionService)
			: base(orderManager, baseOrder, userManager, instrumentDefinitionService)
		{
			_baseOrder = baseOrder;
		}

		internal static L2Order CreateInstance(L2OrderManager orderManager,
				object orderDetails,
				IUserManager userManager,
				IInstrumentDefinitionService instrumentDefinitionService)
		{
			// Returns null unless orderDetails is a BaseOrder flagged IsAlgoOrder, so callers must
			// check for null.
			L2Order_Algo order = null;

			BaseOrder baseOrder = orderDetails as BaseOrder;
			if (baseOrder != null && baseOrder.IsAlgoOrder)
			{
				order = new L2Order_Algo(orderManager, baseOrder, userManager, instrumentDefinitionService);
			}

			return order;
		}
	}
}
