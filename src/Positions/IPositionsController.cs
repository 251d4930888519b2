/*
 * Controls position data. It binds an adapted list to an account's working orders, open positions
 * or physical holdings, unsubscribes the list, resets all sessions and exposes a status. The
 * helper clears the positions cache, given the event serializer, the cache and callbacks for
 * re-requesting and refreshing.
 */
using System;
using System.Windows.Forms;
using CALRIRIX.Business.Positions.Binding;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.Status;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.Positions
{
    public interface IPositionsController
    {
        /// <summary>
        /// This is a delegate property and not an event, so assigning to it replaces any earlier
        /// handler.
        /// </summary>
        EventHandler OnPosKeeperReset { get; set; }
        void ResetAllSessions();
        PositionControllerStatus Status { get; }
        void Unsubscribe<T>(AdaptedPositionList<T> adaptedList) where T : IPositionAdapter;
        void BindToPhysicalHoldings<T>(AdaptedPositionList<T> adaptedList, string account) where T : IPositionAdapter;
        void BindToOpenPositions<T>(AdaptedPositionList<T> adaptedList, string account) where T : IPositionAdapter;
        void BindToWorkingOrders<T>(AdaptedPositionList<T> adaptedList, string account) where T : IPositionAdapter;
    }

    public interface IPositionsServiceHelper
    {
        void ClearPositionsCache(bool serverReconnect, EventSerializer eventPump, PositionsCache cache,
            EventSerializerDelegate reRequestDel, MethodInvoker CacheRefreshed, MethodInvoker RefreshMiniPositions);
    }
}
