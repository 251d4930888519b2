/*
 * Adds L2 message handlers by group, group type and message type, and removes them by group.
 */
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
	public interface IInterestHandlerManagerRepository
	{
		void AddInterest(string group ,  string groupType , string messageType, L2MsgHandler ParsedBM );
		void RemoveInterest( string group , L2MsgHandler ParsedBM );     
	}
}
