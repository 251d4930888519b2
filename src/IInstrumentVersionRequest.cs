/*
 * Sends a version request through a given interest handler for a user.
 */
namespace CALRIRIX.Business
{
	public interface IInstrumentVersionRequest
	{
		void SendRequest(InterestHandler instrumentData, string userName );
	}
}
