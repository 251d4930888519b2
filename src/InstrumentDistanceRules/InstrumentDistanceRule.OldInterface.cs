namespace CALRIRIX.Business.InstrumentDistanceRules
{
    /// <summary>
    /// Base Interface for Instrument Distance Rule information
    /// </summary>
    public interface IInstrumentDistanceRule
    {
        #region Fields

        /// <summary>
        /// Minimum Normal stop distance in points. 
        /// </summary>
        string MinStopDistance { get; }

        /// <summary>
        /// Minimum Controlled Risk stop distance in points. 
        /// </summary>
        string MinCRStopDistance { get; }
        /// <summary>
        /// Spread calculated from the minimum CR stop and the current spread
        /// </summary>
        string ExtraSpreadCRStop { get; }

        /// <summary>
        /// Minimum step distance in points for Trailing stop. 
        /// </summary>
        string MinStepDistance { get; }
        /// <summary>
        /// Epic of the Instrument
        /// </summary>
        string Epic { get; }
        /// <summary>
        /// Account currently being traded in
        /// </summary>
        string Account { get; }
        /// <summary>
        /// Minimum Trade Size of the instrument
        /// </summary>
        string MinDealSize { get; }

        /// <summary>
        /// Unit of the Trade Size distances
        /// </summary>
        string MinDealSizeUnit { get; }

        /// <summary>
        /// Unit of the Stop distances
        /// </summary>
        string MinStopDistanceUnit { get; }

        /// <summary>
        /// Unit of the Control Risk Stop distances
        /// </summary>
        string MinCRStopDistanceUnit { get; }

        /// <summary>
        /// Unit of the Step distances
        /// </summary>
        string MinStepDistanceUnit { get; }
        /// <summary>
        /// The Normal Market Size for the Instrument allowable on this account
        /// </summary>
        string NormalMarketSize { get; }

        /// <summary>
        /// The Normal Market Size Unit for the Instrument's Normal Market on this Account Size
        /// </summary>
        string NormalMarketSizeUnit { get; }

        /// <summary>
        /// The Controlled Risk Spacing for Controlled Risk Stop Orders
        /// </summary>
        string ControlledRiskSpacing { get; }

        /// <summary>
        /// The Controlled Risk Spacing for Controlled Risk Stop Orders Unit
        /// </summary>
        string ControlledRiskSpacingUnit { get; }
        #endregion Fields
    }
}
