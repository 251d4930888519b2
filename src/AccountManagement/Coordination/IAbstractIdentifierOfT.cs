/*
 * Identifier that can carry settable Details of type T, alongside an IsLoaded flag.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public interface IAbstractIdentifier< T >
		: IAbstractIdentifier
		, IEquatable<IAbstractIdentifier>
		where T : class
	{
		bool IsLoaded { get; }
		T Details { get; set; }
	}
}
