/*
 * Bet input coordinator that adds a Refresh call and a RefreshStarted event, and passes itself as
 * its own generic coordinator argument.
 */
using System;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.AccountManagement.Coordination;


namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public interface IBetInputCoordinator
        : IAbstractCoordinator<IBetInputCoordinator>
        , ICoordinator
        , IFactoryProvider<ICoordinatationServiceFactory>
    {
        event EventHandler<EventArgs> RefreshStarted;

        void Refresh();
    }
}
