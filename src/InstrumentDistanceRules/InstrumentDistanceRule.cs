#region using

using System.Linq;

#endregion using

namespace CALRIRIX.Business.InstrumentDistanceRules
{
    /// <summary>
    /// Encapsulates instrument stop distance and step distances
    /// </summary>
    public class InstrumentDistanceRule : IInstrumentDistanceRule
    {
        #region Fields
        /// <summary>
        /// Minimum Normal stop distance in points. 
        /// </summary>
        private readonly string _minStopDistance;

        /// <summary>
        /// Adjusted Minimum Stop Distance.
        /// </summary>
        public decimal MinStopDistancePiSCalculated { get; set; }

        /// <summary>
        /// Minimum Normal stop distance Unit.
        /// </summary>
        private readonly string _minStopDistanceUnit;
        /// <summary>
        /// Minimum Controlled Risk stop distance in points. 
        /// </summary>
        private readonly string _minCRStopDistance;

        /// <summary>
        /// Minimum Controlled Risk stop distance Unit.
        /// </summary>
        private readonly string _minCRStopDistanceUnit;

        /// <summary>
        /// Spread calculated from the minimum CR stop and the current spread
        /// </summary>
        private readonly string _extraSpreadCRStop;

        /// <summary>
        /// Minimum step distance in points. 
        /// </summary>
        private readonly string _minStepDistance;

        /// <summary>
        /// Minimum deal size
        /// </summary>
        private readonly string _minDealSize;

        /// <summary>
        /// Minimum deal size Unit.
        /// </summary>
        private readonly string _minDealSizeUnit;

        /// <summary>
        /// Minimum Step distance Unit.
        /// </summary>
        private readonly string _minStepDistanceUnit;

        /// <summary>
        /// Normal Market Size Value.
        /// </summary>
        private readonly string _normalMarketSize;

        /// <summary>
        /// Normal Market Size Unit.
        /// </summary>
        private readonly string _normalMarketSizeUnit;

        /// <summary>
        /// Controlled Risk Spacing Value.
        /// </summary>
        private readonly string _controlledRiskSpacing;

        /// <summary>
        /// Controlled Risk Spacing Unit.
        /// </summary>
        private readonly string _controlledRiskSpacingUnit;

        /// <summary>
        /// Epic of the Instrument
        /// </summary>
        private readonly string _epic;

        /// <summary>
        /// Account currently being traded in
        /// </summary>
        private readonly string _account;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Master Constructor
        /// </summary>
        /// <param name="minStopDistance">Minimum Normal stop distance in points</param>
        /// <param name="minCRStopDistance">Minimum Controlled Risk stop distance</param>
        /// <param name="extraSpreadCRStop">Extra spread for Controlled Risk stops</param>
        /// <param name="minStepDistance">Minimum step distance for Trailing stops</param>
        /// <param name="epic">Instrument Identifier</param>
        /// <param name="account">Account Identifier that this rule applies to</param>
        /// <param name="minDealSize">Minimum size that an order of the rule's type can be placed at</param>
        /// <param name="minCRStopDistanceUnit">Unit of the Controlled Risk Stop distance</param>
        /// <param name="minStopDistanceUnit">Unit of the Normal Stop distance</param>
        /// <param name="minDealSizeUnit">Unit of the minimum deal size</param>
        /// <param name="minStepDistanceUnit">Unit of the Stop Increment distance</param>
        /// <param name="normalMarketSize">The normal market size in the Account currency for the instrument</param>
        /// <param name="normalMarketSizeUnit">The normal market size unit in the Account currency for the instrument</param>
        /// <param name="controlledRiskSpacing">The Controlled Risk Spacing in the Account currency for the instrument</param>
        /// <param name="controlledRiskSpacingUnit">The Controlled Risk Spacing unit in the Account currency for the instrument</param>
        public InstrumentDistanceRule(string minStopDistance, string minCRStopDistance, string extraSpreadCRStop, string minStepDistance, string epic, 
                                      string account, string minDealSize, string minCRStopDistanceUnit, string minStopDistanceUnit,
                                      string minDealSizeUnit, string minStepDistanceUnit, string normalMarketSize, string normalMarketSizeUnit,
                                      string controlledRiskSpacing, string controlledRiskSpacingUnit)
        {
            // All fifteen parameters are strings, so a call that swaps two positional arguments
            // still compiles. Callers must follow this exact order. For example, the Controlled
            // Risk stop unit comes before the normal stop unit, and the deal size unit comes
            // before the step unit.
            _minStopDistance = minStopDistance;
            _minCRStopDistance = minCRStopDistance;
            _extraSpreadCRStop = extraSpreadCRStop;
            _minStepDistance = minStepDistance;
            // Values are stored exactly as given, with no parsing, trimming or validation. Null
            // and empty strings pass through unchanged, and the fields are readonly, so they
            // cannot change after construction.
            _account = account;
            _epic = epic;
            _minDealSize = minDealSize;
            _minCRStopDistanceUnit = minCRStopDistanceUnit;
            // Each distance has its own unit field. A number means nothing without its matching
            // unit, and this class never converts between units.
            _minStopDistanceUnit = minStopDistanceUnit;
            _minDealSizeUnit = minDealSizeUnit;
            _minStepDistanceUnit = minStepDistanceUnit;
            _normalMarketSize = normalMarketSize;
            _normalMarketSizeUnit = normalMarketSizeUnit;
            _controlledRiskSpacing = controlledRiskSpacing;
            // The default constructor sets none of these fields, so every string property of such
            // an instance reads null.
            _controlledRiskSpacingUnit = controlledRiskSpacingUnit;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public InstrumentDistanceRule()
        {

        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Controlled Risk Spacing of the Instrument
        /// </summary>
        public string ControlledRiskSpacing
        {
            // Null when the source had no crSpacing attribute. Anything parsing this must cope
            // with null as well as non-numeric text.
            get { return _controlledRiskSpacing; }
        }

        /// <summary>
        /// Controlled Risk Spacing Unit of the Instrument
        /// </summary>
        public string ControlledRiskSpacingUnit
        {
            // Returned as text, with no check that it matches ControlledRiskSpacing. One can be
            // present while the other is null.
            get { return _controlledRiskSpacingUnit; }
        }

        /// <summary>
        /// Normal Market Size of the Instrument on this account
        /// </summary>
        public string NormalMarketSize
        {
            // Text in the unit named by NormalMarketSizeUnit. No numeric form is kept, so
            // comparisons need parsing first.
            get { return _normalMarketSize; }
        }

        /// <summary>
        /// Normal Market Size Unit of the Instrument size on this account
        /// </summary>
        public string NormalMarketSizeUnit
        {
            get { return _normalMarketSizeUnit; }
        }

        /// <summary>
        /// Minimum Trade Size of the instrument
        /// </summary>
        public string MinDealSize
        {
            // Text as supplied. Checking an order size against it requires parsing it and using
            // the unit from MinDealSizeUnit.
            get { return _minDealSize; }
        }

        /// <summary>
        /// Unit of the Minimum Trade Size of the instrument
        /// </summary>
        public string MinDealSizeUnit
        {
            get { return _minDealSizeUnit; }
        }

        /// <summary>
        /// Minimum Normal stop distance. 
        /// </summary>
        public string MinStopDistance
        {
            // Carries no unit of its own. Read it together with MinStopDistanceUnit, which can
            // name points or a spread distance.
            get { return _minStopDistance; }
        }


        /// <summary>
        /// Minimum Normal stop distance Unit with points or spread distance units.
        /// </summary>
        public string MinStopDistanceUnit
        {
            get { return _minStopDistanceUnit; }
        }
        /// <summary>
        /// Minimum Controlled Risk stop distance in points. 
        /// </summary>
        public string MinCRStopDistance
        {
            // Pair this with MinCRStopDistanceUnit, not MinStopDistanceUnit. The two stop types
            // keep separate units.
            get { return _minCRStopDistance; }
        }

        /// <summary>
        /// Minimum Controlled Risk stop distance Unit with points or spread distance.
        /// </summary>
        public string MinCRStopDistanceUnit
        {
            get { return _minCRStopDistanceUnit; }
        }
        /// <summary>
        /// Spread calculated from the minimum CR stop and the current spread
        /// </summary>
        public string ExtraSpreadCRStop
        {
            // This class only stores what it was given. Any calculation from the CR stop and
            // spread happens before construction.
            get { return _extraSpreadCRStop; }
        }
        /// <summary>
        /// Minimum step distance in points. 
        /// </summary>
        public string MinStepDistance
        {
            // Filled by the factory from the minTrailStopIncrement attribute. Its unit comes from
            // MinStepDistanceUnit.
            get { return _minStepDistance; }
        }

        /// <summary>
        /// Minimum Step distance Unit with points or spread distance.
        /// </summary>
        public string MinStepDistanceUnit
        {
            get { return _minStepDistanceUnit; }
        }
        /// <summary>
        /// Account currently being traded in
        /// </summary>
        public string Account
        {
            // Stored without any check against a current or known account. It is null when the
            // source omitted the attribute.
            get { return _account; }
        }
        /// <summary>
        /// Epic of the Instrument
        /// </summary>
        public string Epic
        {
            // Stored without any check against a known instrument. It is null when the source
            // omitted the attribute.
            get { return _epic; }
        }
        #endregion Properties
    }
}
