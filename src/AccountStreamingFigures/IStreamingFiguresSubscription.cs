using System;

namespace CALRIRIX.Business.AccountStreamingFigures
{
	/// <summary>
	/// Defines an interface which can obtain streaming figures for a specified account.
	/// </summary>
	public interface IStreamingFiguresSubscription
	{
        /// <summary>
        /// Subscribe starts the StreamingFiguresUpdate events for the account and Unsubscribe stops
        /// them.
        /// </summary>
        event EventHandler<StreamingFiguresUpdateEventArgs> StreamingFiguresUpdate;
        void Subscribe();
        void Unsubscribe();
	}
}
