namespace CALRIRIX.Business.AccountStreamingFigures
{
  /// <summary>
  ///  This structure holds calculated values of Account streaming values.
  /// </summary>
  public struct StreamingFigures : IStreamingFigures
  {
    #region Private Attributes
    /// <summary>
    /// Every field is nullable, and a default instance holds null for all of them.
    /// </summary>
    private decimal? _availableCash;
    private decimal? _totalDeposit;
    private decimal? _equity;
    private decimal? _totalGainLoss;
    private decimal? _equityPercentage;
    private decimal? _availableToWithdraw;
    private decimal? _controlledProfitLoss;
    private decimal? _nonControlledProfitLoss;
    private decimal? _controlledDeposit;
    private decimal? _nonControlledDeposit;
    private decimal? _availableToDeal;
    private decimal? _totalAmountDue;
    private decimal? _cashInTransit;
    /// <summary>
    /// The unsettled cash and holdings fields are also nullable, but the parser only ever writes a
    /// number or zero into them.
    /// </summary>
    private decimal? _unsettledCreditCash;
    private decimal? _unsettledDebitCash;
    private decimal? _valueOfHoldings;
    private decimal? _collateral;

    /// <summary>
    /// DUP: Available Cash DailyUpdate (compares with cash in their LimitsStructure)  
    /// </summary>
    public decimal? AvailableCash
    {
      get => _availableCash;
      set => _availableCash = value;
    }

    /// <summary>
    /// DUP: Total Deposit DailyUpdate  
    /// </summary>
    public decimal? TotalDeposit
    {
      get => _totalDeposit;
      set => _totalDeposit = value;
    }

    /// <summary>
    /// DUP: Equity (XXX) UNSIGNED DailyUpdate  
    /// </summary>
    public decimal? Equity
    {
      get => _equity;
      set => _equity = value;
    }

    /// <summary>
    /// DUP: Total P/L Tick, LastTick  
    /// </summary>
    public decimal? TotalGainLoss
    {
      get => _totalGainLoss;
      set => _totalGainLoss = value;
    }

    /// <summary>
    /// DUP: Equity % UNSIGNED Delta1Ticks  
    /// </summary>
    public decimal? EquityPercentage
    {
      get => _equityPercentage;
      set => _equityPercentage = value;
    }

    /// <summary>
    /// DUP: Available To Withdraw (XXX) UNSIGNED DailyUpdate  
    /// </summary>
    public decimal? AvailableToWithdraw
    {
      get => _availableToWithdraw;
      set => _availableToWithdraw = value;
    }

    /// <summary>
    /// DUP: Total P/L Controlled Tick, LastTick  
    /// </summary>
    public decimal? ControlledProfitLoss
    {
      get => _controlledProfitLoss;
      set => _controlledProfitLoss = value;
    }

    /// <summary>
    /// DUP: Total P/L Non-Controlled Tick, LastTick  
    /// </summary>
    public decimal? NonControlledProfitLoss
    {
      get => _nonControlledProfitLoss;
      set => _nonControlledProfitLoss = value;
    }

    /// <summary>
    /// DUP: Total Deposit Controlled DailyUpdate  
    /// </summary>
    public decimal? ControlledDeposit
    {
      get => _controlledDeposit;
      set => _controlledDeposit = value;
    }

    /// <summary>
    /// DUP: Total Deposit Non-Controlled DailyUpdate  
    /// </summary>
    public decimal? NonControlledDeposit
    {
      get => _nonControlledDeposit;
      set => _nonControlledDeposit = value;
    }

    /// <summary>
    /// DUP: Available To Deal (XXX) UNSIGNED AccountStreaming  
    /// </summary>
    public decimal? AvailableToDeal
    {
      get => _availableToDeal;
      set => _availableToDeal = value;
    }

    /// <summary>
    /// DUP: #Not yet decided  
    /// </summary>
    public decimal? TotalAmountDue
    {
      get => _totalAmountDue;
      set => _totalAmountDue = value;
    }

    /// <summary>
    /// DUP: Cash In Transit (XXX) DailyUpdate
    /// </summary>
    public decimal? CashInTransit
    {
      get => _cashInTransit;
      set => _cashInTransit = value;
    }

    /// <summary>
    /// DUP: UNSETTLED DEBIT - CASH (UDC) AccountStreaming  
    /// </summary>
    public decimal? UnsettledDebitCash
    {
      get => _unsettledDebitCash;
      set => _unsettledDebitCash = value;
    }

    /// <summary>
    /// DUP: UNSETTLED CREDIT - CASH (UDC) AccountStreaming  
    /// </summary>
    public decimal? UnsettledCreditCash
    {
      get => _unsettledCreditCash;
      set => _unsettledCreditCash = value;
    }

    /// <summary>
    /// DUP: Value of Holding (XXX) AccountStreaming  
    /// </summary>
    public decimal? ValueOfHoldings
    {
      get => _valueOfHoldings;
      set => _valueOfHoldings = value;
    }

    /// <summary>
    /// DUP: Collateral AccountStreaming  
    /// </summary>
    public decimal? Collateral
    {
      get => _collateral;
      set => _collateral = value;
    }
    #endregion
  }
}
