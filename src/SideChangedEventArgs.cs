using System;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business
{
    /// <summary>
    ///     <para>Side changed event argument class.</para>
    /// </summary>
    public class SideChangedEventArgs : EventArgs
    {
        #region Fields

        private TradeDirection _after;
        private TradeDirection _before;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialise an instance of SideChangedEventArgs.
        /// </summary>
        /// <param name="before">Trade Directions prior to the change.</param>
        /// <param name="after">Trade Direction after the change.</param>
        public SideChangedEventArgs(TradeDirection before, TradeDirection after)
        {
            // Before comes first; both values can only be set by this constructor.
            Before = before;
            After = after;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Trade Direction prior to the change.
        /// </summary>
        public TradeDirection Before
        {
            get { return _before; }
            private set { _before = value; }
        }

        /// <summary>
        /// Trade Direction after the change.
        /// </summary>
        public TradeDirection After
        {
            get { return _after; }
            private set { _after = value; }
        }

        #endregion Public Properties
    }
}
