/*
 * Keeps exchange order descriptors grouped by symbol suffix and then by primary key, together with
 * per-suffix lists of subscriber callbacks. Update is the entry point: it adds, merges or removes
 * an incoming descriptor and notifies that suffix's subscribers. desc_UpdateEvent reacts to events
 * raised by stored descriptors themselves and drops those that became deleted. The outer
 * dictionary is locked before an inner one, and callbacks are copied under their own lock and
 * invoked outside all locks.
 */
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.OrderManager.Internal
{
	public class ExchangeOrders_Table
	{
		#region Functions
		/// <summary>
		/// Adds the callback for the suffix, throwing on an empty suffix, a null callback or a
		/// repeat registration, and returns a copy of the orders already stored for that suffix, or
		/// null if none were ever stored.
		/// </summary>
		internal IList<ExchangeOrder_Descriptor> RegisterInterest(string sfx, SingleParamDelegate<ExchangeOrder_Descriptor> callback)
		{
			if (sfx == null || sfx.Length == 0)
			{
				throw new InvalidOperationException("invalid ExchangeID");
			}

			if (callback == null)
			{
				throw new InvalidOperationException("invalid callback delegate");
			}

			lock (_callbacks)
			{
				if (_callbacks.ContainsKey(sfx))
				{
					if (_callbacks[sfx].Contains(callback))
					{
						throw new InvalidOperationException("callback already added to table");
					}
					else
					{
						_callbacks[sfx].Add(callback);
					}
				}
				else
				{
					List<SingleParamDelegate<ExchangeOrder_Descriptor>> del = new List<SingleParamDelegate<ExchangeOrder_Descriptor>>();
					del.Add(callback);

					_callbacks.Add(sfx, del);
				}
			}

			return (Orders(sfx));
		}

		/// <summary>
		/// Unregistering a callback that was never registered does nothing, and an emptied callback
		/// list stays in the dictionary.
		/// </summary>
		internal void UnregisterInterest(string sfx, SingleParamDelegate<ExchangeOrder_Descriptor> callback)
		{
			if (sfx == null || sfx.Length == 0)
			{
				throw new InvalidOperationException("invalid ExchangeID");
			}

			if (callback == null)
			{
				throw new InvalidOperationException("invalid callback delegate");
			}

			lock (_callbacks)
			{
				if (!_callbacks.ContainsKey(sfx))
					return;

				if (!_callbacks[sfx].Contains(callback))
					return;

				_callbacks[sfx].Remove(callback);
			}
		}

		/// <summary>
		/// Suffix entries are never removed, so a suffix whose orders were all deleted yields an
		/// empty list rather than null.
		/// </summary>
		public IList<ExchangeOrder_Descriptor> Orders(string sfx)
		{
			lock (_orders)
			{
				if (_orders.ContainsKey(sfx))
				{
					System.Collections.Generic.IDictionary<string, ExchangeOrder_Descriptor> dictionary = _orders[sfx];
					lock (dictionary)
					{
						return new List<ExchangeOrder_Descriptor>(dictionary.Values);
					}
				}

				return null;
			}
		}
		#endregion

		#region Properties
		internal int Count
		{
			get
			{
				var cnt = 0;

				lock (_orders)
				{
					foreach (System.Collections.Generic.IDictionary<string, ExchangeOrder_Descriptor> or in _orders.Values)
					{
						cnt += or.Count;
					}
				}

				return cnt;
			}
		}
		#endregion

		#region Data
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, ExchangeOrder_Descriptor>> _orders = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, ExchangeOrder_Descriptor>>();
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SingleParamDelegate<ExchangeOrder_Descriptor>>> _callbacks = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SingleParamDelegate<ExchangeOrder_Descriptor>>>();
		#endregion

		#region Interface
		/// <summary>
		/// There are three cases. A stored key is merged, and it is removed first when the incoming
		/// descriptor is deleted. An unknown key is stored as the incoming instance itself. An
		/// unknown deleted descriptor is ignored and notifies nobody. Subscribers get the incoming
		/// descriptor, not the stored one.
		/// </summary>
		internal void Update(ExchangeOrder_Descriptor desc)
		{
			Boolean bChanged = false;

			lock (_orders)
			{
				if (_orders.ContainsKey(desc.SymbolSfx))
				{
					System.Collections.Generic.IDictionary<string, ExchangeOrder_Descriptor> dictionary = _orders[desc.SymbolSfx];
					lock (dictionary)
					{
						if (dictionary.ContainsKey(desc.PrimaryKey))
						{
							var exiting = dictionary[desc.PrimaryKey];
							if (desc.Deleted)
							{
								exiting.UpdateEvent -= desc_UpdateEvent;             // unregister to leave no dangling references
								dictionary.Remove(exiting.PrimaryKey);
								bChanged = true;
							}

							// The handler is detached while merging so the event fired by the
							// stored descriptor's own Update does not re-enter desc_UpdateEvent
							// under these locks; it is reattached only when the order stays live.
							exiting.UpdateEvent -= desc_UpdateEvent;
							bChanged |= exiting.Update(desc);
							if (!desc.Deleted)
								exiting.UpdateEvent += desc_UpdateEvent;
						}
						else //new order
						{
							if (!desc.Deleted)
							{
								dictionary.Add(desc.PrimaryKey, desc);
								desc.UpdateEvent += desc_UpdateEvent;
								bChanged = true;
							}
						}
					}
				}
				else    //new order
				{
					if (!desc.Deleted)
					{
						var order = new System.Collections.Generic.Dictionary<string, ExchangeOrder_Descriptor>();
						order.Add(desc.PrimaryKey, desc);
						_orders.Add(desc.SymbolSfx, order);
						desc.UpdateEvent += desc_UpdateEvent;
						bChanged = true;
					}
				}
			}
			if (bChanged)
			{
				// The list is a copy, so a callback may register or unregister without disturbing
				// this loop.
				var l = CallbackList(desc.SymbolSfx);
				if (l != null)
				{
					foreach (var cb in l)
					{
						cb(desc);
					}
				}
			}
		}
		#endregion

		#region private functions

		/// <summary>
		/// Runs when a stored descriptor changes on its own, for example when its global order is
		/// deleted. A deleted entry is unsubscribed and removed, and the stored instance is passed
		/// to subscribers whenever it was found.
		/// </summary>
		private void desc_UpdateEvent(object sender, EventArgs<ExchangeOrder_Descriptor> e)
		{
			ExchangeOrder_Descriptor objchngedDesc = e.Value;
			ExchangeOrder_Descriptor orginalDesc = null;
			lock (_orders)
			{
				var dictionary = _orders[objchngedDesc.SymbolSfx];
				lock (dictionary)
				{
					if (dictionary.TryGetValue(objchngedDesc.PrimaryKey, out orginalDesc))
					{
						if (orginalDesc.Deleted)
						{
							orginalDesc.UpdateEvent -= desc_UpdateEvent;
							dictionary.Remove(orginalDesc.PrimaryKey);
						}
					}
				}
			}

			if (orginalDesc != null)
			{
				var l = CallbackList(objchngedDesc.SymbolSfx);
				if (l != null)
				{
					foreach (var cb in l)
					{
						cb(orginalDesc);
					}
				}
			}
		}

		private System.Collections.Generic.List<SingleParamDelegate<ExchangeOrder_Descriptor>> CallbackList(string strSymbolSfx)
		{
			lock (_callbacks)
			{
				if (_callbacks.TryGetValue(strSymbolSfx, out System.Collections.Generic.List<SingleParamDelegate<ExchangeOrder_Descriptor>> l))
				{
					return new System.Collections.Generic.List<SingleParamDelegate<ExchangeOrder_Descriptor>>(l);
				}
			}

			return null;
		}
		#endregion
	}
}
