/*
 * Turns a stop code into a StopType by exact, case-sensitive comparison with a one-letter code or
 * the full enum name.
 */
namespace CALRIRIX.Business.Utilities.Converters
{
    /// <summary>
    /// This class defines a static methods to convert a string to a StopType enum.
    /// </summary>
    public class StringToStopType
    {
        /// <summary>
        /// "G" or "Guaranteed" gives Guaranteed, while "g", null or any other text gives None.
        /// </summary>
        public static StopType GetStopType(string stopType)
        {
            StopType type = StopType.None;
            if (!string.IsNullOrEmpty(stopType))
            {
                if (stopType == "G" || stopType == StopType.Guaranteed.ToString())
                {
                    type = StopType.Guaranteed;
                }
                else if (stopType == "N" || stopType == StopType.NonGuaranteed.ToString())
                {
                    type = StopType.NonGuaranteed;
                }
                else if (stopType == "T" || stopType == StopType.Trailing.ToString())
                {
                    type = StopType.Trailing;
                }
            }
            return type;
        }
    }
}
