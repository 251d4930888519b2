/*
 * Gives read and write access to the L2Order_Fix attached to an order.
 */
using CALRIRIX.GeneralFunctionLibrary;


namespace CALRIRIX.Business
{
    public interface IOrderProperty
    {
        L2Order_Fix L2Order { get; set; }
    }
}
