/*
 * Works out the deposit for one account's deal in one instrument. The constructor asks the margin
 * source for the account's tiered margins and its location, and both answers arrive later through
 * callbacks. Those callbacks write the margins and the correction factor under a shared lock.
 * GetDeposit copies both under that lock and then computes without holding it. Until the margins
 * arrive, the tiered path returns no deposit. Dispose marks the provider as disposed and cancels
 * the margin subscription, so any margin answer that arrives afterwards is dropped.
 */
using System;
using System.Globalization;
using CALRIRIX.Business.BetInputAccountService;
using CALRIRIX.Business.Properties;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Deposit
{
    /// <summary>
    /// Works out the deposit of one account's deal in one instrument from the account's tiered
    /// margins for the instrument, which it subscribes to on creation and drops on Dispose.
    /// <para>The tiered deposit charges each slice of the size at its band's margin factor (a
    /// percentage of price * lot size, or points * lot size). A guaranteed stop limits it to the risk
    /// up to the stop plus the limited-risk premium, scaled by the account location's correction
    /// factor (CRDepositCorrectionTable); another stop limits it to the risk up to the stop plus the
    /// slippage factor, in a band's units. Binaries risk their premium, knockouts the distance to the
    /// knockout level.</para>
    /// </summary>
    public class DepositProvider : IDepositProvider
    {
        /// <summary>
        /// A binary sell risks this maximum minus the price. A sell at 30 risks 70 per unit, while
        /// a buy at 30 risks 30.
        /// </summary>
        private const decimal BinaryMaximum = 100m;

        private readonly IInstrumentDepositSettings _settings;
        private readonly string _account;
        private readonly Logger _logger;
        private readonly IAccountMarginDataProvider _marginDataProvider;
        private readonly string _lotSizeKey;
        /// <summary>
        /// Guards _margins, _correctionFactor and _disposed. The callbacks write these fields and
        /// GetDeposit and Dispose read them.
        /// </summary>
        private readonly object _lock = new object();

        private AccountTieredMarginsV2 _margins;
        /// <summary>
        /// Stays 1 until the location answer yields a factor. Until then, guaranteed-stop deposits
        /// are not scaled.
        /// </summary>
        private decimal _correctionFactor = 1m;
        private bool _disposed;

        public event TwoParamsDelegate<IDepositProvider, string> OnMarginDataUpdated;

        public DepositProvider(IInstrumentDepositSettings settings, string account, Logger logger,
            AccountTieredMarginsRequesterBulk marginDataProvider)
        {
            _settings = settings;
            _account = account;
            _logger = logger;
            _marginDataProvider = marginDataProvider;

            IsValid = settings != null && !string.IsNullOrEmpty(settings.Symbol) &&
                      !string.IsNullOrEmpty(account) && marginDataProvider != null;

            if (IsValid)
            {
                // The lot size is formatted with the invariant culture, so 10.5 always gives
                // "10.5". Dispose passes the same key to CleanUp, so the cancellation matches the
                // subscription.
                _lotSizeKey = settings.LotSize.ToString(CultureInfo.InvariantCulture);
                _marginDataProvider.GetTieredMargins(account, settings.Symbol, _lotSizeKey, OnTieredMargins);
                _marginDataProvider.GetAccountLocation(account, OnAccountLocation);
            }
            else if (_logger != null)
            {
                _logger.Error("No deposit for account {0}, instrument {1}: {2}", account,
                    settings != null ? settings.Symbol : null, Resources.DepositProvider_Deposit_will_not_be_calculated);
            }
        }

        /// <summary>
        /// False when the instrument, account or margin source is missing; GetDeposit then gives an
        /// error (no account) or NoUnderlying.
        /// </summary>
        public bool IsValid { get; private set; }

        public DepositOutputData GetDeposit(IDepositInputData inputData)
        {
            // A missing account is checked before IsValid, so it gives the no-account error and
            // not NoUnderlying.
            if (string.IsNullOrEmpty(_account))
                return DepositOutputData.GetErrorDeposit(Resources.Margin_Amount_No_Account);

            if (!IsValid)
                return DepositOutputData.GetNoUnderlyingDeposit(Resources.DepositProvider_Deposit_will_not_be_calculated);

            if (inputData == null)
                return DepositOutputData.GetErrorDeposit("No deposit input for " + _settings.Symbol);

            AccountTieredMarginsV2 margins;
            decimal correctionFactor;
            // Both values are read in one lock, so a single computation never mixes margins and a
            // factor from different updates.
            lock (_lock)
            {
                margins = _margins;
                correctionFactor = _correctionFactor;
            }

            // The sign of the size is dropped. Direction matters only for binaries.
            decimal size = Math.Abs(inputData.Size);
            // A lot size of zero or below counts as 1.
            decimal lotSize = _settings.LotSize > 0 ? _settings.LotSize : 1m;
            decimal price = inputData.Price;

            // A zero size returns zero even before any margins have arrived.
            if (size == 0)
                return DepositOutputData.GetOkDeposit(decimal.Zero);

            if (_settings.InstrumentType == InstrumentTypeEnum.Binary)
            {
                // A sell of size 2 at price 30 with lot size 1 gives 2 * 1 * (100 - 30) = 140.
                decimal premium = inputData.Direction == TradeDirection.Sell ? BinaryMaximum - price : price;
                return DepositOutputData.GetOkDeposit(size * lotSize * premium);
            }

            decimal knockoutLevel;
            // A knockout whose level does not parse falls through to the margin-based path.
            if (_settings.InstrumentType == InstrumentTypeEnum.Knockout &&
                decimal.TryParse(inputData.KnockoutLevel, NumberStyles.Float, CultureInfo.InvariantCulture, out knockoutLevel))
            {
                // Price 105, level 100, size 2 and lot size 1 give 2 * 1 * 5 = 10.
                return DepositOutputData.GetOkDeposit(size * lotSize * Math.Abs(price - knockoutLevel));
            }

            // No margins yet: the subscription has not been answered.
            if (margins == null)
                return DepositOutputData.GetNoDeposit();

            decimal tiered;
            // Fails when there are no bands or when any band's factor does not parse. The caller
            // then returns the generic account error.
            if (!TryGetTieredDeposit(margins, size, lotSize, price, out tiered))
            {
                return DepositOutputData.GetErrorDeposit(
                    string.Format(Resources.Margin_Account_Generic_Message, _account, _settings.Symbol));
            }

            // Uses the absolute stop distance, so the sign of the distance does not matter.
            decimal stopRisk = size * lotSize * Math.Abs(inputData.StopDistance);
            switch (inputData.StopType)
            {
                case StopType.Guaranteed:
                    {
                        // Limited-risk data on the input takes precedence over the instrument's
                        // own.
                        LimitedRiskData limitedRisk = inputData.LimitedRiskData ?? _settings.LimitedRiskData;
                        // GetPremium receives price * lot size as its price. A percentage premium
                        // is therefore a share of the notional per unit, times size.
                        decimal premium = limitedRisk != null ? limitedRisk.GetPremium(price * lotSize, size) : decimal.Zero;
                        return DepositOutputData.GetOkDeposit((stopRisk + premium) * correctionFactor);
                    }
                case StopType.NonGuaranteed:
                case StopType.Trailing:
                    {
                        decimal slippage;
                        // The stop caps the deposit only when the distance is positive and the
                        // slippage parses. Tiered 100, stop risk 40 and slippage 20 give min(100,
                        // 60) = 60. Otherwise the tiered amount is used.
                        if (inputData.StopDistance > 0 && TryGetSlippage(margins, size, lotSize, price, out slippage))
                            return DepositOutputData.GetOkDeposit(Math.Min(tiered, stopRisk + slippage));
                        break;
                    }
            }

            return DepositOutputData.GetOkDeposit(tiered);
        }

        /// <summary>
        /// Charges each slice of size that falls in a band at that band's factor, e.g. bands 0-10 at
        /// 5% and 10+ at 10% give size 15 at price 100: 10 * 100 * 5% + 5 * 100 * 10% = 100.
        /// </summary>
        private static bool TryGetTieredDeposit(AccountTieredMarginsV2 margins, decimal size, decimal lotSize,
            decimal price, out decimal deposit)
        {
            deposit = decimal.Zero;
            // An empty band list counts as failure, not as a zero deposit.
            if (margins.Bands.Count == 0)
                return false;

            foreach (Band band in margins.Bands)
            {
                // A missing or unparseable minimum counts as 0, and a missing maximum as
                // unbounded.
                decimal minSize = ParseOr(band.MinSize, decimal.Zero);
                decimal maxSize = ParseOr(band.MaxSize, decimal.MaxValue);
                decimal factor;
                if (!TryParse(band.MarginFactor, out factor))
                    return false;

                // The loop skips a band whose minimum is at or above the size instead of stopping,
                // so the order of the bands does not matter.
                if (size <= minSize)
                    continue;

                // For size 15, a band from 10 to unbounded gives a slice of min(15, max) - 10 = 5.
                decimal slice = Math.Min(size, maxSize) - minSize;
                deposit += band.MarginFactorUnit == MarginUnit.PCT
                    ? slice * lotSize * price * factor / 100m
                    : slice * lotSize * factor;
            }

            return true;
        }

        private static bool TryGetSlippage(AccountTieredMarginsV2 margins, decimal size, decimal lotSize,
            decimal price, out decimal slippage)
        {
            slippage = decimal.Zero;
            decimal factor;
            // A slippage factor that does not parse leaves the deal without a stop-based cap.
            if (!TryParse(margins.SlippageFactor, out factor))
                return false;

            slippage = margins.SlippageFactorType == MarginUnit.PCT
                ? size * lotSize * price * factor / 100m
                : size * lotSize * factor;
            return true;
        }

        private static decimal ParseOr(string text, decimal fallback)
        {
            decimal value;
            return TryParse(text, out value) ? value : fallback;
        }

        private static bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private void OnTieredMargins(AccountTieredMarginsV2 margins)
        {
            lock (_lock)
            {
                // A margin answer that arrives after Dispose is dropped, and no update event is
                // raised for it.
                if (_disposed)
                    return;
                _margins = margins;
            }

            // The event is raised after the lock is released, so handlers never run while it is
            // held.
            OnMarginDataUpdated?.Invoke(this, _settings.Symbol);
        }

        private void OnAccountLocation(MelteRixMap map)
        {
            decimal factor;
            // A null map or an unknown company leaves the current factor in place.
            if (map == null || !AccountLocationDepositTable.GetCorrectionFactor(map.Company, out factor))
                return;

            lock (_lock)
            {
                _correctionFactor = factor;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // A second call to Dispose returns here, so CleanUp runs at most once.
                if (_disposed)
                    return;
                _disposed = true;
            }

            // Only a valid provider subscribed in the constructor, so only a valid one cancels.
            if (IsValid)
                _marginDataProvider.CleanUp(_account, _settings.Symbol, _lotSizeKey, OnTieredMargins);
        }
    }
}
