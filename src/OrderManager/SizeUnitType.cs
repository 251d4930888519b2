/*
 * Lists the units in which an order size can be expressed, with None as the first value.
 */
namespace CALRIRIX.Business.OrderManager
{
    public enum SizeUnitType
    {
        None,
        Size,
        AmountPerPoint,
        AmountPerPointAbbreviation,
        Contracts,
        Shares,
        Pieces,
        ContractSize
    }
}
