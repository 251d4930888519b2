/*
 * Creates instruments from messages of type T. The factory derives a primary key and exchange
 * symbol from a message, decides whether the instrument is active or to be removed, creates a
 * handler and validates updates against an existing handler. Each handler then turns FIX or
 * protobuf instrument messages into updates.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentDefinition.Interfaces
{
    /// <summary>
    ///  Factory to create an instrument driven by the message received
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IInstrumentFactory<T> : IDisposable
    {
        string GetPrimaryKey(T message);
        string GetExchangeSymbol(T message);
        IInstrumentHandler CreateInstance(T message);
        bool IsInstrumentActive(T message);
        bool ValidateUpdateMessage(T Message, IInstrumentHandler obj);
        bool IsInstrumentRemove(T message);
    }
    public interface IInstrumentHandler : IL2Object
    {
        IUpdate Process(FixMessage message);
        IUpdate Process(Instrument message);
    }
}
