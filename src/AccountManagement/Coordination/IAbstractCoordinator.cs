/*
 * Coordinator contract that adds an asynchronous Begin/End pair for acquiring an identity
 * coordination token within a millisecond timeout.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public interface IAbstractCoordinator< TCoordinator >
		: ICoordinator
	    , IFactoryProvider<ICoordinatationServiceFactory>
		where TCoordinator : ICoordinator
	{
		/// <summary>
		/// Pass the returned IAsyncResult to EndAcquireIdentityCoordinationToken to get the token.
		/// </summary>
		IAsyncResult BeginAcquireIdentityCoordinationToken( int millisecondsTimeout, AsyncCallback asyncCallback, object state );
		IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>> EndAcquireIdentityCoordinationToken( IAsyncResult asyncResult );
	}
}
