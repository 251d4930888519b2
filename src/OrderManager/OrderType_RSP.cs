/*
 * Describes an RSP order built from plain string fields, with no instrument attached.
 * ProcessFixMessage writes the agent as SenderCompID, plus the currency, price, quote reference,
 * country and a fixed TimeInForce of "4", before calling OrderType. The time in force property is
 * always null, and assigning it only logs an error. Validation requires a country and a quote
 * reference and does not defer to the base.
 */
using System;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_RSP : OrderType
    {
        #region members
        private string _currency;
        private string _agentname;
        /// <summary>
        /// Kept as text and written to tag 44 verbatim, with no number parsing or culture
        /// formatting.
        /// </summary>
        private string _price;
        private string _quoteref;
        private string _country;

        #endregion

        #region Constructors
        /// <summary>
        /// The instrument is always null, so nothing in this type reads instrument data.
        /// </summary>
        public OrderType_RSP() : base(null) { }

        #endregion

        #region Static Members
        internal override string DisplayName { get { return "RSP"; } }
        /// <summary>
        /// Same value as the static Type, "D".
        /// </summary>
        internal override string OrderTypeID { get { return "D"; } }
        #endregion

        #region Message Processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The agent name replaces the sender ID on the message.
            Msg.Set(FixTag.SenderCompID, AgentName);
            Msg.Set(FixTag.Currency, Currency);
            Msg.Set(FixTag.Price, Price);
            Msg.Set(FixTag.QuoteID, QuoteRef);
            Msg.Set(FixTag.Country, Country);
            // Tag 59 is hard-coded here because the TimeInForce property never supplies one for
            // this type.
            Msg.Set(FixTag.TimeInForce, "4");
            base.ProcessFixMessage(ref Msg, Def);
        }

        #endregion

        #region Time In Force
        public override TimeInForce TimeInForce
        {
            // Always null, so any shared code that reads TimeInForce must handle null for RSP
            // orders.
            get
            {
                // RSP orders have no TIF
                return null;
            }
            // The value is discarded and an error is logged on every assignment.
            set
            {
                // ignore time in force.
                CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError("TIF not set on RSP orders");
            }
        }

        #endregion

        #region Validation
        protected override bool Validate()
        {
            // Country is checked before QuoteRef, so when both are missing the reported error is
            // "Invalid/No Country". Agent name, currency and price are not checked.
            if (string.IsNullOrEmpty(Country))
            {
                _validationError = "Invalid/No Country";
                return false;
            }
            if (string.IsNullOrEmpty(QuoteRef))
            {
                _validationError = "Invalid Quote Ref";
                return false;
            }
            // Returns true directly, without running base.Validate.
            return true;
        }
        #endregion

        public static string Type
        {
            get { return "D"; }
        }

        public string AgentName
        {
            get
            {
                return _agentname;
            }
            set
            {
                _agentname = value;
            }
        }
        public string QuoteRef
        {
            get
            {
                return _quoteref;
            }
            set
            {
                _quoteref = value;
            }
        }

        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
            }
        }

        public string Currency
        {
            get
            {
                return _currency;
            }
            set
            {
                _currency = value;
            }
        }
    }
}
