/*
 * Exposes the current identifier and account identifier. It raises events when either one changes
 * and when the set of available identifiers of either kind changes.
 */
using System;


namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public interface ICoordinator
	{
		event EventHandler<IdentifierChangedEventArgs> IdentifierChanged;
		event EventHandler<AccountIdentifierChangedEventArgs> AccountIdentifierChanged;
		event EventHandler<AvailableIdentifiersChangedEventArgs<IAbstractIdentifier>> AvailableIdentifiersChanged;
		event EventHandler<AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>>> AvailableAccountIdentifiersChanged;

		IAbstractIdentifier Identifier { get; }
		IAbstractIdentifier<IAccountDetails> AccountIdentifier { get; }
	}
}
