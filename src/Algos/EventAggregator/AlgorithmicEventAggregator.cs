/*
 * Holds the shared state of one deal ticket: instrument, bid, ask, price, size, direction,
 * allocation and trade settings. Whenever a setter changes a value it raises a matching event, so
 * separate components can read and react to the same ticket without referencing each other. Most
 * setters compare the new value with the old one and fire only on a real change. IsDealAccepted
 * fires on every assignment, while ActionMode and IsOpenOverride fire nothing. Handlers run
 * synchronously inside the setter, so the new value is already stored when they read it back.
 * ResetDealTicket and InitFromTouch are the two bulk operations, and they differ in which
 * per-field events they let through.
 */
using System;

using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Algos.EventAggregator
{
    public class AlgorithmicEventAggregator : IAlgorithmicEventAggregator
    {
        private InstrumentDefinitionClass _instrument;
        private decimal _size;
        private decimal _price;
        private decimal _bid;
        private decimal _ask;
        /// <summary>
        /// Starts explicitly at None, the same value ResetDealTicket restores, so a fresh ticket
        /// and a reset ticket look alike.
        /// </summary>
        private TradeDirection _direction = TradeDirection.None;

        private bool _isAuction;
        private bool _isDealTicketValid;
        private bool _disableDealConfirmation;
        private bool _isOpenOverride;
        
        private IAllocationIdentifier _selectedIdentifier;
        private EActionModes _actionMode;

        /// <summary>
        /// Every event is raised with EventArgs.Empty, so the arguments carry no data and handlers
        /// read the new value back from the aggregator's properties.
        /// </summary>
        public event EventHandler InstrumentChanged;
        public event EventHandler BidChanged;
        public event EventHandler AskChanged;
        public event EventHandler IsAuctionChanged;
        public event EventHandler DisableDealConfirmationChanged;

        public event EventHandler DirectionChanged;
        public event EventHandler SizeChanged;
        public event EventHandler PriceChanged;
        public event EventHandler DealTicketReset;
        public event EventHandler DealTicketValidated;
        public event EventHandler DealAcceptedChanged;
        public event EventHandler AlgorithmicTradeChanged;

        public event EventHandler InitialisedFromTouch;
        public event EventHandler SelectedIdentifierChanged;        
        public event EventHandler POAChanged;
        

        public TradeDirection Direction
        {
            get => _direction;
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    OnDirectionChanged(EventArgs.Empty);
                }
                
            }
        }

        public decimal Size
        {
            get => _size;
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnSizeChanged(EventArgs.Empty);
                }
            }
        }

        public decimal Price
        {
            get => _price;
            set
            {
                if (_price != value)
                {
                    _price = value;
                    OnPriceChanged(EventArgs.Empty);
                }
            }
        }

        public InstrumentDefinitionClass Instrument
        {
            get => _instrument;
            set
            {
                if (_instrument != value)
                {
                    _instrument = value;
                    OnInstrumentChanged(EventArgs.Empty);
                }
            }
        }

        public decimal Bid
        {
            get => _bid;
            set
            {
                if (_bid != value)
                {
                    _bid = value;
                    OnBidChanged(EventArgs.Empty);
                }
            }
        }

        public decimal Ask
        {
            get => _ask;
            set
            {
                if (_ask != value)
                {
                    _ask = value;
                    OnAskChanged(EventArgs.Empty);
                }
            }
        }

        public bool DisableDealConfirmation
        {
            get => _disableDealConfirmation;
            set
            {
                if (_disableDealConfirmation != value)
                {
                    _disableDealConfirmation = value;
                    OnDisableDealConfirmationChanged(EventArgs.Empty);
                }
            }
        }

        public bool IsDealTicketValid
        {
            get => _isDealTicketValid;
            set
            {
                if (_isDealTicketValid != value)
                {
                    _isDealTicketValid = value;
                    // Fires on both transitions, true to false as well as false to true, so
                    // handlers must read IsDealTicketValid rather than assume the ticket became
                    // valid.
                    OnDealTicketValidated(EventArgs.Empty);
                }
            }
        }

        private bool _isDealAccepted;

        public bool IsDealAccepted
        {
            get => _isDealAccepted;
            set
            {
                // There is no equality check here, so assigning the same value twice raises
                // DealAcceptedChanged twice and handlers should tolerate repeats.
                _isDealAccepted = value;
                OnDealAcceptedChanged(EventArgs.Empty);
            }
        }
        
        private AlgorithmicTrade _algorithmicTrade;

        public AlgorithmicTrade AlgorithmicTrade
        {
            get => _algorithmicTrade;
            set
            {
                // AlgorithmicTrade defines no equality operator, so this compares references. Only
                // assigning a different object raises the event; changing properties on the
                // current trade raises nothing.
                if (_algorithmicTrade != value)
                {
                    _algorithmicTrade = value;
                    OnAlgorithmicTradeChanged(EventArgs.Empty);
                }
            }
        }

        public bool IsAuction
        {
            get => _isAuction;
            set
            {
                if (value != _isAuction)
                {
                    _isAuction = value;
                    OnIsAuctionChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// ActionMode raises no event, so readers such as IsAmend see a new mode only when they
        /// next query it.
        /// </summary>
        public EActionModes ActionMode
        {
            get => _actionMode;
            set => _actionMode = value;
        }

        /// <summary>
        /// Derived on each read from ActionMode: true for AmendOrder, AmendParent and AmendWave,
        /// and false for every other mode.
        /// </summary>
        public bool IsAmend => ActionMode == EActionModes.AmendOrder
                               || ActionMode == EActionModes.AmendParent || ActionMode == EActionModes.AmendWave;

        /// <summary>
        /// Raises DealTicketReset before clearing, so handlers still see the old direction, price
        /// and size. The fields are then written directly, bypassing the setters, so
        /// DirectionChanged, PriceChanged and SizeChanged do not fire for the reset. Instrument,
        /// bid, ask, identifier and the flags keep their values.
        /// </summary>
        public void ResetDealTicket()
        {
            OnDealTicketReset(EventArgs.Empty);
            _direction = TradeDirection.None;
            _price = 0.0M;
            _size = 0;
        }

        private void OnInstrumentChanged(EventArgs e)
        {
            // The null-conditional invoke skips raising when no handler is subscribed; the other
            // raise methods below follow the same pattern.
            InstrumentChanged?.Invoke(this, e);
        }

        private void OnBidChanged(EventArgs e)
        {
            BidChanged?.Invoke(this, e);
        }

        private void OnAskChanged(EventArgs e)
        {
            AskChanged?.Invoke(this, e);
        }

        private void OnIsAuctionChanged(EventArgs e)
        {
            IsAuctionChanged?.Invoke(this, e);
        }

        private void OnDirectionChanged(EventArgs e)
        {
            DirectionChanged?.Invoke(this, e);
        }

        private void OnSizeChanged(EventArgs e)
        {
            SizeChanged?.Invoke(this, e);
        }

        private void OnPriceChanged(EventArgs e)
        {
            PriceChanged?.Invoke(this, e);
        }

        private void OnDisableDealConfirmationChanged(EventArgs e)
        {
            DisableDealConfirmationChanged?.Invoke(this, e);
        }

        private void OnPOAChanged(EventArgs e)
        {
            POAChanged?.Invoke(this, e);
        }

        private void OnDealAcceptedChanged(EventArgs e)
        {
            DealAcceptedChanged?.Invoke(this, e);
        }

        private void OnAlgorithmicTradeChanged(EventArgs e)
        {
            AlgorithmicTradeChanged?.Invoke(this, e);
        }

        private void OnDealTicketReset(EventArgs e)
        {
            DealTicketReset?.Invoke(this, e);
        }

        private void OnSelectedIdentifierChanged(EventArgs e)
        {
            SelectedIdentifierChanged?.Invoke(this, e);
        }

        private void OnDealTicketValidated(EventArgs e)
        {
            DealTicketValidated?.Invoke(this, e);
        }

        public IAllocationIdentifier SelectedIdentifier
        {
            get => _selectedIdentifier;

            set
            {
                if (_selectedIdentifier != value)
                {
                    _selectedIdentifier = value;
                    OnSelectedIdentifierChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sets price, size and direction through the property setters in that order, so each value
        /// that actually changes raises its own event. Handlers of PriceChanged still see the old
        /// size and direction. InitialisedFromTouch is then raised unconditionally, even if none of
        /// the three values differed.
        /// </summary>
        public void InitFromTouch(decimal price, decimal volume, TradeDirection tradeDirection)
        {
            Price = price;
            Size = volume;
            Direction = tradeDirection;

            InitialisedFromTouch?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Like ActionMode, this flag is stored without raising any event.
        /// </summary>
        public bool IsOpenOverride
        {
            get => _isOpenOverride;
            set { _isOpenOverride = value; }
        }

        public string POA
        {
            get => _poa;
            set
            {
                // String != compares by value, so assigning an equal string raises nothing, and
                // neither does assigning null when the value is already null.
                if (_poa != value)
                {
                    _poa = value;
                    OnPOAChanged(EventArgs.Empty);
                }
            }
        }

        private string _poa;
    }
}
