/*
 * Holds the date for a time-in-force setting, which can be read and set.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public interface ITimeInForce_Date
    {
        DateTime Date { get; set; }
    }
}
