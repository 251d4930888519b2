/*
 * Raises incoming updates through UpdateEvent and sends L2 messages to a named target with a
 * numeric message ID.
 */
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
	public interface IInterestHandler 
	{
        event InterestHandler.OnUpdate UpdateEvent;
		string ToString();
		int GetHashCode();

		void SendMessage(IL2Message msg, string strTarget, uint nMsgID);
		void Dispose();
	}
}
