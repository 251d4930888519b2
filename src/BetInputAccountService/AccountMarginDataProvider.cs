/*
 * Defines margin units and a disposable contract for fetching tiered margins and account location.
 * Results come back through delegates declared on AccountTieredMarginsRequester rather than as
 * return values. CleanUp takes the same callback type as GetTieredMargins.
 */
namespace CALRIRIX.Business.BetInputAccountService
{
    public enum MarginUnit
    {
        None,
        PCT,
        PTS
    }

    /// <summary>
    /// Every tiered margin value, including band multipliers and factors, is a string, so consumers
    /// must parse it before doing arithmetic.
    /// </summary>
    public interface IAccountTieredMargins
    {
        string Nes { get; }

        string BandA_Multiplier { get; }

        string BandB_Multiplier { get; }

        string BandC_Multiplier { get; }

        string BandD_Multiplier { get; }

        string BandA_Action { get; }

        string BandB_Action { get; }

        string BandC_Action { get; }

        string BandD_Action { get; }

        /// <summary>
        /// DepositFactor and SlippageFactor each come with a companion Type string.
        /// </summary>
        string DepositFactor { get; }

        string DepositFactorType { get; }

        string SlippageFactor { get; }

        string SlippageFactorType { get; }
    }

    public interface IAccountMarginDataProvider : System.IDisposable
    {
        void GetTieredMargins(string account, string epic, string lotSize,
            AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack);

        void GetAccountLocation(string account, AccountTieredMarginsRequester.OnAccountLocationUpdateDel callBack);

        void CleanUp(string account, string symbol, string toString,
            AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack);
    }
}
