/*
 * Describes an order as seen on one exchange, identified by a symbol suffix and a position and
 * linked to a global order descriptor. Its key and display name are read through the linked global
 * order rather than stored. It listens to that order's update event so that a deleted global order
 * marks this descriptor deleted too. Update merges another descriptor and moves the subscription
 * when the linked order changes.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager.Internal
{
	[DebuggerDisplay("{DisplayName}:{SymbolSfx}")]
	public class ExchangeOrder_Descriptor : Base_Descriptor<ExchangeOrder_Descriptor>
	{
		#region Constructors

		public ExchangeOrder_Descriptor(string strSymbolSfx, IOrderDescriptor<GlobalOrder_Descriptor> order, int position, Boolean bDeleted) : base("", "", bDeleted)
		{
			_position = position;
			_order = order;
			_symbolSfx = strSymbolSfx;

			if (_order != null)
			{       //order can be null if it is flagged with delete since exchange orders do not have a key so we use globalorder key
				_order.UpdateEvent += OnOrderUpdateEvent;
			}
		}

		#endregion
		#region Properties

		public override string PrimaryKey
		{
			get
			{
				if (_order != null)
				{
					return _order.PrimaryKey;
				}
				return null;
			}
		}

		public override string DisplayName
		{
			get
			{
				if (_order != null)
				{
					return _order.DisplayName;
				}
				return null;
			}
		}

		public string SymbolSfx
		{
			get
			{
				return _symbolSfx;
			}
		}

		public int Position
		{
			get
			{
				return _position;
			}
		}

		public GlobalOrder_Descriptor GlobalOrder
		{
			get
			{
				return _order as GlobalOrder_Descriptor;
			}
		}
		#endregion

		private void OnOrderUpdateEvent(object sender, EventArgs<GlobalOrder_Descriptor> e)
		{
			var g = e.Value;
			if (g != null && g == GlobalOrder)
			{
				if (g.Deleted)
				{
					// Merging a copy that differs only in its deleted flag lets base Update set
					// the flag and fire this descriptor's event once; the copy's own subscription
					// is dropped inside Update.
					Update(new ExchangeOrder_Descriptor(SymbolSfx, GlobalOrder, Position, g.Deleted));
				}
			}
		}

		#region OrderDescriptorEvent<T> interface methods

		public override bool Update(OrderDescriptorEvent<ExchangeOrder_Descriptor> other)
		{
			bool bReturn = false;
			if (other is ExchangeOrder_Descriptor OtherExOrder)
			{
				// The merged descriptor is discarded, so its own subscription is dropped.
				if (OtherExOrder != this && OtherExOrder._order != null)
				{
					OtherExOrder._order.UpdateEvent -= OtherExOrder.OnOrderUpdateEvent;
				}

				if (OtherExOrder.GlobalOrder != GlobalOrder)
				{
					if (_order != null)
					{
						_order.UpdateEvent -= OnOrderUpdateEvent;
					}

					_order = OtherExOrder.GlobalOrder;
					if (_order != null)
					{
						_order.UpdateEvent += OnOrderUpdateEvent;
					}
					bReturn = true;
				}

				if (OtherExOrder.SymbolSfx != SymbolSfx)
				{
					_symbolSfx = OtherExOrder.SymbolSfx;
					bReturn = true;
				}

				if (OtherExOrder.Position != Position)
				{
					_position = OtherExOrder.Position;
					bReturn = true;
				}
			}

			// Base Update fires the event itself when the name or flag changed, so the else branch
			// fires only for exchange-specific changes; for example, a Position change from 1 to 2
			// alone gets false from base and one event here.
			if (base.Update(other))
			{
				bReturn = true;
			}
			else if (bReturn)
			{
				FireUpdate();
			}

			return bReturn;
		}

		#endregion

		private IOrderDescriptor<GlobalOrder_Descriptor> _order;
		private int _position;
		private string _symbolSfx = "";
	}
}
