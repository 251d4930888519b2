/*
 * Provides the Good till Date time in force, whose expiry is kept as a local DateTime and defaults
 * to 17:00 today. ProcessOrder copies a BaseOrder's ExpirationTime into Date. One FIX overload
 * sends a UTC expire timestamp plus a local yyyyMMdd ExpireDate. The overload taking an Order
 * instead sends that order's ServerSideExpiryTime unchanged and sets no ExpireDate.
 */
using System;
using System.Diagnostics;

using CALRIRIX.Business.Positions.Model;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Fix;


namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}")]
	public class TimeInForce_GTD : TimeInForce<TimeInForceTypeGTD>, ITimeInForce_Date
	{
		#region Implementation of ITimeInForce_Date

		public TimeInForce_GTD()
		{
			_dtDateLocal = DateTime.Today.Add(new TimeSpan(17, 0, 0));
		}

		DateTime _dtDateLocal;

		public DateTime Date
		{
		    get => _dtDateLocal;
		    set
		    {
		        _dtDateLocal = value;
		        FireValidationChanged();
		    }
		}

		#endregion

		internal override string DisplayName
		{
			get { return "Good till Date"; }
		}


		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_GTD();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			return BasicTimeInForceFromOrder(orgOrder);
		}

		public override string ToString()
		{
			// The date follows the display name with no space between them.
			return DisplayName + _dtDateLocal.ToString("dd/MM/yyyy");
		}

		internal override void ProcessFixMessage(ref FixMessage msg, InstrumentDefinitionClass Def)
		{
			// ToUniversalTime treats a value of Unspecified kind as local, so any assigned date is
			// shifted by this machine's UTC offset.
			DateTime tmpUtc = _dtDateLocal.ToUniversalTime();
			msg.Set(FixTag.UtcExpireDateTime, tmpUtc.ToString("yyyyMMdd-HH:mm:ss.fff"));
			msg.Set(FixTag.ExpireDate, _dtDateLocal.ToString("yyyyMMdd"));
			base.ProcessFixMessage(ref msg, Def);
		}
		internal override void ProcessFixMessage(ref FixMessage msg, InstrumentDefinitionClass Def, Order order)
		{
			msg.Set(FixTag.UtcExpireDateTime, order.ServerSideExpiryTime);
			base.ProcessFixMessage(ref msg, Def);
		}
		#region Overrides of TimeInForce

		internal override void ProcessOrder(IOrder orgOrder)
		{
			if (orgOrder is BaseOrder)
			{
				var o = orgOrder as BaseOrder;
				Date = o.ExpirationTime;
			}
			base.ProcessOrder(orgOrder);
		}

		#endregion
	}
}
