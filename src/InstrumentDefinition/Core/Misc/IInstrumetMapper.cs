/*
 * Maps a message of type T onto instrument definitions, with one bool-returning method per
 * instrument type. A settable count is named NumberOfChanges.
 */
using CALRIRIX.Business.InstrumentDefinition.InstrumentTypes;

namespace CALRIRIX.Business.InstrumentDefinition.Core.Misc
{
    public interface IInstrumetMapper<T> where T : class
    {
        int NumberOfChanges { get; set; }
        bool  Map( T msg, InstrumentDefinitionFields instrument );
        bool  MapFuture( T msg, InstrumentDefinitionFuture instrument );
        bool MapLSE(T msg, InstrumentDefinitionLSE instrument);
        bool  MapOTC( T msg, InstrumentDefinitionOTC instrument );
        bool MapRENVOLIO(T msg, InstrumentDefinitionRENVOLIOCoveredWarrants instrument);
    }
}
