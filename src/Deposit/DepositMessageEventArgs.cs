namespace CALRIRIX.Business.Deposit
{
    using System;

    /// <summary>
    /// Defines data associated with the deposit confirm event as well as the ability to construct the event
    /// with an error message.
    /// </summary>
    public class DepositMessageEventArgs : EventArgs
    {
        /// <summary>
        /// This stays null when the parameterless constructor is used, and then HasError is false.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Default constructor with no parameters.
        /// </summary>
        public DepositMessageEventArgs()
        {
        }

        /// <summary>
        /// Constructor that takes an error message.
        /// </summary>
        /// <param name="errorMessage">The message to report.</param>
        public DepositMessageEventArgs(string errorMessage)
        {
            // Passing null or an empty string gives an instance with HasError false, the same as
            // the parameterless constructor.
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Boolean function specifying if an error occurred.
        /// </summary>
        public bool HasError => !String.IsNullOrEmpty(this.ErrorMessage);

        /// <summary>
        /// The error message or null if there is no error.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this._errorMessage = value;
            }
        }
    }
}
