/*
 * Time-in-force variants each render their own string through ToFIXString. A dated order formats
 * its date with a PoskeeperTimeService, while the cancel-only variant always returns the fixed
 * "GTC" value.
 */
namespace CALRIRIX.Business.Positions.Model
{
    using System;
    using Positions.Core;

    public abstract class TimeInForce
    {
        public abstract string ToFIXString();
    }

    public class GoodTillDate : TimeInForce
    {
        private readonly DateTime _dateTime;

        public GoodTillDate(DateTime dateTime)
        {
            this._dateTime = dateTime;
        }

        public DateTime DateTime
        {
            get { return this._dateTime; }
        }

        public override string ToFIXString()
        {
            // A new service is built on every call; none is cached on the object.
            IPoskeeperTimeService posKeeperTimeService = new PoskeeperTimeService();
            string tillValue = posKeeperTimeService.ToPoskeeperValue(this.DateTime);

            return tillValue;
        }
    }

    public class GoodTillCancelled : TimeInForce
    {
        public static string Value { get { return "GTC"; } }

        public override string ToFIXString()
        {
            return Value;
        }
    }
}
