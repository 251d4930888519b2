/*
 * Builds an IClientAccount from an XML string passed to Create.
 */
namespace CALRIRIX.Business.AccountManagement.Clients
{
	public interface IClientAccountFactory
	{
        IClientAccount Create(string xml);
	}
}
