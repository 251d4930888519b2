using System;
using CALRIRIX.Business.Deposit;
using CALRIRIX.Business.Positions.Decorators;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.Business.BetInputAccountService;
using System.ComponentModel;
using System.Threading;

namespace CALRIRIX.Business.Positions.Injectors
{
    /// <summary>
    /// Singleton that recalculates each subscribed position's deposit when its inputs change, while
    /// a background thread refreshes tiered margin data.
    /// </summary>
    class PositionDepositInjector : IPositionInjector,IDisposable
    {
        public PositionDepositInjector()
        {
            _depositLogger = new Logger(this.GetType());
            _dataSource = new AccountTieredMarginsRequesterBulk();
            // The thread starts as soon as the instance is built, in the background so that it
            // does not keep the process alive.
            _marginDataRequestThread = new Thread(new ThreadStart(this.RequestLoop));
            _marginDataRequestThread.Name = "Bulk Margin Data Requester";
            _marginDataRequestThread.IsBackground = true;
            _marginDataRequestThread.Start();
        }

        #region Static Instance Members
        public static PositionDepositInjector Instance
        {
            get
            {
                // Double-checked locking. The volatile field stops other threads from seeing a
                // partly built instance.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new PositionDepositInjector();
                        }
                    }
                }
                return _instance;
            }
        }

        private volatile static PositionDepositInjector _instance = null;
        private static object _instanceLock = new Object();
        private Thread _marginDataRequestThread;

        #endregion Static Instance Members

        #region Public Interface

        /// <summary>
        /// Dispose only raises the flag. The request loop exits after its current sleep, up to a
        /// second later. Handlers stay attached but return at once.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
        }
        #endregion Public Interface

        #region Private Members

        private AccountTieredMarginsRequesterBulk _dataSource = null;
        private Logger _depositLogger = null;

        private bool _disposed = false;
        #endregion Private Members

        #region Private Interface
        private void RequestLoop()
        {
            while (!_disposed)
            {
                if (_dataSource != null)
                {
                    _dataSource.PerformRequest();
                }
                // One bulk request per second. Pairs added through AddDetailsForRequest are
                // included from the next pass.
                Thread.Sleep(1000); //Request every second only.
            }
        }
        #endregion

        #region IPositionInjector Members

        public void AddSubscriber(MarginedPosKeeperEntry entry)
        {
            entry.PropertyChanged += new PropertyChangedEventHandler(entry_PropertyChanged);
        }

        public void RemoveSubscriber(MarginedPosKeeperEntry entry)
        {
            // This detaches the handler because delegates to the same method on the same instance
            // compare equal.
            entry.PropertyChanged -= new PropertyChangedEventHandler(entry_PropertyChanged);
        }

        // whenever a position is updated the routine updates the deposit inputs
        // of the position and asks its deposit provider to calculate the deposit

        private void entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_disposed) return;
            PositionDefinition pos = sender as PositionDefinition;
            if (pos != null)
            {
                if (e.PropertyName == "Instrument")
                {
                    // Get insrument's deposit settings. Set pos order attribute.
                    IInstrumentDepositSettings inst = InstrumentDepositSettings.FromInstrument(pos.Instrument);
                    pos.SetAttribute<IInstrumentDepositSettings>("DepositSettings", inst);

                    // Get previous deposit provider. Set new order atribute
                    DepositProvider prov = pos.GetAttribute<DepositProvider>("DepositProvider");

                    // Dispose the replaced provider before the new one takes its place on the
                    // position.
                    if (prov != null)
                        prov.Dispose();

                    prov = new DepositProvider(inst, pos.Account, _depositLogger, _dataSource);
                    // Registers the account and symbol so the bulk margin request covers this
                    // position.
                    _dataSource.AddDetailsForRequest(pos.Account, pos.Symbol);

                    pos.SetAttribute<DepositProvider>("DepositProvider", prov);
                }

                if (e.PropertyName == "CurrentPrice" ||
                    e.PropertyName == "Direction" ||
                    e.PropertyName == "OpenSize" ||
                    e.PropertyName == "StopDistance" ||
                    e.PropertyName == "StopType")
                {
                    DepositInputData input = pos.GetAttribute<DepositInputData>("DepositInputData");

                    // if we have already created provder before then just update
                    // input data provider already has spread bet created with static atttibutes
                    if (input == null)
                    {
                        input = new DepositInputData();
                        pos.SetAttribute<DepositInputData>("DepositInputData", input);
                    }

                    // The direction follows the sign of DepositSize. Zero counts as Sell.
                    input.Direction = pos.DepositSize > 0 ? TradeDirection.Buy : TradeDirection.Sell;

                    // Binary instruments use the opening level. Others scale the current price,
                    // treating a factor of 0 as 1. For example, 12345 with factor 100 gives
                    // 123.45.
                    if (this.UseStartPriceForDepositCalculation(pos.Instrument))
                        input.Price = pos.OpenLevelDecimal;
                    else
                        input.Price = pos.CurrentPrice / (pos.ScaleFactor == 0 ? 1 : pos.ScaleFactor);

                    decimal kol;
                    // The knockout level is copied only when it parses as a positive number.
                    // Otherwise the reused input keeps its earlier value.
                    if (decimal.TryParse(pos.DisplayKnockoutLevel, out kol) && (kol > 0))
                    {
                        input.KnockoutLevel = pos.DisplayKnockoutLevel;
                    }

                    // Size with correct sign
                    input.Size = pos.DepositSize;
                    input.StopDistance = pos.StopDistance;
                    input.StopType = pos.StopTypeEx;

                    DepositProvider prov = pos.GetAttribute<DepositProvider>("DepositProvider");

                    if (prov == null)
                    {
                        // provider should not be null by now
                        // if some settings are missing e.g. instrument itself has no deposit settings
                        // it should still not result in null provider it will just make IsValid property
                        // on the provider object false. This is just double check anyway
                        return;
                    }

                    // since provider objects are created only when settings are encountered
                    // for an instrument, if by any mean settings are missing provider is not
                    // created and position updates should not proceed
                    // its just double check
                    if (input.Price == decimal.MaxValue)
                        return;

                    try
                    {
                        DepositOutputData output = prov.GetDeposit(input);

                        // decimal.MaxValue marks a deposit that cannot be given. Margined also
                        // sets IsMargined, which is never cleared here.
                        switch (output.Status)
                        {
                            case DepositStatus.Margined:
                                pos.IsMargined = true;
                                pos.Deposit = decimal.MaxValue;
                                break;
                            case DepositStatus.NoDeposit:
                            case DepositStatus.Error:
                            case DepositStatus.NoUnderlying:
                                pos.Deposit = decimal.MaxValue;
                                break;
                            default:
                                pos.Deposit = output.Deposit;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged, and Deposit keeps its previous value.
                        Logger.Log(LogLevel.Error, ex.Message);
                    }
                }
            }
            return;
        }
        #endregion IPositionInjector Members

        private bool UseStartPriceForDepositCalculation(InstrumentDefinitionClass instrument)
        {
            // The instrument type is stored as a string, so it is compared with the enum name.
            return (instrument != null && instrument.InstrumentType == InstrumentTypeEnum.Binary.ToString());
        }
    }
}
