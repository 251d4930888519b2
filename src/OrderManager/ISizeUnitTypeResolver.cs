namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Chooses the size unit in which an OTC order's quantity is sent.
    /// </summary>
    public interface ISizeUnitTypeResolver
    {
        SizeUnitType Resolve(InstrumentDefinitionOTC instrumentDefinitionOtc);
    }
}
