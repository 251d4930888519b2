/*
 * Checks the order-model pieces without a server: how the nested order table picks default order
 * types and times in force and drops deleted entries, how a BaseOrder copies an execution report
 * into its fields, and which currency the order populator writes for an HS instrument. Each test
 * builds its inputs in place and asserts on the result directly.
 */
using System.Linq;
using CALRIRIX.Business.OrderManager.Internal;
using CALRIRIX.Business.OrderManager.Public;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class OrderModelTests
    {
        /// <summary>
        /// Builds a descriptor whose global order ID is "type-tif". The position ranks it against
        /// the exchange's other entries, and the false flag means not deleted.
        /// </summary>
        private static ExchangeOrder_Descriptor ExchangeOrder(string exchange, string orderType, string timeInForce, int position)
        {
            var global = new GlobalOrder_Descriptor(orderType + "-" + timeInForce, orderType + " " + timeInForce,
                new OrderTypeID_Descriptor(orderType, "Type " + orderType, orderType, false),
                new TimeInForce_Descriptor(timeInForce, "Tif " + timeInForce, timeInForce, false), false, null, null);
            return new ExchangeOrder_Descriptor(exchange, global, position, false);
        }

        [Fact]
        public void OrderTableDefaultsToTheLowestPositionAndDropsDeletedOrders()
        {
            // Positions 3, 2 and 1 go in. Type "1" holds the lowest position, so it becomes the
            // default type. Within type "2", time in force "0" at position 2 beats "1" at position
            // 3.
            var table = new NestedOrders_Table();
            table.UpdateOrders(ExchangeOrder("T", "2", "1", 3));
            table.UpdateOrders(ExchangeOrder("T", "2", "0", 2));
            ExchangeOrder_Descriptor market = ExchangeOrder("T", "1", "3", 1);
            table.UpdateOrders(market);

            Assert.Equal("1", table.DefaultOrderType);
            Assert.Equal("0", table.DefaultTimeInForce("2"));
            Assert.Equal(new[] { "0", "1" }, table.TimeInForce("2").Select(i => i.Data).OrderBy(d => d).ToArray());
            // An unknown order type gives an empty default but a null list.
            Assert.Equal("", table.DefaultTimeInForce("9"));
            Assert.Null(table.TimeInForce("9"));

            // Re-adding the same global order with the deleted flag removes type "1" entirely. The
            // default falls back to type "2", the lowest position left.
            table.UpdateOrders(new ExchangeOrder_Descriptor("T", market.GlobalOrder, 1, true));
            Assert.Equal("2", table.DefaultOrderType);
            Assert.Null(table.GetOrderType("1"));
        }

        [Fact]
        public void OrderIsInitialisedFromAnExecutionReport()
        {
            var report = new FixMessage();
            report.Set(FixTag.MsgType, "8");
            report.Set(FixTag.ClOrdID, "JS7-5");
            report.Set(FixTag.OrderID, "D100");
            report.Set(FixTag.OrdStatus, "1");
            report.Set(FixTag.Side, "2");
            report.Set(FixTag.Symbol, "VOD");
            report.Set(FixTag.SymbolSfx, "L");
            report.Set(FixTag.Account, "ABC12");
            report.Set(FixTag.OrderQty, "1000");
            report.Set(FixTag.CumQty, "400");
            report.Set(FixTag.LeavesQty, "600");
            report.Set(FixTag.Price, "101.5");

            // Side "2" is the FIX code for a sell. The quantities map to total, filled and left,
            // and a report with no parent details leaves IsParentOrder false.
            var order = new BaseOrder();
            order.Initialise(report);

            Assert.Equal("JS7-5", order.ClientOrderId);
            Assert.Equal("1", order.StatusCode);
            Assert.Equal(TradeDirection.Sell, order.Side.Direction);
            Assert.Equal("L", order.SymbolSfx);
            Assert.Equal("ABC12", order.Account);
            Assert.Equal(1000m, order.SizeTotal);
            Assert.Equal(400m, order.SizeFilled);
            Assert.Equal(600m, order.SizeLeft);
            Assert.Equal(101.5m, order.Price);
            Assert.False(order.IsParentOrder);
        }

        [Fact]
        public void AnHsOrderCarriesItsInstrumentsCurrency()
        {
            // BaseCur and Currency differ on purpose. The order must carry Currency (USD), not
            // BaseCur (EUR).
            var hs = new InstrumentDefinitionHS("NDX") { BaseCur = "EUR" };
            hs.Currency = CurrencyMappingFactory.Instance.GetCurrency("USD");
            var order = new FixMessage();
            using (var populator = new OrderPopulator())
                populator.Populate(order, hs);

            Assert.Equal("USD", order.Get(FixTag.Currency));
        }
    }
}
