/*
 * An identifier string with its IdentifierType, comparable for equality with other identifiers.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public interface IAbstractIdentifier
		: IEquatable<IAbstractIdentifier>
	{
		string Identifier { get; }
		IdentifierType IdentifierType { get; }
	}
}
