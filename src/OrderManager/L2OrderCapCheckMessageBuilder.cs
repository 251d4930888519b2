/*
 * Turns an L2 order into a cap check request. The order's stored FIX text goes through the order's
 * own private processing and is parsed into the message. The message then gets metadata, prices,
 * physical trade override and positions, loses ClOrdID and is retyped as UCAP. Each request takes
 * a SenderSubID from a counter shared by every builder in the process.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;
using System.Globalization;

namespace CALRIRIX.Business.OrderManager
{
    public class L2OrderCapCheckMessageBuilder : CapCheckMessageBuilder
    {
        /// <summary>
        /// Static, so it is shared across instances: the first message built carries 1, the next 2.
        /// </summary>
        static int _capCheckId = 0;
        private readonly IL2Order_Fix _order;

        public L2OrderCapCheckMessageBuilder(IL2Order_Fix order)
        {
            if (order == null)
                throw new ArgumentNullException("order");

            this._order = order;
        }

        protected override void BuildMessage(FixMessage msg)
        {
            string capCheckOrder = _order.Order;
            _order.PrivateProcessOrder(ref capCheckOrder);

            msg.Parse(capCheckOrder);

            _order.ProcessMetaData(msg);
            _order.SetOrderPrices(msg);

           

            msg.Remove(FixTag.ClOrdID);
           
            _order.SetPhysicalTradeOverride(msg);

            //Set the MsgType
            msg.Set(FixTag.MsgType, "UCAP");                
           
            _order.SetPositionList(msg);
            
            //Used to generate a cap check request message id
            //Made static so increments each time
            msg.Set(FixTag.SenderSubID, (++_capCheckId).ToString(CultureInfo.InvariantCulture));

            if(_order.LimitDistance != 0)
                msg.Set(FixTag.RelativeLimitAction, new StopLimitActionTypeNew().Code);
            if (_order.StopDistance != 0)
                msg.Set(FixTag.RelativeStopAction, new StopLimitActionTypeNew().Code);

            SetPrompt(msg, _order.Instrument?.StrategyDescription);
        }

        private void SetPrompt(FixMessage msg, string strategy)
        {
            if (strategy != null)
            {
                msg.Set(FixTag.ExecInst_2156, strategy);
            }
        }
    }
}
