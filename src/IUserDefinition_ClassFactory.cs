using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Makes the UserDefinition that the user-definition service keeps.
	/// </summary>
	public interface IUserDefinition_ClassFactory : IFixMessageClassFactory
	{
	}
}
