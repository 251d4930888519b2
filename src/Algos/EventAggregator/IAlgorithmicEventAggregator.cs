/*
 * Declares shared state for an algorithmic deal ticket. Most values, such as direction, size,
 * price, instrument, bid, ask, the auction and confirmation flags, validity, acceptance, the
 * trade, the allocation identifier and POA, are paired with an event named for them. Components
 * that set a value and components that react to it can then meet through one object without
 * referencing each other. Reset and touch initialisation are each paired with an event as well.
 */
using System;

namespace CALRIRIX.Business.Algos.EventAggregator
{
    public interface IAlgorithmicEventAggregator
    {
        #region Direction
        GeneralFunctionLibrary.EnumTypes.TradeDirection Direction { get; set; }
        event EventHandler DirectionChanged;
        #endregion Direction

        #region Size
        decimal Size { get; set; }
        event EventHandler SizeChanged;
        #endregion Size

        #region Price
        decimal Price { get; set; }
        event EventHandler PriceChanged;
        #endregion Price

        #region Instrument
        InstrumentDefinitionClass Instrument { get; set; }
        event EventHandler InstrumentChanged;
        #endregion Instrument

        #region Bid
        decimal Bid { get; set; }
        event EventHandler BidChanged;
        #endregion Bid

        #region Ask
        decimal Ask { get; set; }
        event EventHandler AskChanged;
        #endregion Ask

        #region IsAuction
        bool IsAuction { get; set; }
        event EventHandler IsAuctionChanged;
        #endregion IsAuction

        #region DisableDealConfirmation
        bool DisableDealConfirmation { get; set; }
        event EventHandler DisableDealConfirmationChanged;
        #endregion DisableDealConfirmation

        #region Deal
        /// <summary>
        /// State of whether the deal ticket values have been validated
        /// </summary>
        bool IsDealTicketValid { get; set; }
        /// <summary>
        /// Paired with IsDealTicketValid even though its name does not follow the Changed pattern
        /// of the other events.
        /// </summary>
        event EventHandler DealTicketValidated;

        /// <summary>
        /// State of whether the deal ticket has been accepted or declined
        /// </summary>
        bool IsDealAccepted { get; set; }
        /// <summary>
        /// Paired with IsDealAccepted.
        /// </summary>
        event EventHandler DealAcceptedChanged;
        #endregion Deal

        #region AlgorithmicTrade
        Trade.AlgorithmicTrade AlgorithmicTrade { get; set; }

        event EventHandler AlgorithmicTradeChanged;
        #endregion AlgorithmicTrade

        #region SelectedAllocationIdentifier
        /// <summary>
        /// Paired with SelectedIdentifierChanged, although the region is named for the allocation
        /// identifier.
        /// </summary>
        AccountManagement.IAllocationIdentifier SelectedIdentifier { get; set; }

        event EventHandler SelectedIdentifierChanged;
        #endregion SelectedAllocationIdentifier

        #region Methods
        /// <summary>
        /// Resets all deal ticket controls
        /// </summary>
        void ResetDealTicket();

        /// <summary>
        /// Paired with ResetDealTicket.
        /// </summary>
        event EventHandler DealTicketReset;

        /// <summary>
        /// Paired with InitFromTouch, which takes a price, a volume and a direction from a level 1
        /// click.
        /// </summary>
        event EventHandler InitialisedFromTouch;

        /// <summary>
        /// Initialise the deal ticket via a click on the level 1 prices
        /// </summary>
        void InitFromTouch(decimal price, decimal volume, GeneralFunctionLibrary.EnumTypes.TradeDirection tradeDirection);
        #endregion Methods
        #region AmendState
        /// <summary>
        /// Has no change event, unlike most values here, so readers must query it.
        /// </summary>
        bool IsOpenOverride { get; set; }
        /// <summary>
        /// Has a getter only, so its value comes from the implementation rather than from callers.
        /// </summary>
        bool IsAmend { get; }
        #endregion AmendState
        #region ActionMode
        /// <summary>
        /// Has no change event either.
        /// </summary>
        EActionModes ActionMode { get; set; }
        #endregion
        #region POA
        string POA { get; set; }
        event EventHandler POAChanged;
        #endregion POA
    }
}
