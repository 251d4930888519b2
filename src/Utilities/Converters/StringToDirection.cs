/*
 * Maps a direction string to a TradeDirection value.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Utilities.Converters
{
    public class StringToDirection
    {
        /// <summary>
        /// StringToDirection
        /// </summary>
        public static TradeDirection GetDirection(string direction)
        {
            TradeDirection des = TradeDirection.Undefined;

            if (!string.IsNullOrEmpty(direction))
            {
                // Case-sensitive: "+" or "Buy" gives Buy, "-" or "Sale" gives Sale, and "buy" or
                // any other text stays Undefined.
                if ((direction == "+") || (direction == TradeDirection.Buy.ToString()))
                {
                    des = TradeDirection.Buy;
                }
                else if ((direction == "-") || (direction == TradeDirection.Sale.ToString()))

                {
                    des = TradeDirection.Sale;
                }
            }


            return des;
        }
    }
}
