/*
 * Describes a global order that links an order type descriptor and a time-in-force descriptor and
 * subscribes to both of their update events. When either linked descriptor reports itself deleted,
 * the order marks itself deleted by merging a deleted copy of itself, which fires its own update
 * event. Exchange order descriptors listening to that event then mark themselves deleted in turn.
 * Update first merges the four own fields, moving subscriptions when a linked descriptor is
 * replaced, then merges the base name and flag, and fires at most one event.
 */
using System;
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager.Internal
{
	[DebuggerDisplay("{DisplayName}")]

	public class GlobalOrder_Descriptor : Base_Descriptor<GlobalOrder_Descriptor>
	{
		#region Constructors

		public GlobalOrder_Descriptor(string primaryKey, string displayName,
								IOrderDescriptor<OrderTypeID_Descriptor> orderTypeIdDescriptor,
								IOrderDescriptor<TimeInForce_Descriptor> timeInForceOrderDescriptor,
								Boolean isDeleted, string groupName, string paramsSchema) : base(primaryKey, displayName, isDeleted)
		{
			_orderTypeIdDescriptor = orderTypeIdDescriptor;
			_timeInForceOrderDescriptor = timeInForceOrderDescriptor;
			_groupName = groupName;
			_paramsSchema = paramsSchema;

			if (_orderTypeIdDescriptor != null)
				_orderTypeIdDescriptor.UpdateEvent += OrderTypeIdDescriptorOnUpdateEvent;
			if (_timeInForceOrderDescriptor != null)
				_timeInForceOrderDescriptor.UpdateEvent += TimeInForceOrderDescriptorOnUpdateEvent;
		}

		#endregion

		#region Event Handlers
		private void TimeInForceOrderDescriptorOnUpdateEvent(object sender, EventArgs<TimeInForce_Descriptor> e)
		{
			var newTimeInForceDescriptor = e.Value;
			// Events from any descriptor other than the one currently linked are ignored.
			if (newTimeInForceDescriptor == null || newTimeInForceDescriptor != TIF) return;

			if (newTimeInForceDescriptor.Deleted)
			{
				// The copy matches every field but the deleted flag, so the helpers in Update find
				// nothing to change and only base Update acts, setting the flag and firing the
				// event.
				Update(new GlobalOrder_Descriptor(PrimaryKey, DisplayName, OrderType, TIF, true, GroupName, ParamsSchema));
			}
		}

		private void OrderTypeIdDescriptorOnUpdateEvent(object sender, EventArgs<OrderTypeID_Descriptor> e)
		{
			var newOrderTypeIdDescriptor = e.Value;
			if (newOrderTypeIdDescriptor == null || newOrderTypeIdDescriptor != OrderType) return;
			if (newOrderTypeIdDescriptor.Deleted)
			{
				Update(new GlobalOrder_Descriptor(PrimaryKey, DisplayName, OrderType, TIF, true, GroupName, ParamsSchema));
			}
		}
		#endregion
		#region Properties

		public OrderTypeID_Descriptor OrderType
		{
			get
			{
				// The as cast yields null when the linked descriptor is not an
				// OrderTypeID_Descriptor, and the Update helpers compare through these casts.
				return _orderTypeIdDescriptor as OrderTypeID_Descriptor;
			}
		}

		public TimeInForce_Descriptor TIF
		{
			get
			{
				return _timeInForceOrderDescriptor as TimeInForce_Descriptor;
			}
		}

		public string GroupName
		{
			get
			{
				return _groupName;
			}
		}

		public string ParamsSchema
		{
			get
			{
				return _paramsSchema;
			}
		}
		#endregion

		#region OrderDescriptorEvent<T> interface methods

		public override bool Update(OrderDescriptorEvent<GlobalOrder_Descriptor> orderDescriptorEvent)
		{
			var isChanged = false;
			if (orderDescriptorEvent is GlobalOrder_Descriptor globalOrderDescriptor)
			{
				UpdateOrderTypeIdDescriptor(globalOrderDescriptor, ref isChanged);
				UpdateTimeInForceOrderDescriptor(globalOrderDescriptor, ref isChanged);
				UpdateGroupName(globalOrderDescriptor, ref isChanged);
				UpdateParamsSchema(globalOrderDescriptor, ref isChanged);
			}

			// Base Update fires when it changes something; otherwise the event fires here only if
			// one of the four own fields changed, so each call raises at most one event.
			if (base.Update(orderDescriptorEvent))
			{
				isChanged = true;
			}
			else if (isChanged)
			{
				FireUpdate();
			}

			return isChanged;
		}

		/// <summary>
		/// The old descriptor's handler is detached before it is replaced, so a later deletion of
		/// the old type no longer deletes this order.
		/// </summary>
		private void UpdateOrderTypeIdDescriptor(GlobalOrder_Descriptor globalOrderDescriptor, ref bool isChanged)
		{
			if (globalOrderDescriptor.OrderType == OrderType) return;

			if (_orderTypeIdDescriptor != null)
			{
				_orderTypeIdDescriptor.UpdateEvent -= OrderTypeIdDescriptorOnUpdateEvent;
			}

			_orderTypeIdDescriptor = globalOrderDescriptor.OrderType;
			if (_orderTypeIdDescriptor != null)
			{
				_orderTypeIdDescriptor.UpdateEvent += OrderTypeIdDescriptorOnUpdateEvent;
			}

			isChanged = true;
		}

		private void UpdateTimeInForceOrderDescriptor(GlobalOrder_Descriptor globalOrderDescriptor, ref bool isChanged)
		{
			if (globalOrderDescriptor.TIF == TIF) return;

			if (_timeInForceOrderDescriptor != null)
			{
				_timeInForceOrderDescriptor.UpdateEvent -= TimeInForceOrderDescriptorOnUpdateEvent;
			}

			_timeInForceOrderDescriptor = globalOrderDescriptor.TIF;
			if (_timeInForceOrderDescriptor != null)
			{
				_timeInForceOrderDescriptor.UpdateEvent += TimeInForceOrderDescriptorOnUpdateEvent;
			}

			isChanged = true;
		}

		private void UpdateGroupName(GlobalOrder_Descriptor globalOrderDescriptor, ref bool isChanged)
		{
			// String equality is by value and two nulls count as equal, so only a real change sets
			// isChanged.
			if (globalOrderDescriptor.GroupName == GroupName) return;
			_groupName = globalOrderDescriptor.GroupName;
			isChanged = true;
		}

		private void UpdateParamsSchema(GlobalOrder_Descriptor globalOrderDescriptor, ref bool isChanged)
		{
			if (globalOrderDescriptor.ParamsSchema == ParamsSchema) return;
			_paramsSchema = globalOrderDescriptor.ParamsSchema;
			isChanged = true;
		}
		#endregion

		private IOrderDescriptor<OrderTypeID_Descriptor> _orderTypeIdDescriptor;
		private IOrderDescriptor<TimeInForce_Descriptor> _timeInForceOrderDescriptor;
		private string _groupName;
		private string _paramsSchema;
	}
}
