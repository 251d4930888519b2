/*
 * Values have gaps: Required is 0, Loading 1, Requesting 3 and Downloaded 30.
 */
namespace CALRIRIX.Business
{
    public enum InstrumentDefinitionRequest
    {
        Required,
        Loading,
        Requesting = 3,
        Downloaded = 30
    }
}
