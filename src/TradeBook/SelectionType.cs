/*
 * Two small condition contracts, each of which reads a string Value. The list variant also carries
 * a SelectionType, whose zero default is None.
 */
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.TradeBook
{
    public enum SelectionType
    {
        None,
        Custom
    }

    public interface IConditionForList
    {
        SelectionType SelectionType { get; }
        string Value { get; }
    }

    public interface IConditionForRegExp
    {
        string Value { get; }
    }
}
