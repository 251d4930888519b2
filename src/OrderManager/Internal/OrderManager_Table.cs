/*
 * Keeps descriptors of one kind keyed by primary key and tells UpdateEvent subscribers about
 * changes. Update stores a descriptor whose key is new; otherwise it merges the descriptor into
 * the stored one and drops that entry when the merge left it deleted. Subscribers are then called
 * outside the lock with the incoming descriptor. The indexer returns the stored descriptor, or
 * null for an unknown key.
 */
namespace CALRIRIX.Business.OrderManager.Internal
{
	public class OrderManager_Table<T> where T : OrderDescriptorEvent<T>, IOrderDescriptor<T>
	{
		public event GeneralFunctionLibrary.Delegates.SingleParamDelegate<IOrderDescriptor<T>> UpdateEvent;

		#region Interface
		internal void Update(OrderDescriptorEvent<T> Descriptor)
		{
			bool bChanged = false;
			lock (_orders)
			{
				if (_orders.ContainsKey(Descriptor.PrimaryKey))
				{
					var exiting = _orders[Descriptor.PrimaryKey];
					bChanged = exiting.Update(Descriptor);
					if (exiting.Deleted)
					{
						// delete the descriptor from the list
						_orders.Remove(exiting.PrimaryKey);
					}
				}
				else
				{
					_orders.Add(Descriptor.PrimaryKey, Descriptor);
					bChanged = true;
				}
			}

			if (bChanged)
				FireUpdate(Descriptor);
		}
		#endregion

		#region framework

		public IOrderDescriptor<T> this[string key]
		{
			get
			{
				lock (_orders)
				{
					if (_orders.ContainsKey(key))
					{
						return _orders[key];
					}
				}
				return null;
			}
		}
		#endregion

		#region private functions

		private void FireUpdate(IOrderDescriptor<T> Descriptor)
		{
			GeneralFunctionLibrary.Delegates.SingleParamDelegate<IOrderDescriptor<T>> tmp = UpdateEvent;
			if (tmp != null)
			{
				// Handlers are called one by one from a snapshot, so one that throws stops those
				// after it.
				System.Delegate[] del = tmp.GetInvocationList();
				if (del != null)
				{
					foreach (GeneralFunctionLibrary.Delegates.SingleParamDelegate<IOrderDescriptor<T>> callback in del)
					{
						callback(Descriptor);
					}
				}
			}
		}
		#endregion

		#region members
		System.Collections.Generic.Dictionary<string, OrderDescriptorEvent<T>> _orders = new System.Collections.Generic.Dictionary<string, OrderDescriptorEvent<T>>();
		#endregion
	}
}
