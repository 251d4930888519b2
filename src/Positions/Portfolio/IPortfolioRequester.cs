using System;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.Positions.Updates;

namespace CALRIRIX.Business.Positions.Portfolio
{
	/// <summary>
	/// Sends portfolio amendments and reports their progress through events.
	/// </summary>
	public interface IPortfolioRequester
	{
		/// <summary>
		/// Triggers process to call PoskeeperAmendPortfolioXML to send XML to server
		/// </summary>
		/// <param name="bookCostUpdate">
		/// Object containing details on update
		/// </param>
		void AmendPortfolio(BookCostUpdate bookCostUpdate);

		/// <summary>
		/// Cancel subscription for all Portfolio changes for specified account ID
		/// </summary>		
		/// <param name="accountId">
		/// Cancellation is for specified Account ID
		/// </param>
		bool CancelSubscription(string accountId);

		/// <summary>
		/// Event reporting update on Portfolio amendment request
		/// </summary>
		event TwoParamsDelegate<string, string> BroadcastUpdateEvent;

		/// <summary>
		/// Event reporting connection status update
		/// </summary>
		event SingleParamDelegate<string> UpdateStatusEvent;
	}
}
