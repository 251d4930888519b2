using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.OrderManager.Internal
{
	/// <summary>
	/// Downloads the order types and times in force each tradable exchange offers from the
	/// instrument server. Order types, times in force and global orders are shared records: one
	/// object per key whatever the number of exchanges using it, so deleting one reaches every
	/// exchange order built on it.
	/// Wire format, on the ExchangeDownloadResponse group:
	/// request 35=UO, 49=user name, ExchangeSymbol=exchange ID;
	/// one reply per exchange order 35=Uo, ExchangeSymbol, ExchangeOrderPosition, Delete,
	/// GlobalOrderID, GlobalOrderName, GlobalOrderDeleted, AlgoGroupName, AlgoParamsSchema,
	/// OrdType (40), OrderTypeName, OrderTypeDeleted, TimeInForce (59), TimeInForceName,
	/// TimeInForceDeleted (flags are Y or N; the order type and time in force codes are their keys);
	/// then 35=Uo, ExchangeSymbol, DownloadComplete=Y.
	/// </summary>
	public class OrderDownloadManager
	{
		public const string RequestMsgType = "UO";
		public const string ReplyMsgType = "Uo";

		#region Singleton

		private static OrderDownloadManager _instance;
		private static readonly object _padlock = new object();

		/// <summary>
		/// unitTest counts only on the call that creates the instance: a unit-test instance neither
		/// subscribes nor sends, and is fed through ProcessReply.
		/// </summary>
		public static OrderDownloadManager GetInstance(bool unitTest)
		{
			lock (_padlock)
			{
				return _instance ?? (_instance = new OrderDownloadManager(unitTest ? null : UserManager.Instance));
			}
		}

		private OrderDownloadManager(IUserManager userManager)
		{
			_userManager = userManager;
			if (_userManager != null)
			{
				_replies = new InterestHandler(InterestGroup.ExchangeDownloadResponse);
				_replies.UpdateEvent += OnReply;
			}
		}

		#endregion

		#region Interface

		/// <summary>
		/// Registers the callback for the exchange's order updates, asks the server once per
		/// exchange, and returns the exchange orders already held (empty on the first request).
		/// </summary>
		public IEnumerable<ExchangeOrder_Descriptor> RequestOrders(string exchId, SingleParamDelegate<ExchangeOrder_Descriptor> cb)
		{
			var snapshot = _exchangeOrders.RegisterInterest(exchId, cb);

			lock (_requested)
			{
				if (!_requested.Contains(exchId) && SendRequest(exchId))
				{
					_requested.Add(exchId);
				}
			}

			return snapshot ?? new List<ExchangeOrder_Descriptor>();
		}

		/// <summary>
		/// Drops the callback; the next RequestOrders for the exchange asks the server again.
		/// </summary>
		public void CancelOrderRequest(string exchId, SingleParamDelegate<ExchangeOrder_Descriptor> cb)
		{
			_exchangeOrders.UnregisterInterest(exchId, cb);

			lock (_requested)
			{
				_requested.Remove(exchId);
			}
		}

		/// <summary>
		/// Applies one reply: the order type, time in force and global order are merged into their
		/// shared tables first, then the exchange order built on them goes to the exchange's
		/// subscribers.
		/// </summary>
		internal void ProcessReply(FixMessage reply)
		{
			if (reply.Get(FixTag.MsgType) != ReplyMsgType) return;

			var exchId = reply.Get(FixTag.ExchangeSymbol);
			if (string.IsNullOrEmpty(exchId)) return;

			if (reply.Get(FixTag.DownloadComplete) == "Y")
			{
				Logger.Log(LogLevel.Info, "Order types downloaded for exchange " + exchId);
				return;
			}

			var orderTypeId = reply.Get(FixTag.OrdType);
			var globalId = reply.Get(FixTag.GlobalOrderID);
			if (string.IsNullOrEmpty(orderTypeId) || string.IsNullOrEmpty(globalId)) return;

			var orderType = Merge(_orderTypes, new OrderTypeID_Descriptor(orderTypeId, reply.Get(FixTag.OrderTypeName), orderTypeId, IsSet(reply, FixTag.OrderTypeDeleted)));

			TimeInForce_Descriptor tif = null;
			var tifId = reply.Get(FixTag.TimeInForce);
			if (!string.IsNullOrEmpty(tifId))
			{
				tif = Merge(_timesInForce, new TimeInForce_Descriptor(tifId, reply.Get(FixTag.TimeInForceName), tifId, IsSet(reply, FixTag.TimeInForceDeleted)));
			}

			var globalOrder = Merge(_globalOrders, new GlobalOrder_Descriptor(globalId, reply.Get(FixTag.GlobalOrderName), orderType, tif,
				IsSet(reply, FixTag.GlobalOrderDeleted), reply.Get(FixTag.AlgoGroupName), reply.Get(FixTag.AlgoParamsSchema)));

			int.TryParse(reply.Get(FixTag.ExchangeOrderPosition), out int position);
			_exchangeOrders.Update(new ExchangeOrder_Descriptor(exchId, globalOrder, position, IsSet(reply, FixTag.Delete)));
		}

		#endregion

		#region Private

		private bool SendRequest(string exchId)
		{
			if (_userManager == null) return false;

			var userName = _userManager.UserName;
			if (string.IsNullOrEmpty(userName))
			{
				Logger.Log(LogLevel.Error, "Order type request for exchange " + exchId + " not sent. Username is blank or null.");
				return false;
			}

			var request = new FixMessage();
			request.Set(FixTag.MsgType, RequestMsgType);
			request.Set(FixTag.SenderCompID, userName);
			request.Set(FixTag.ExchangeSymbol, exchId);
			_replies.SendMessage(request, _userManager.InstrumentServerName, 1);
			return true;
		}

		private void OnReply(IL2Message msg)
		{
			try
			{
				if (msg is FixMessage reply)
				{
					ProcessReply(reply);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Error processing order type data", ex);
			}
		}

		/// <summary>
		/// Returns the record the table holds for the key after the merge, or the incoming one when
		/// the table dropped it as deleted.
		/// </summary>
		private static T Merge<T>(OrderManager_Table<T> table, T descriptor) where T : OrderDescriptorEvent<T>, IOrderDescriptor<T>
		{
			table.Update(descriptor);
			return (table[descriptor.PrimaryKey] as T) ?? descriptor;
		}

		private static bool IsSet(FixMessage msg, FixTag tag)
		{
			return msg.Get(tag) == "Y";
		}

		private readonly IUserManager _userManager;
		private readonly InterestHandler _replies;
		private readonly HashSet<string> _requested = new HashSet<string>();
		private readonly ExchangeOrders_Table _exchangeOrders = new ExchangeOrders_Table();
		private readonly OrderManager_Table<OrderTypeID_Descriptor> _orderTypes = new OrderManager_Table<OrderTypeID_Descriptor>();
		private readonly OrderManager_Table<TimeInForce_Descriptor> _timesInForce = new OrderManager_Table<TimeInForce_Descriptor>();
		private readonly OrderManager_Table<GlobalOrder_Descriptor> _globalOrders = new OrderManager_Table<GlobalOrder_Descriptor>();

		#endregion
	}
}
