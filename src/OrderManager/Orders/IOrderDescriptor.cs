/*
 * Two order contracts. The first is a generic descriptor with a primary key, a display name and a
 * deleted flag, which raises UpdateEvent carrying its payload. The second is an order's identity
 * (deal, account, symbol and suffix, stop type and smart routing), whose update event passes two
 * IOrder values.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public interface IOrderDescriptor<T> where T : class
    {
        event EventHandler<EventArgs<T>> UpdateEvent;
        string PrimaryKey { get; }
        string DisplayName { get; }
        bool Deleted { get; }
    }

    public interface IOrder
    {
        event TwoParamsDelegate<IOrder, IOrder> OrderUpdateEvent;

        string DealID { get; }
        string Account { get; }
        string Symbol { get; }
        string SymbolSfx { get; }
        string Name { get; }
        bool SmartRouted { get; }
        string StopType { get; }
    }
}
