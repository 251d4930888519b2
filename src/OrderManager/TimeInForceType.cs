/*
 * Describes a time-in-force kind through two abstract core properties; the public Type and
 * TimeInForceID simply read them. ExpiresSameDay is true unless a subclass overrides it.
 */
using System;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class TimeInForceType
    {
        protected abstract string TypeCore { get; }
        protected abstract string TimeInForceIDCore { get; }

        public string TimeInForceID
        {
            get { return TimeInForceIDCore; }
        }

        public string Type
        {
            get { return TypeCore; }
        }

        public virtual bool ExpiresSameDay
        {
            get { return true; }
        }
    }
}
