/*
 * Extends IL2Order with position data: account, side, stop and limit levels, trailing settings,
 * bid and ask prices, spreads and scale factor.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business
{
	public interface IL2Position : IL2Order
	{
		PositionType PositionType { get; }
		string Account	{ get; }
		string AccountType { get; set; }

		bool SideBool { get; }

		string LimitLevel { get; set; }
		string StopLevel { get; set; }
		bool GuaranteedStop { get; set; }
		bool TrailingStop { get; set; }
		string TrailingDistance { get; set; }
		string TrailingStep { get; set; }
		string BidPx { get; set; }
		string AskPx { get; set; }
		string Price { get; set; }


		string ControlledRiskSpread { get; set; }
		string PublishedSpread { get; set; }
		/// <summary>
		/// ScaleFactor and VolToUse are decimals while the levels and prices are strings, so
		/// combining them needs parsing.
		/// </summary>
		decimal ScaleFactor { get; }

		string OrderFixMessage { get; }
		string PositionId { get; }
		Currency Currency { get; }
        bool IsShare { get; }

        decimal VolToUse { get; }
	}
}
