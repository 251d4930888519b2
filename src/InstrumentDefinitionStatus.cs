/*
 * Lookup outcome of an instrument definition; NotFound is the default (zero) value.
 */
namespace CALRIRIX.Business
{
    public enum InstrumentDefinitionStatus
    {
        NotFound,
        Requesting,
        Found
    }
}
