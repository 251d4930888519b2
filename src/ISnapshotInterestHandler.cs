/*
 * Adds and removes snapshot-response callbacks keyed by market data request id; a second interface
 * exposes an InvokeSnapshotResponse event.
 */
using System;


namespace CALRIRIX.Business
{
    public interface ISnapshotInterestHandler
    {
        void AddInterestSnapshotResponse(string MarketDataRequestID, InterestHandler.OnUpdate SnapshotResponse_UpdateEvent);
        void RemoveInterestSnapshotResponse(string MarketDataRequestID, InterestHandler.OnUpdate SnapshotResponse_UpdateEvent);
    }

    public interface ISnapshotInvoker
    {
        event EventHandler InvokeSnapshotResponse;
    }

}
