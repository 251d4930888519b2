/*
 * Streamed money figures for an account. Each is a nullable decimal, so a figure can be absent
 * (null) rather than zero.
 */
namespace CALRIRIX.Business.AccountStreamingFigures
{
	public interface IStreamingFigures
	{
		decimal? AvailableCash { get; set; }
		decimal? TotalDeposit { get; set; }
		decimal? Equity { get; set; }
		decimal? TotalGainLoss { get; set; }
		/// <summary>
		/// The contract does not fix whether this is a fraction or a whole-number percentage.
		/// </summary>
		decimal? EquityPercentage { get; set; }
		decimal? AvailableToWithdraw { get; set; }
		decimal? ControlledProfitLoss { get; set; }
		decimal? NonControlledProfitLoss { get; set; }
		decimal? ControlledDeposit { get; set; }
		decimal? NonControlledDeposit { get; set; }
		decimal? AvailableToDeal { get; set; }
		decimal? TotalAmountDue { get; set; }
		decimal? CashInTransit { get; set; }
		decimal? UnsettledDebitCash { get; set; }
		decimal? UnsettledCreditCash { get; set; }
		decimal? ValueOfHoldings { get; set; }
		decimal? Collateral { get; set; }
	}
}
