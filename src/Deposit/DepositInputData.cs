/*
 * Carries the inputs a deposit provider reads through IDepositInputData: instrument, currency,
 * direction, stop settings, size, price, position totals and limited-risk data, plus a group of
 * string-typed order fields. Every property is a plain get/set with no validation or conversion,
 * so callers can fill it in any order and consumers read back exactly what was assigned.
 */
namespace CALRIRIX.Business.Deposit
{
    using GeneralFunctionLibrary.EnumTypes;

    using global::System.Collections.Generic;

    /// <summary>
    /// A class that represents the data passed into the deposit service.
    /// </summary>
    public class DepositInputData : IDepositInputData
    {
        /// <summary>
        /// Enum fields hold the enum's zero value until set, so an unset Direction or StopType
        /// reads as whichever member is numbered zero.
        /// </summary>
        private TradeDirection _direction;

        private StopType _stopType;

        /// <summary>
        /// Decimal fields default to 0, and nothing here rejects zero or negative sizes, prices or
        /// distances, so any range checks fall to the code that reads them.
        /// </summary>
        private decimal _stopDistance;

        private decimal _size;

        private decimal _price;

        private decimal _totalQuantityOfPositions;

        /// <summary>
        /// The string fields stay null until assigned, because no default instrument or currency is
        /// supplied.
        /// </summary>
        private string _currency;
        private string _epic;
        private LimitedRiskData _limitedRiskData;

        public string Epic
        {
            get { return this._epic; }
            set { this._epic = value; }
        }

        public string Currency
        {
            get
            {
                return this._currency;
            }

            set
            {
                this._currency = value;
            }
        }

        public TradeDirection Direction
        {
            get
            {
                return this._direction;
            }

            set
            {
                this._direction = value;
            }
        }

        public StopType StopType
        {
            get
            {
                return this._stopType;
            }

            set
            {
                this._stopType = value;
            }
        }

        public decimal StopDistance
        {
            get
            {
                return this._stopDistance;
            }

            set
            {
                this._stopDistance = value;
            }
        }

        public decimal Size
        {
            get
            {
                return this._size;
            }

            set
            {
                this._size = value;
            }
        }

        public decimal Price
        {
            get
            {
                return this._price;
            }

            set
            {
                this._price = value;
            }
        }

        public decimal TotalQuantityOfPositions
        {
            get
            {
                return this._totalQuantityOfPositions;
            }

            set
            {
                this._totalQuantityOfPositions = value;
            }
        }

        public LimitedRiskData LimitedRiskData
        {
            get
            {
                return this._limitedRiskData;
            }

            set
            {
                this._limitedRiskData = value;
            }
        }

        #region IDealTicketDepositInputData Members

        /// <summary>
        /// These auto-properties keep order settings as raw text, including numeric ones such as
        /// levels and distances, so parsing them and handling parse failures happen wherever they
        /// are read.
        /// </summary>
        public string Expiry { get; set; }

        public string ForceOpen { get; set; }

        public string GTD { get; set; }

        public string LimitDistance { get; set; }

        public string LimitLevel { get; set; }

        public string OrderType { get; set; }

        public string StopLevel { get; set; }

        public string TrailingStop { get; set; }

        public string TrailingStopIncrement { get; set; }

        public string TimeInForce { get; set; }

        public string DealId { get; set; }

        public string TrailingStopDistance { get; set; }

        /// <summary>
        /// Null until a caller assigns a list, and the list instance is stored as given, so later
        /// changes the caller makes to that list show through here.
        /// </summary>
        public List<string> DealIds { get; set; }

        public string Account { get; set; }

        public string KnockoutLevel { get; set; }

        #endregion
    }
}
