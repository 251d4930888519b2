/*
 * Base for time-in-force choices that can be validated and written to FIX messages. Subclasses
 * supply the display name, type, FIX value and same-day expiry. By default both ProcessFixMessage
 * overloads set the TimeInForce tag from TimeInForceID. BasicTimeInForceFromOrder recreates an
 * instance through ClassFactory from an order's time-in-force string and passes the order to
 * ProcessOrder.
 */
using System;
using System.Diagnostics;

using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Business.Positions.Model;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.OrderManager.TimeInForces;

namespace CALRIRIX.Business.OrderManager
{
	[DebuggerDisplay("{DisplayName}({TimeInForceID})")]
	public abstract class TimeInForce : IValidatable
	{
		public event TwoParamsDelegate<IValidatable, bool> ValidationChanged;
		protected string _validationError;
		internal abstract string DisplayName { get; }
		public abstract string Type { get; }
		public abstract string TimeInForceID { get; }
		public abstract bool ExpiresSameDay { get; }

		/// <summary>
		/// Calls Validate on every read, so the validation work is repeated each time.
		/// </summary>
		public bool IsValid
		{
			get { return Validate(); }
		}

		internal virtual void ProcessFixMessage(ref FixMessage msg, InstrumentDefinitionClass Def)
		{
			msg.Set(FixTag.TimeInForce, TimeInForceID);
		}
		internal virtual void ProcessFixMessage(ref FixMessage msg, InstrumentDefinitionClass Def, Order order)
		{
			msg.Set(FixTag.TimeInForce, TimeInForceID);
		}

		internal virtual void ProcessOrder(IOrder orgOrder) {}

		protected TimeInForce()
		{
		}

		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Copies the handler to a local first so a handler removed on another thread between the
		/// check and the call cannot cause a null invocation; listeners receive a freshly computed
		/// IsValid.
		/// </summary>
		protected void FireValidationChanged()
		{
			var oHandler = ValidationChanged;
			if (oHandler != null)
			{
				oHandler(this, IsValid);
			}
		}


		/// <summary>
		/// The base rule accepts everything and clears the error text.
		/// </summary>
		protected virtual bool Validate()
		{
			_validationError = "";
			return true;
		}

		/// <summary>
		/// Returns null when the order is not a BaseOrder or when ClassFactory yields nothing that
		/// is a TimeInForce.
		/// </summary>
		protected static TimeInForce BasicTimeInForceFromOrder(IOrder order)
		{
			TimeInForce tif = null;
			BaseOrder bOrder = order as BaseOrder;
			if (bOrder != null)
			{
				tif = ClassFactory.CreateInstance(bOrder.TimeInForceAsString) as TimeInForce;
				if (tif != null)
					tif.ProcessOrder(order);
			}
			return tif;
		}
	}
}
