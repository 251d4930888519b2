/*
 * RENVOLIO instrument definition for constant-leverage tradeables, differing from its parent only
 * by a fixed LeverageFactor text.
 */
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business;

public class InstrumentDefinitionRENVOLIOConstantLeverage : InstrumentDefinitionRENVOLIO
{
    public static string FactoryKey => "RENVOLIO";

    public InstrumentDefinitionRENVOLIOConstantLeverage(string strSymbol)
        : base(strSymbol)
    { }

    public string LeverageFactor => "X";
}
