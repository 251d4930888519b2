/*
 * Read-only view of an open position or order covering prices, stop and limit settings, size,
 * direction, instrument, timing and account. Update refreshes it from a PosKeeperEntry, and
 * OrderUpdateEvent passes two IOrder arguments. GetAttribute reads an attribute by name, and
 * GetPrimaryKey returns a key string.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.Positions.XMLBinding;



namespace CALRIRIX.Business
{
    public interface IOpenPositionDefinition
    {
        string Name { get; }
        string Price { get; }
        string StopPrice { get; }
        string LimitPrice { get; }
        /// <summary>
        /// StopType is text and StopTypeEx is the StopType enum; StopTypeText defines the text
        /// codes named after each enum member.
        /// </summary>
        string StopType {get;} 
        StopType StopTypeEx {get; }
        string TrailingStopDistance { get; }
        string TrailingStopIncrement { get; }
        string Quantity { get; }
        string DealType { get; }
        string Direction { get; }
        string Prompt { get; }
        string OrderCurrencyName { get; }
        string MarketCommodity { get; }
        string LotSize { get; }
        bool IsShare { get; }
        bool IsContract { get; }
        /// <summary>
        /// Nullable, so an entry may have no date or order time.
        /// </summary>
        DateTime? Date { get; }
        TimeSpan? OrderTime { get; }
        string Channel { get; }
        string StopLimitStatus { get; }
        event TwoParamsDelegate<IOrder, IOrder> OrderUpdateEvent;
        decimal OpenLevelDecimal { get; }
        string Period { get; }
        Currency Currency { get;  }
        /// <summary>
        /// Direction is also exposed as text through Direction.
        /// </summary>
        bool bDirection { get; }
        bool Deleted { get; }
        decimal ScaleFactor { get; }
        bool SmartRouted { get; }
        string Account { get; }
        string Symbol { get; }
        bool DisableCloseEditForIGFX  { get; }
        string DealID { get; }
        string SymbolSfx { get; }
        bool IsPositionLocked { get; }

        string GetPrimaryKey();


        /// <summary>
        /// Redeclaring ToString adds no duty, since every class already inherits object's ToString.
        /// </summary>
        string ToString();
        void Update(PosKeeperEntry message);
        string GetAttribute(string att);
        string LRPremiumFactor { get; }

        string Knockout { get; }
    }
}
