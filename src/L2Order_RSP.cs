using System;
using System.Linq;
using System.Timers;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.TradeBook.DataModel;
using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Retail share-price quote order: it must carry a quote reference, and its price and currency
    /// are set by the caller and sent as typed.
    /// </summary>
    public class L2Order_RSP : L2Order_Fix
    {
        private string _accountSiteType;
        private string quoteRef = "";
        private string country = "";
        private string agentName = "";
        private string price = "";
        private string currency = "";

        /// <summary>
        /// The order type is built after PrivateInit so that it sees the instrument already set by
        /// the base constructor.
        /// </summary>
        protected L2Order_RSP(L2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : base(orderManager, orderDetails, userManager, instrumentDefinitionService)
        {

            PrivateInit();
            _OrderType = new L2OrderType_RSP(this.Instrument);
        }

        private void PrivateInit()
        {
            if (this.BaseOrder != null)
            {
            }
        }

        /// <summary>
        /// Validate order against current settings (side, quantity and quote reference)
        /// </summary>
        /// <returns>
        ///     true or false depending on order validity
        /// </returns>
        protected override bool Validate()
        {
            // Any of these three checks failing makes IsValid false, and the order is then refused
            // before any client order id is taken.
            if (Side == null)
                return false;    // no side for bet!!!

            if (Quantity.IsMinValue())       // no qty for bet
                return false;

            if (string.IsNullOrEmpty(this.QuoteRef))
                return false;

            return true;
        }

        /// <summary>
        /// The orderId argument is ignored; a fresh client order id is always taken from the order
        /// manager.
        /// </summary>
        public override string PlaceOrderWithOptionalOrderId(string orderId = null)
        {
            if (!IsValid)
                return "Unable to send order, order invalid";

            // The attached parent order is built before the id is requested, because the id
            // depends on Parent.
            BuildAttachedParentOrder();
            var clientOrderID = this.OrderManager.NewClientOrderID(Parent);
            PlaceOrder(clientOrderID);

            return clientOrderID;
        }

        protected override void PlaceOrder(string strOrderID)
        {
            // PreProcessOrder may rewrite Currency and Price, so it must run before those fields
            // are read into the message below.
            PreProcessOrder(strOrderID);

            string strMessage = this.Order;
            PrivateProcessOrder(ref strMessage);
            PostProcessOrder();

            FixMessage fix = new FixMessage(strMessage);

            ProcessMetaData(fix);


            // These fields are set after ProcessMetaData, so they override any values the metadata
            // wrote to the same tags.
            fix.Set(FixTag.TargetCompID, AgentName);

            // Currency is required as is not something we perform a lookup to a front end view to determine.
            fix.Set(FixTag.Currency, Currency);

            // Price goes out exactly as stored, as an invariant-culture string after any
            // conversion; an empty price is still set as the tag.
            fix.Set(FixTag.Price, Price);
            // Time in force is always fixed at 4.
            fix.Set(FixTag.TimeInForce, "4");

            this.SetClearingAccount(fix);
            this.SetCommissionOverride(fix);

            this.OrderManager.PlaceOrder(fix.ToString(), Server, Parent, strOrderID);
        }

        /// <summary>
        /// Performs pre-processing on the order prior to sending it to Trading.  Sets up the currency and
        /// performs the consideration conversion is required.
        /// </summary>
        /// <param name="orderID"></param>
        protected override void PreProcessOrder(string orderID)
        {
            // Currency is compared without regard to case, so "gbp" and "GBP" count as the same
            // and no conversion takes place.
            base.PreProcessOrder(orderID);

            // if the 2 currencies are the same there is no conversion necessary.
            if (string.Equals(Currency, Instrument.Currency.IsoCode, StringComparison.InvariantCultureIgnoreCase))
                return;

            // if the currencies are different we need to convert to the instrument currency.
            Currency = Instrument.Currency.IsoCode;

            // Currency is already switched before the parse, so an unparsable price is sent
            // unchanged under the instrument currency.
            decimal originalPrice;

            if (!decimal.TryParse(Price, NumberStyles.Number, CultureInfo.InvariantCulture, out originalPrice))
                return;

            // Whole-number factor: for example a price of 12.5 with a factor of 100 is sent as
            // 1250.
            int factor = Business.Currency.ConsiderationFactor(Instrument.Currency);
            decimal convertedPrice = originalPrice * factor;

            Price = convertedPrice.ToString(CultureInfo.InvariantCulture);
        }

        #region Order Type Specific Properties
        /// <summary>
        /// Quote ID
        /// </summary>
        public string QuoteRef
        {
            get
            {
                return quoteRef;
            }
            set
            {
                quoteRef = value;
            }
        }       

        /// <summary>
        /// Country
        /// </summary>
        public string Country
        {
            get
            {
                return country;
            }
            set
            {
                country = value;
            }
        }

        /// <summary>
        /// Agent name sent with the order
        /// </summary>
        public string AgentName
        {
            get
            {
                return agentName;
            }
            set
            {
                agentName = value;
            }
        }

        /// <summary>
        /// Price to be sent with the order
        /// </summary>
        public string Price
        {
            get
            {
                return price;
            }
            set
            {
                price = value;
            }
        }

        /// <summary>
        /// Overriding Currency of base class as we want to provide the ability for the user to change the currency.
        /// </summary>
        public override string Currency
        {
            get
            {
                return currency;
            }
            set
            {
                currency = value;
            }
        }

        public override string AccountSiteType
        {
            get
            {
                return _accountSiteType;
            }

            set
            {
                _accountSiteType = value;
            }
        }

        #endregion

        #region Overriden from L2Order_Fix

        /// <summary>
        /// Quote and country are added on top of the base message; an empty value is still written
        /// to the tag.
        /// </summary>
        protected override FixMessage CreateMessage()
        {
            FixMessage m = base.CreateMessage();
            m.Set(FixTag.QuoteID, QuoteRef);
            m.Set(FixTag.Country, Country);
            return m;
        }

        public override void InitialiseOrder()
        {
            base.InitialiseOrder();
            PrivateInit();


        }

        protected override void NewSingleOrder(ref FixMessage msg)
        {
            base.NewSingleOrder(ref msg);


        }

        protected override void OrderAmend(ref FixMessage msg)
        {
            base.OrderAmend(ref msg);

           
        }
        #endregion




        #region Factory

        /// <summary>
        /// Details must be an RSPInstDef, and only its InstrumentDef goes to the constructor; any
        /// other input gives null.
        /// </summary>
        internal static new L2Order CreateInstance(L2OrderManager order_man, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            var orderCreationStatus = OrderSupported(order_details);

            if (orderCreationStatus)
            {
                return new L2Order_RSP(order_man, ((RSPInstDef)order_details).InstrumentDef, userManager, instrumentDefinitionService);
            }
            else
                return null;
        }


        internal static bool OrderSupported(object order_details)
        {
            // validation checks need to happen on PlaceOrder and not here - similar to other order types
            var rspinstdef = order_details as RSPInstDef;
            if (rspinstdef != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }




        /// <summary>
        /// Returns the order class that can trade this instrument, or null. Plain Sets instruments
        /// depend on the exchange named "RSP" instead of their own exchange.
        /// </summary>
        internal static Type TradableType(InstrumentDefinitionClass testobject)
        {
            if (testobject is InstrumentDefinitionRSP)
            {
                if (testobject.Exchange.Tradable)
                    return typeof(L2Order_RSP);
            }

            if (testobject is InstrumentDefinitionSetsQX)
            {
                if (testobject.Exchange.Tradable)
                    return typeof(L2Order_RSP);
            }

            if (testobject is InstrumentDefinitionSets)
            {
                ExchangeDefinition exchange = new ExchangeDefinition_Handler().GetExchange("RSP");

                // if the exchange was found and is tradable.
                if (exchange != null && exchange.Tradable)
                    return typeof(L2Order_RSP);
            }

            return null;
        }

        protected override void OrderCancel(ref FixMessage msg)
        {
            base.OrderCancel(ref msg);
            BaseOrder bo = this.BaseOrder as BaseOrder;
            if (bo != null)
            {
                // The cancel carries the client from the base order when one exists, and is
                // otherwise sent without ClientID.
                msg.Set(FixTag.ClientID, bo.Client);
            }
        }

        #endregion

        public override string ToString()
        {
            return "RSP";
        }
    }
}
