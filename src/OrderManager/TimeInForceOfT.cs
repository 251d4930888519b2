/*
 * Binds a TimeInForce to a TimeInForceType. One shared T instance per closed generic type supplies
 * Type, TimeInForceID and ExpiresSameDay. StaticType exposes the type string without creating a
 * TimeInForce.
 */
using System;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class TimeInForce<T> : TimeInForce where T : TimeInForceType, new()
    {
        static T _type = new T();

        public static string StaticType
        {
            get { return _type.Type; }
        }

        public override string Type
        {
            get { return _type.Type; }
        }

        public override string TimeInForceID
        {
            get { return _type.TimeInForceID; }
        }

        public override bool ExpiresSameDay
        {
            get { return _type.ExpiresSameDay; }
        }
    }
}
