/*
 * Provides the Good For Day time in force, whose expiry is stored in UTC and exposed in local
 * time. The expiry defaults to 17:00 today. The class only recognises OTC BaseOrders whose
 * time-in-force string is "0", takes the expiry from the order, and writes it to FIX as
 * UtcExpireDateTime. It fails validation once that time has passed.
 */
using System;

using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Business.Positions.Model;
using CALRIRIX.GeneralFunctionLibrary.Fix;


namespace CALRIRIX.Business.OrderManager
{
	public class TimeInForce_GFD : TimeInForce<TimeInForceTypeGFD>, ITimeInForce_Date
	{
		public TimeInForce_GFD()
		{
			// Converts local 17:00 today to UTC. An instance created after 17:00 local time
			// therefore fails Validate until Date is moved forward.
			_dtDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0).ToUniversalTime();
		}

		private DateTime _dtDate;

		internal override string DisplayName
		{
			get { return "Good For Day"; }
		}

		public DateTime Date
		{
			get { return _dtDate.ToLocalTime(); }
			set
			{
				_dtDate = value.ToUniversalTime();
				FireValidationChanged();
			}
		}

		public static TimeInForce CreateInstance(object[] o)
		{
			return new TimeInForce_GFD();
		}


		public static TimeInForce IsTimeInForce(IOrder orgOrder)
		{
			BaseOrder bOrder = orgOrder as BaseOrder;
			if (bOrder != null && bOrder.IsOTC && bOrder.TimeInForceAsString == "0")
			{
				TimeInForce tif = new TimeInForce_GFD();
				tif.ProcessOrder(orgOrder);
				return tif;
			}
			return null;
		}

		public override string ToString()
		{
			return DisplayName + " " + _dtDate.ToLocalTime().ToString("HH:mm");
		}

		internal override void ProcessFixMessage(ref FixMessage msg, InstrumentDefinitionClass Def)
		{
			msg.Set(FixTag.UtcExpireDateTime, _dtDate.ToString("yyyyMMdd-HH:mm:ss.fff"));
			base.ProcessFixMessage(ref msg, Def);
		}
		/// <summary>
		/// For a BaseOrder, ExpirationTime overwrites any date taken from a
		/// WorkingOrderDefinition's GoodTillDate. Each assignment goes through Date, which converts
		/// the value to UTC.
		/// </summary>
		internal override void ProcessOrder(IOrder orgOrder)
		{
			if (orgOrder is WorkingOrderDefinition)
			{
				var wOrder = orgOrder as WorkingOrderDefinition;
				var timeInForce = wOrder.GoodUntil;
				if (timeInForce is GoodTillDate)
				{
					var tif = timeInForce as GoodTillDate;
					Date = tif.DateTime;
				}
			}

			if (orgOrder is BaseOrder)
			{
				var o = orgOrder as BaseOrder;
				Date = o.ExpirationTime;
			}

			base.ProcessOrder(orgOrder);
		}

		protected override bool Validate()
		{
			bool baseValid = base.Validate();
            return baseValid && _dtDate >= DateTime.Now.ToUniversalTime();
		}
	}
}
