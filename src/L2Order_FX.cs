/*
 * Builds FX orders on top of the FIX order class. CreateInstance accepts a panel BaseOrder flagged
 * IsFX or a forex instrument definition. The resulting order adds the dated-account flag and a
 * <USERNAME> client ID to new single orders and strips SettlType from every message made by
 * CreateMessage. On cancels it sets the client ID from the base order's client.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business
{
    // FX order inherits from FIX order.

    #region FXOrder
    public class L2Order_FX : L2Order_Fix
    {
        protected L2Order_FX(L2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService) :
            base((IL2OrderManager)orderManager, orderDetails, userManager, instrumentDefinitionService)
        {
            PrivateInit();
        }

        private void PrivateInit()
        {
            if (BaseOrder != null)
            {
            }
        }

        public override void InitialiseOrder()
        {
            base.InitialiseOrder();

            PrivateInit();
        }

        protected override void NewSingleOrder(ref FixMessage msg)
        {
            base.NewSingleOrder(ref msg);

            msg.Set(FixTag.DatedAccount, DatedAccount);
            // L2OrderManager.PrivateProcessOrder replaces this placeholder with the account
            // manager's user name when the text is sent through PlaceOrder or SendMessage.
            msg.Set(FixTag.ClientID, "<USERNAME>");
        }

        protected override FixMessage CreateMessage()
        {
            FixMessage msg = base.CreateMessage();
            // Removes SettlType whatever the base class put in, so FX messages carry no settlement
            // type.
            msg.Remove(FixTag.SettlType);

            return msg;
        }

        protected override void OrderAmend(ref FixMessage msg)
        {
            base.OrderAmend(ref msg);
        }

        #region internal

        internal static L2Order CreateInstance(L2OrderManager order_man, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            if (OrderSupported(order_details))
            {
                return new L2Order_FX(order_man, order_details, userManager, instrumentDefinitionService);
            }

            return null;
        }

        /// <summary>
        /// Accepts a BaseOrder with IsFX set or an InstrumentDefinitionForex; anything else,
        /// including null, gives false.
        /// </summary>
        internal static bool OrderSupported(object order_details)
        {
            // panel order
            BaseOrder temp_order = order_details as BaseOrder;
            if (temp_order != null && temp_order.IsFX)
                return true;

            else if (order_details is InstrumentDefinitionForex)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a forex definition on a tradable exchange yields the FX type. Every other case
        /// returns null, so SupportedOrderTypes skips this entry.
        /// </summary>
        internal static Type TradableType(InstrumentDefinitionClass testobject)
        {
            InstrumentDefinitionForex temp = testobject as InstrumentDefinitionForex;
            if (temp != null)
            {
                if (temp.Exchange.Tradable)
                {
                    return typeof(L2Order_FX);
                }
             }

            return null;
        }


        #endregion
        #endregion

        /// <summary>
        /// Resolves the Dated flag as "Y" or "N". For a profile it uses the first account key its
        /// map enumerates, and for an account definition it uses that account. When neither yields
        /// an account, including when the profile map is empty, it falls back to the master
        /// account.
        /// </summary>
        private string DatedAccount
        {
            get
            {
                bool bDated = false;

                AccountDefinition acc = null;

                ProfileDefinition profile = AccountProfile as ProfileDefinition;

                if (profile != null)
                {
                    var keys = profile.map.Keys.GetEnumerator();
                    if (keys.MoveNext())
                        acc = keys.Current;
                }
                else
                {
                    acc = AccountProfile as AccountDefinition;
                }

                if (acc != null)
                {
                    bDated = acc.Dated;
                }
                else
                {
                    bDated = OrderManager.AccountMan.MasterAccount.Dated;
                }
                
                return bDated ? "Y" : "N";
            }
        }

        protected override void OrderCancel(ref FixMessage msg)
        {
            base.OrderCancel(ref msg);
            BaseOrder temp_order = BaseOrder as BaseOrder;
            if (temp_order != null)
            {
                // Cancels carry the originating order's client; when BaseOrder is not a BaseOrder,
                // the client ID is left unchanged.
                msg.Set(FixTag.ClientID, temp_order.Client);
            }

        }
    }

}
