/*
 * Fetches instrument definitions by key, by key with a type string or identifier-type enum, or by
 * an InstrumentIdentifier. Each returns success and gives the definition as an out value, and a
 * separate lookup reads only the cache. It also records European symbols and requests snapshots
 * delivered through SnapshotUpdate. Symbol-search results map to SOR and ALT entries, and
 * version-change and update events are raised.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;
using System;

namespace CALRIRIX.Business
{
	public interface IInstrumentDefinitionService
	{
		event EventHandler<InstrumentVersionChangedEventArgs> InstrumentVersionChanged;
		event EventHandler<UpdateEventArgs> UpdateEvent1;

		bool GetInstrument(string strKey, out InstrumentDefinitionClass instrument);
		bool GetInstrument(string strKey, string type, out InstrumentDefinitionClass instrument);
		bool GetInstrument(InstrumentIdentifier identifier, out InstrumentDefinitionClass instrument);

		bool GetInstrument(string strKey, InstrumentIdentifier.IdentifierType type, out InstrumentDefinitionClass instrument);
		bool TryGetInstrumentFromCache(string strKey, out InstrumentDefinitionClass instrument);

		void AddEuropeanSymbol(string symbol);
		bool IsEuropeanInstrument(string symbol);

		event EventHandler<FixMessage> SnapshotUpdate;
		void RequestSnapshot(string key);

		IList<SymbolSearchResultElement> GetSymbolSearchInstruments(Dictionary<string, SymbolEntryDescriptor> listOfSymbols);
		Dictionary<string, SymbolSearchResultElement> GetSORMappings(List<SymbolSearchResultElement> Results);
		Dictionary<string, SymbolSearchResultElement> GetALTMappings(List<SymbolSearchResultElement> result);

		IInstrumentProvider InstrumentProvider { get; }
	}
}
