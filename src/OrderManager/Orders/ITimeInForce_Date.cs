using System;
using L2.GeneralFunctionLibrary;
using L2.GeneralFunctionLibrary.EnumTypes;
using L2.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager.Orders
{
    public interface ITimeInForce_Date
    {
        /// <summary>
        /// The expiry date used for date-based time in force.
        /// </summary>
        DateTime Date { get; set; }
    }
}
