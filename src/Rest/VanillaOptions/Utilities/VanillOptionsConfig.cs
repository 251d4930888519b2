namespace CALRIRIX.Business.Rest.VanillaOptions.Utilities
{
    /// <summary>
    /// Config of the vanilla options naming pattern service ("instruments/vanilla-options/naming-pattern"
    /// on the instrument REST server), which answers a GET with a JSON list of patterns.
    /// </summary>
    public class VanillOptionsConfig : RestConfigBase
    {
        public VanillOptionsConfig() : base("instruments/vanilla-options/naming-pattern")
        {
        }

        public override string GetReturnFormat()
        {
            return "application/json";
        }
    }
}
