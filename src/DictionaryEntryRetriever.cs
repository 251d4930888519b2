/*
 * Looks up one instrument definition by symbol and reports it to a single callback: once
 * immediately if the lookup answers at once, and again on every later definition update. The
 * constructor creates its own InstrumentDefinition_Handler over the shared
 * InstrumentDefinitionService, subscribes to its updates, then adds the symbol. Each
 * InstrumentDefinitionUpdate replaces the held definition and raises SymbolSuffixReceived again.
 * Disposing clears and disposes the handler.
 */
#region Using directives

using System;

using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

#endregion


namespace CALRIRIX.Business
{
    public class DictionaryEntryRetriever : IDisposable
    {
        public const string ComponentNameDebugPrefix = "(DictionaryEntryRetriever): ";
        InstrumentDefinitionClass instrumentDef;
        InstrumentDefinition_Handler instrumentHandler;

        public event EventHandler<DictionaryEntryRetrieverEventArgs> SymbolSuffixReceived;
        private delegate void InstrumentUpdateDelegate(IUpdate Update);

        public DictionaryEntryRetriever(string symbol, EventHandler<DictionaryEntryRetrieverEventArgs> symbolSuffixDelegate)
        {
            // Assignment makes the given delegate the only subscriber. It is invoked without a
            // null check, so it must not be null.
            SymbolSuffixReceived = symbolSuffixDelegate;
            instrumentHandler = new InstrumentDefinition_Handler(InstrumentDefinitionService.Instance);

            if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, ComponentNameDebugPrefix + "InstrumentDefinition_Handler Construct.");
            // Subscribing before AddInstrument means an update raised during that call already
            // reaches InstrumentUpdateEvent.
            instrumentHandler.InstrumentUpdateEvent += new InstrumentDefinition_Handler.InstrumentUpdateDelegate(InstrumentUpdateEvent);

            instrumentDef = instrumentHandler.AddInstrument(symbol);
            if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, ComponentNameDebugPrefix + "InstrumentDefinition_Handler AddInstrument.");
            // A null result raises nothing now; the callback then fires only when an update
            // arrives.
            if (instrumentDef != null)
            {
                SymbolSuffixReceived(this, new DictionaryEntryRetrieverEventArgs(instrumentDef));
            }
        }

        ~DictionaryEntryRetriever()
        {
            // On finalization only instrumentDef is cleared; the handler is left untouched.
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Standard .NET implementation of disposer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public InstrumentDefinitionClass InstrumentDef
        {
            get { return instrumentDef; }
            set { instrumentDef = value; }
        }

        private void InstrumentUpdateEvent(IUpdate update)
        {
            InstrumentDefinitionUpdate instrumentDefUpdate = update as InstrumentDefinitionUpdate;

            // Other IUpdate types are ignored. Each definition update replaces instrumentDef
            // without checking which symbol it carries.
            if (instrumentDefUpdate == null)
            {
            }
            else
            {
                instrumentDef = instrumentDefUpdate.Instrument;
                SymbolSuffixReceived(this, new DictionaryEntryRetrieverEventArgs(instrumentDef));
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
            }

            // Cleared while the handler is still live, before it is disposed. This cleanup
            // runs only when disposing, as the managed handler may be gone during finalization.
            if (disposing && instrumentHandler != null)
            {
                instrumentHandler.ClearInstruments();

                if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, ComponentNameDebugPrefix + "InstrumentDefinition_Handler ClearInstruments.");
                instrumentHandler.Dispose();
                if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, ComponentNameDebugPrefix + "InstrumentDefinition_Handler Dispose.");
            }

            // Runs on both paths, so InstrumentDef reads null after Dispose or finalization.
            instrumentDef = null;
        }
    }
}
