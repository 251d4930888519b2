using System.Diagnostics;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// OTC deal at the dealer's current quote (FIX OrdType "1"). The optional price is the quote
    /// the client saw; it is sent as the OTC price when given and left off otherwise.
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {OptionalPrice}")]
    public class OrderType_AtQuote : OrderType_OTC, IValidatable
    {
        #region constructors
        public OrderType_AtQuote(PositionDefinition pos) : base(pos) { }
        public OrderType_AtQuote(InstrumentDefinitionOTC def) : base(def) { }
        #endregion

        #region static members
        internal override string DisplayName { get { return "At Quote"; } }

        internal override string OrderTypeID { get { return "1"; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            base.ProcessFixMessage(ref Msg, Def);
            // The base always writes the OTC price; without a price there is none to send.
            if (double.IsNaN(OptionalPrice))
            {
                Msg.Remove(FixTag.Price);
            }
        }
        #endregion

        public static string Type
        {
            get { return "AQ"; }
        }

        /// <summary>
        /// Accepts a position or an OTC definition. Anything else, including null, returns null.
        /// </summary>
        public static OrderType CreateInstance(object[] o)
        {
            if (o[0] is PositionDefinition)
            {
                return new OrderType_AtQuote(o[0] as PositionDefinition);
            }
            if (o[0] is InstrumentDefinitionOTC)
            {
                return new OrderType_AtQuote(o[0] as InstrumentDefinitionOTC);
            }
            return null;
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                if ((o.IsOTC) &&
                    (o.OrderTypeAsString == "1"))
                {
                    OrderType ot = new OrderType_AtQuote((InstrumentDefinitionOTC)null);
                    ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }
            return null;
        }

        /// <summary>
        /// The quoted price the deal is asked at; NaN when none is given.
        /// </summary>
        public double OptionalPrice
        {
            get
            {
                return Price;
            }
            set
            {
                Price = value;
            }
        }
    }
}
