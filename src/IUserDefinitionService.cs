using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Holds the logged-on user's definition and raises its changes.
	/// </summary>
	public interface IUserDefinitionService
	{
		event SingleParamDelegate<IUpdate> UpdateEvent;

		UserDefinition UserDefinition { get; }

		/// <summary>
		/// Asks the logon requester for the logon messages.
		/// </summary>
		void DoRequest();
	}
}
