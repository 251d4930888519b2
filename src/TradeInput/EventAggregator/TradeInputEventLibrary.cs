/*
 * Lets trade-input components share the selected account and instrument: one component sets a
 * property on an aggregator and the others, subscribed to its events, are notified. Aggregators
 * are created only through the singleton factory, and each CreateEventAggregator call returns a
 * separate instance, so the components that need to talk must hold the same aggregator. Events
 * fire synchronously on the thread that sets the property.
 */
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using System;

namespace CALRIRIX.Business.TradeInput.EventAggregator
{
    // Define an event aggregator class
    public class TradeInputEventAggregator : ITradeInputEventAggregator
    {
        private CALRIRIX.Business.AccountManagement.IAccountDetails _accountDetails;
        private InstrumentDefinitionClass _instrumentDefinition;

        // Declare an event to be raised when the property changes
        public event EventHandler AccountDetailsChanged;
        public event EventHandler InstrumentChanged;

        /// <summary>
        /// The internal constructor keeps other assemblies from creating aggregators except through
        /// the factory.
        /// </summary>
        internal TradeInputEventAggregator()
        {
        }

        public static TradeInputEventAggregatorFactory Factory => TradeInputEventAggregatorFactory.Instance;

        // Define a public property with a public getter and setter
        public CALRIRIX.Business.AccountManagement.IAccountDetails AccountDetails
        {
            get { return _accountDetails; }
            set
            {
                // The field is updated before the event fires, so handlers that read
                // AccountDetails see the new value; the event fires on every assignment, even when
                // the value is unchanged or null.
                _accountDetails = value;
                OnAccountDetailsChanged(EventArgs.Empty);
            }
        }

        public InstrumentDefinitionClass InstrumentDefinition
        {
            get => _instrumentDefinition;
            set
            {
                _instrumentDefinition = value;
                OnInstrumentDefinitionChanged(EventArgs.Empty);
            }
        }

        // Define a private method to raise the event
        private void OnAccountDetailsChanged(EventArgs e)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op.
            AccountDetailsChanged?.Invoke(this, e);
        }

        private void OnInstrumentDefinitionChanged(EventArgs e)
        {
            InstrumentChanged?.Invoke(this, e);
        }
    }

    public class TradeInputEventAggregatorFactory
    {
        private static readonly object InstanceLock = new object();

        /// <summary>
        /// Volatile makes the instance written inside the lock visible to threads that test it
        /// outside the lock.
        /// </summary>
        private static volatile TradeInputEventAggregatorFactory _instance;

        private TradeInputEventAggregatorFactory() { }

        public static TradeInputEventAggregatorFactory Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids the lock once the instance exists,
                // and the inner test stops two threads that both waited on the lock from creating
                // two factories.
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new TradeInputEventAggregatorFactory();
                        }
                    }
                }

                return _instance;
            }
        }

        public ITradeInputEventAggregator CreateEventAggregator()
        {
            // Each call returns a new, independent aggregator with no shared state.
            var aggregator = new TradeInputEventAggregator();
            return aggregator;
        }
    }
}
