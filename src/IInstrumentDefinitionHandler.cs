/*
 * Keeps instruments by symbol: add them, optionally with a range search, remove or clear them.
 * Update and deletion events are raised, and the service it uses is settable.
 */
using System;

namespace CALRIRIX.Business
{
	public interface IInstrumentDefinitionHandler
	{
		event InstrumentDefinition_Handler.InstrumentUpdateDelegate InstrumentUpdateEvent;
		event EventHandler<InstrumentDeletedEventArgs> InstrumentDeleted;
		InstrumentDefinitionClass AddInstrument(string strSymbol);
		InstrumentDefinitionClass AddInstrument(string strSymbol, InstrumentDefinition_Handler.InstrumentRangeSearch rangeSearch);
		bool RemoveInstrument(string strSymbol);
		void ClearInstruments();
		void Dispose();
		IInstrumentDefinitionService InstrumentDefinitionService { get; set; }
	}
}
