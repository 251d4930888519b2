/*
 * Copies an internal trade report's price and size into a BaseOrder as decimals and stamps it with
 * the local time of the copy.
 */
using System;
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business.TradeBook.DataModel
{
    public static class OrderMapper
    {
        public static void MapOrderTypeToBaseOrder(BaseOrder baseOrder, OrderType_InternalTradeReport oType)
        {
            baseOrder.Price = (decimal)oType.Price;
            baseOrder.SizeTotal = (decimal)oType.Size;
            baseOrder.LastUpdate = DateTime.Now;
        }
    }
}
