/*
 * Defines a test instrument with a fixed description, EUR as base currency and Unknown as its
 * type. Callers create it only through the static Create method, because the constructor is
 * protected.
 */
namespace CALRIRIX.Business.InstrumentDefinition.InstrumentTypes
{
    using CALRIRIX.Business.InstrumentDefinition.Interfaces;
    using CALRIRIX.Business.SORLookupService;

    public class InstrumentDefinitionTEST : InstrumentDefinitionClass
    {
        /// <summary>
        /// Passes all four arguments unchanged to the protected constructor, which forwards them to
        /// the base class before setting the fixed description and currency.
        /// </summary>
        public static IInstrumentHandler Create(string strSymbolSfx, ISegmentLookup segmentLookup, ISorLookup sorLookup, IExchangeDefinitionService exchangeDefinitionService)
        {
            return new InstrumentDefinitionTEST(strSymbolSfx, segmentLookup, sorLookup, exchangeDefinitionService);
        }

        public static string FactoryKey
        {
            get { return "TEST"; }
        }

        protected InstrumentDefinitionTEST(string strSymbol, ISegmentLookup segmentLookup, ISorLookup sorLookup, IExchangeDefinitionService exchangeDefinitionService) : base(strSymbol, segmentLookup, sorLookup, exchangeDefinitionService)
        {
            SecurityDescription = "Testing instrument";
            BaseCur = "EUR";
        }

        public override InstrumentDefinitionType Type
        {
            get
            {
                return InstrumentDefinitionType.Unknown;
            }
        }
    }
}
