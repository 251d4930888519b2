/*
 * Base for descriptors that announce their own changes. FireUpdate raises UpdateEvent with the
 * instance typed as its concrete class T, which the self-referencing constraint on T allows.
 */
using CALRIRIX.Business.TradeBook;
using System;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class OrderDescriptorEvent<T> : IOrderDescriptor<T> where T:OrderDescriptorEvent<T>
    {
        public event EventHandler<EventArgs<T>> UpdateEvent;

        protected void FireUpdate()
        {
            if (UpdateEvent != null)
            {
                UpdateEvent(this, new EventArgs<T>(this as T));
            }
        }

        public abstract string PrimaryKey { get; }
        public abstract string DisplayName { get; }
        public abstract bool Deleted { get;}

        public abstract bool Update(OrderDescriptorEvent<T> other);
    }
}
