/*
 * Represents the result of a deposit request as a status, an optional message and, in the Ok case,
 * a deposit amount. The constructors are private, so instances come only from the static
 * factories, and each factory fixes one status. Status has a private setter and cannot change
 * after construction, while Deposit and Message stay publicly settable.
 */
namespace CALRIRIX.Business.Deposit
{
    public class DepositOutputData
    {
        private decimal _deposit;
        private string _message;
        private DepositStatus _status;

        private DepositOutputData()
        {
        }

        /// <summary>
        /// Chains to the status constructor first and then adds the message, so Deposit stays 0 for
        /// every message-carrying status.
        /// </summary>
        private DepositOutputData(DepositStatus status, string message)
            : this(status)
        {
            this.Message = message;
        }

        /// <summary>
        /// This is the only constructor that sets Deposit, and it always pairs it with Ok; for
        /// example, GetOkDeposit(12.5m) yields Status Ok, Deposit 12.5 and a null Message.
        /// </summary>
        private DepositOutputData(decimal deposit)
            : this(DepositStatus.Ok)
        {
            this.Deposit = deposit;
        }

        private DepositOutputData(DepositStatus status)
        {
            this.Status = status;
        }

        public static DepositOutputData GetOkDeposit(decimal deposit)
        {
            return new DepositOutputData(deposit);
        }

        public static DepositOutputData GetErrorDeposit(string message)
        {
            return new DepositOutputData(DepositStatus.Error, message);
        }

        public static DepositOutputData GetMarginedDeposit(string message)
        {
            return new DepositOutputData(DepositStatus.Margined, message);
        }

        /// <summary>
        /// This is the one factory without a message, so the result has a null Message and a
        /// Deposit of 0.
        /// </summary>
        public static DepositOutputData GetNoDeposit()
        {
            return new DepositOutputData(DepositStatus.NoDeposit);
        }

        public static DepositOutputData GetNoUnderlyingDeposit(string message)
        {
            return new DepositOutputData(DepositStatus.NoUnderlying, message);
        }

        public static DepositOutputData GetNoProfileDeposit(string message)
        {
            return new DepositOutputData(DepositStatus.Profile, message);
        }

        public decimal Deposit
        {
            get
            {
                return this._deposit;
            }

            set
            {
                this._deposit = value;
            }
        }

        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                this._message = value;
            }
        }

        public DepositStatus Status
        {
            get
            {
                return this._status;
            }

            private set
            {
                this._status = value;
            }
        }
    }
}
