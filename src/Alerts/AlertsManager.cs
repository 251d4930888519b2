using System;
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Alerts
{
    /// <summary>
    /// Process-wide holder of the price alerts. Alerts are added and removed through
    /// <see cref="Alerts"/>; for each symbol with alerts it keeps a level 1 price subscription,
    /// and on every price update it checks that symbol's alerts and runs those that fire.
    /// </summary>
    public class AlertsManager : IDisposable
    {
        private static readonly object InstanceLock = new object();
        private static volatile AlertsManager _instance;

        private readonly object _lock = new object();
        private readonly AlertCollection _alerts;
        private readonly Dictionary<string, List<Alert>> _alertsBySymbol = new Dictionary<string, List<Alert>>();
        private readonly Dictionary<string, SimplePrices> _prices = new Dictionary<string, SimplePrices>();
        private PriceHandlerL1 _priceHandler;
        private bool _disposed;

        private AlertsManager()
        {
            _alerts = new AlertCollection(this);
        }

        public static AlertsManager Instance
        {
            get
            {
                if (_instance == null)
                    lock (InstanceLock)
                        if (_instance == null)
                            _instance = new AlertsManager();

                return _instance;
            }
        }

        /// <summary>
        /// Disposes the manager if one was created and clears it, so a later Instance starts a
        /// new one.
        /// </summary>
        public static void DisposeInstance()
        {
            lock (InstanceLock)
            {
                if (_instance != null)
                {
                    _instance.Dispose();
                    _instance = null;
                }
            }
        }

        public AlertCollection Alerts
        {
            get { return _alerts; }
        }

        /// <summary>
        /// Registers an alert; the first alert of a symbol subscribes the symbol's prices.
        /// </summary>
        internal void AddAlert(Alert alert)
        {
            lock (_lock)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(AlertsManager));

                if (!_alertsBySymbol.TryGetValue(alert.Symbol, out var alerts))
                {
                    alerts = new List<Alert>();
                    _alertsBySymbol.Add(alert.Symbol, alerts);
                    _prices[alert.Symbol] = new SimplePrices();

                    if (_priceHandler == null)
                        _priceHandler = new PriceHandlerL1(OnPriceUpdate);
                    _priceHandler.AddInterest(alert.Symbol, alert.SymbolSfx);
                }

                alerts.Add(alert);
            }
        }

        /// <summary>
        /// Unregisters an alert; the last alert of a symbol drops the symbol's subscription.
        /// Returns false if the alert was not registered.
        /// </summary>
        internal bool RemoveAlert(Alert alert)
        {
            lock (_lock)
            {
                if (!_alertsBySymbol.TryGetValue(alert.Symbol, out var alerts) || !alerts.Remove(alert))
                    return false;

                if (alerts.Count == 0)
                {
                    _alertsBySymbol.Remove(alert.Symbol);
                    _prices.Remove(alert.Symbol);
                    _priceHandler?.RemoveInterest(alert.Symbol);
                }

                return true;
            }
        }

        /// <summary>
        /// Updates the symbol's prices and checks its alerts. The actions of the alerts that fire
        /// run after the lock is released, since an action may block (a sound plays to its end).
        /// </summary>
        private void OnPriceUpdate(List<PriceUpdateL1> prices)
        {
            var fired = new List<Alert>();

            lock (_lock)
            {
                if (_disposed)
                    return;

                foreach (var p in prices)
                {
                    if (p?.Symbol == null || p.L1 == null)
                        continue;
                    if (p.SubscriptionDetails == null || p.SubscriptionDetails.Status != SubscriptionStatus.Successful)
                        continue;
                    if (!_alertsBySymbol.TryGetValue(p.Symbol, out var alerts))
                        continue;

                    var simplePrices = _prices[p.Symbol].Update(
                        p.L1.BestBid,
                        p.L1.BestAsk,
                        p.L1.LastTradePrice,
                        p.L1.LastPriceNetChangeOnDay,
                        p.L1.PercentageNetChange,
                        p.L1.ScaleFactor);

                    foreach (var alert in alerts)
                    {
                        if (alert.Check(simplePrices))
                            fired.Add(alert);
                    }
                }
            }

            foreach (var alert in fired)
            {
                try
                {
                    alert.Run();
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Error, "Problem running alert for " + alert.Symbol, e);
                }
            }
        }

        /// <summary>
        /// Removes and disposes every alert and drops the price subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _alerts.Clear();

            lock (_lock)
            {
                _disposed = true;
                _alertsBySymbol.Clear();
                _prices.Clear();
                if (_priceHandler != null)
                {
                    _priceHandler.Dispose();
                    _priceHandler = null;
                }
            }
        }
    }
}
