/*
 * Keeps a string tree of nodes in which GetParent returns a single parent for each node, and
 * resolves primary identifiers to instrument definitions. Callers register delegates to hear about
 * venue changes and pass a delegate to the StopListening methods to detach it. An instrument
 * definition service is supplied through SetupInstrumentDefinitionService.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.SORLookupService
{
    /// <summary>
    /// Receives the full new list of venues, not just a difference from the old list.
    /// </summary>
    public delegate void PrimaryVenueChangeDelegate(List<string> newVenueList);

    /// <summary>
    /// Receives only the venue name as a string.
    /// </summary>
    public delegate void VenueRemovedDel(string name);

    public interface ISorLookup
    {
        void Add(string node, string parent);

        string GetParent(string node);

        List<string> GetNodes(string parent);

        InstrumentDefinitionClass GetInstrumentDefinitionForNodeWithSymbolSfx(string primaryID, string nodeSymbolSfx);

        void ListenToChangesOnVenue(string venue, VenueRemovedDel callback);

        void ListenToChangesOnPrimaryVenue(string primaryVenue, PrimaryVenueChangeDelegate callback);

        void Remove(string node, string parent);

        void StopListeningToChangesOnPrimaryVenue(string p, PrimaryVenueChangeDelegate SORVenueChange);

        void StopListeningToChangesOnVenue(string p, VenueRemovedDel del);

        string SymbolObjectToParentRIC(object o, bool useRIC);

        InstrumentDefinitionClass SymbolObjectToParentInstrument(object o);

        InstrumentDefinitionOTC GetOTCParentInstrument(InstrumentDefinitionClass instrumentFrom);

        InstrumentDefinitionClass GetSmartInstrumentDefinition(string primaryID);

        void SetupInstrumentDefinitionService(IInstrumentDefinitionService instrumentDefinitionService);
    }
}
