/*
 * The read-only details a margin request draws on: deal id, symbol, name, account, expiry, price,
 * quantity, channel, stop type, the order and base currencies, and a currency converter.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.Positions.PositionTypes
{
    public interface IPositionMarginRequest
    {
        string DealID 
        {
            get;
        }

        string Symbol
        {
            get;
        }
        string Name
        {
            get;
        }

        string Account
        {
            get;
        }
        string ContractExpiryDate
        {
            get;
        }
        /// <summary>
        /// Price and Quantity are strings, so callers must parse them before doing arithmetic.
        /// </summary>
        string Price
        {
            get;
        }
        string Quantity
        {
            get;
        }
        string Channel
        {
            get;
        }

        StopType StopTypeEx
        {
            get;
        }

        Currency OrderCurrency
        {
            get;
        }

        Currency BaseCurrency
        {
            get;
        }

        ICurrencyConverter CurrencyConverter 
        {
            get;
        }
    }
}
