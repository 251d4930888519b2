using System;

namespace CALRIRIX.Business.Alerts
{
	/// <summary>
	/// The alert action which is run when an alert is triggered.
	/// </summary>
	public interface IAlertAction
		: IDisposable
	{
		/// <summary>
		/// Runs the action for the alert that was triggered. Disposable.
		/// </summary>
		void Run(Alert alert);
	}
}
