using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Delivers the logon messages the host program handed in.
	/// </summary>
	public interface ILocalMessageUserDefinitionFixLogonRequester : IFixMessageRequester
	{
	}
}
