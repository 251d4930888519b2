/*
 * Tracks, per symbol and contention type, instruments whose cached definition has security
 * exchange "L", and reacts when a subscription reports an expired slot or no free slot. Callers
 * register interest with TryAddLSEContention, then pass each price and its subscription status to
 * CheckForSlotExceptions, which copies the reported flags into the stored InterestModel and, for a
 * tracked key, clears that type's price data and may log remotely. The query methods read those
 * flags back, and SymbolHaveBeenRerequested resets both. All state sits in one concurrent
 * dictionary whose models are changed in place.
 */
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Level2;
using CALRIRIX.Business.Pricing.LSE_Contention.Misc;
using CALRIRIX.Business.Pricing.LSE_Contention.Model;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.Messaging.RemoteLogging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Pricing.LSE_Contention
{
    public class ContentionKeeper : IContentionKeeper
    {
        private static readonly string _contentionSecurityExch = "L";
        private IInstrumentProvider _provider;
        private readonly IRemoteLogger _remoteLogger;
        /// <summary>
        /// Keyed by (symbol, type), so one symbol is tracked separately for L1, L2 and trade
        /// interest.
        /// </summary>
        private ConcurrentDictionary<(string, ContentionType), InterestModel> _LSE_Interest = new ConcurrentDictionary<(string, ContentionType), InterestModel>();

        /// <summary>
        /// With this constructor the remote logger stays null, so TryToLogContention never logs.
        /// </summary>
        public ContentionKeeper(IInstrumentProvider provider)
        {
            _LSE_Interest = new ConcurrentDictionary<(string, ContentionType), InterestModel>();
            _provider = provider;
        }
        public ContentionKeeper(IInstrumentProvider provider, IRemoteLogger logger)
        {
            _LSE_Interest = new ConcurrentDictionary<(string, ContentionType), InterestModel>();
            _provider = provider;
            _remoteLogger = logger;
        }

        /// <summary>
        /// Returns false for a null or empty symbol, or one not found in the instrument cache with
        /// exchange "L". A key that is already tracked counts as success. If another thread adds
        /// the same key between the check and TryAdd, TryAdd returns false.
        /// </summary>
        public bool TryAddLSEContention(string symbol, ContentionType type)
        {
            if (string.IsNullOrEmpty(symbol) || !IsLSEInstrument(symbol)) return false;

            var key = (symbol, type);
            bool result = true;
            if (!_LSE_Interest.ContainsKey(key))
            {
                result = _LSE_Interest.TryAdd(key, new InterestModel(symbol, type));
            }
            return result;
        }

        /// <summary>
        /// No exchange check is made here, and removing a key that is not tracked returns true.
        /// </summary>
        public bool TryRemoveLSEContention(string symbol, ContentionType type)
        {
            if (string.IsNullOrEmpty(symbol)) return false;

            var key = (symbol, type);
            bool result = true;
            if (_LSE_Interest.ContainsKey(key))
            {
                result = _LSE_Interest.TryRemove(key, out var _);
            }
            return result;
        }

        /// <summary>
        /// The || short-circuits: when the slot-expired check returns true, the no-slot check does
        /// not run, so the stored no-slot flag is not updated on that call. Data are cleared only
        /// for symbols registered for this type.
        /// </summary>
        public void CheckForSlotExceptions(IPriceInfo priceInfo, ISubscriptionDetails status, ContentionType type)
        {
            if (IsSlotExpired(priceInfo, status, type) || IsNoSlotAvailable(priceInfo, status, type))
            {
                ClearPrices(priceInfo, status, type);
            }
        }

        public bool IsThereAnySlotExpired() => _LSE_Interest.Values.Any(interest => interest.isSlotExpired);

        public bool IsNoSlotAvailable() => _LSE_Interest.Values.Any(interest => interest.IsNoSlotAvailable);

        /// <summary>
        /// The query is lazy: it reads the dictionary when the caller enumerates it, not when this
        /// method returns.
        /// </summary>
        public IEnumerable<string> ListOfSymbolsWithSlotExpired(ContentionType type)
        {
            return _LSE_Interest.Where(pair => pair.Key.Item2 == type && pair.Value.isSlotExpired)
                                .Select(pair => pair.Key.Item1);
        }

        public IEnumerable<string> ListOfSymbolsWithNoSlotAvailable(ContentionType type)
        {
            return _LSE_Interest.Where(pair => pair.Key.Item2 == type && pair.Value.IsNoSlotAvailable)
                                .Select(pair => pair.Key.Item1);
        }

        /// <summary>
        /// Clears both flags so the symbol drops out of both symbol lists; unknown keys are
        /// ignored. The model is changed in place, and TryUpdate gets the same object as new and
        /// comparison value.
        /// </summary>
        public void SymbolHaveBeenRerequested(string symbol, ContentionType type)
        {
            if (string.IsNullOrEmpty(symbol)) return;

            var key = (symbol, type);
            if (_LSE_Interest.TryGetValue(key, out InterestModel value))
            {
                value.SetSlotExpired(false);
                value.SetNoSlotAvailable(false);
                _LSE_Interest.TryUpdate(key, value, value);
            }
        }

        /// <summary>
        /// Copies the status flag into the stored model whenever the two differ, in either
        /// direction. It returns true only if the status says expired and the key is tracked. value
        /// and update are one object, so SetSlotExpired already changes the stored entry.
        /// </summary>
        private bool IsSlotExpired(IPriceInfo priceInfo, ISubscriptionDetails status, ContentionType type)
        {
            var result = _LSE_Interest.TryGetValue((priceInfo.Symbol, type), out InterestModel value);
            if (result && status.IsSlotExpired != value.isSlotExpired)
            {
                var update = value;
                update.SetSlotExpired(status.IsSlotExpired);
                _LSE_Interest.TryUpdate((priceInfo.Symbol, type), update, value);
            }
            return status.IsSlotExpired && result;
        }

        /// <summary>
        /// This only ever sets the stored flag to true; only SymbolHaveBeenRerequested clears it.
        /// </summary>
        private bool IsNoSlotAvailable(IPriceInfo priceInfo, ISubscriptionDetails status, ContentionType type)
        {
            var result = _LSE_Interest.TryGetValue((priceInfo.Symbol, type), out InterestModel value);
            if (result && status.IsNoSlotAvailable)
            {
                var update = value;
                update.SetNoSlotAvailable(status.IsNoSlotAvailable);
                _LSE_Interest.TryUpdate((priceInfo.Symbol, type), update, value);
            }
            return status.IsNoSlotAvailable && result;
        }


        /// <summary>
        /// A type not in the switch clears nothing but is still logged.
        /// </summary>
        private void ClearPrices(IPriceInfo priceInfo, ISubscriptionDetails status, ContentionType type)
        {
            switch (type)
            {
                case ContentionType.L1Interest:
                    ClearPricesL1(priceInfo, status);
                    break;
                case ContentionType.L2Interest:
                    ClearPricesL2(priceInfo, status);
                    break;
                case ContentionType.TradeInterest:
                    ClearTrades(priceInfo, status);
                    break;
            }
            TryToLogContention(priceInfo.Symbol, type);
        }

        /// <summary>
        /// After Clear, each field of the zeroed level-1 message is written back, so L1 holds
        /// explicit zeros. Then udtm gets the local short time and the subscription is marked
        /// Successful.
        /// </summary>
        private void ClearPricesL1(IPriceInfo priceInfo, ISubscriptionDetails status)
        {
            priceInfo.L1.Clear();
            var emptyPriceUpdate = new EmptyPriceUpdateGenerator();
            FidMessage epuMessage = emptyPriceUpdate.GetEmptyL1UpdateMsg(priceInfo.Symbol);
            foreach (var fieldvalue in epuMessage)
            {
                priceInfo.L1.Update(fieldvalue.Key, fieldvalue.Value, string.Empty);
            }
            priceInfo.L1.Update(FidTag.udtm, DateTime.Now.ToShortTimeString(), string.Empty);
            status.Status = SubscriptionStatus.Successful;
        }

        private void ClearPricesL2(IPriceInfo priceInfo, ISubscriptionDetails status)
        {
            priceInfo.L2.Clear();
        }
        private void ClearTrades(IPriceInfo priceInfo, ISubscriptionDetails status)
        {
            priceInfo.TradeData.Clear();
        }

        /// <summary>
        /// Relies on the out value being null when the symbol is not cached, because the call's
        /// return value is not used. The exchange is trimmed so padded values still match "L".
        /// </summary>
        private bool IsLSEInstrument(string symbol)
        {
            _provider.GetInstrumentFromCache(symbol, out InstrumentDefinitionClass instrument);
            if (instrument != null)
            {
                return instrument.SecurityExchange.Trim() == _contentionSecurityExch;
            }
            return false;
        }

        /// <summary>
        /// Logs only when a logger was given and the provider environment is "Production". Log runs
        /// on the thread pool without being awaited, so the caller neither waits for it nor sees
        /// its errors.
        /// </summary>
        private bool TryToLogContention(string symbol, ContentionType type)
        {
            if (_remoteLogger is not null && _provider.Environment == "Production")
            {
                string logMsg = $"On {DateTime.UtcNow.ToShortTimeString()} Contention for {symbol} of type {type} detected";
                Task.Run(() => _remoteLogger.Log(AccountManager.Instance.Account, logMsg, MessageType.Info, GetType()));
                return true;
            }
            return false;
        }
    }
}
