/*
 * Defines the statuses of a deposit calculation and the contracts around it. A disposable provider
 * turns input data into output data and raises an event when margin data updates. Separate
 * interfaces describe an instrument's deposit settings and the proposed trade: direction, stop,
 * size, price, positions, limited risk and knockout level.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.Deposit;



namespace CALRIRIX.Business.Deposit
{
    /// <summary>
    /// Status of the deposit calculator task execution
    /// </summary>
    public enum DepositStatus
    {
        NoDeposit,
        Error,
        Margined,
        NoUnderlying,
        Profile,
        Ok
    }

    public interface IDepositProvider : System.IDisposable
    {
        DepositOutputData GetDeposit(IDepositInputData inputData);

        /// <summary>
        /// Handlers receive the provider itself and a string argument.
        /// </summary>
        event TwoParamsDelegate<IDepositProvider, string> OnMarginDataUpdated;

    }

    public interface IInstrumentDepositSettings
    {
        decimal LotSize { get; set; }
        LimitedRiskData LimitedRiskData { get; set; }

        InstrumentTypeEnum InstrumentType { get; set; }

        string Symbol { get; set; }
        bool IsBetting { get; set; }
        bool IsCFD { get; set; }
    }

    /// <summary>
    /// KnockoutLevel is a string while the other numeric inputs are decimals.
    /// </summary>
    public interface IDepositInputData
    {
        TradeDirection Direction { get; set; }
        StopType StopType { get; set; }
        decimal StopDistance { get; set; }
        decimal Size { get; set; }
        decimal Price { get; set; }
        decimal TotalQuantityOfPositions { get; set; }
        LimitedRiskData LimitedRiskData { get; set; }
        string KnockoutLevel { get; set; }
}

}
