/*
 * Builds an IClientDetails from an XML string passed to Create.
 */
namespace CALRIRIX.Business.AccountManagement.Clients
{
	public interface IClientDetailsFactory
	{
        IClientDetails Create(string xml);
	}
}
