/*
 * Maps a free-text instrument type to InstrumentTypeEnum by checking prefixes in a fixed order,
 * where the first matching prefix wins and anything unmatched, null or empty gives Other.
 */
using System;

namespace CALRIRIX.Business.Utilities.Converters
{
    /// <summary>
    /// This class defines a static methods to convert a string to a InstrumentTypeEnum enum.
    /// </summary>
    public class StringToInstrumentTypeEnum
    {
        public static InstrumentTypeEnum GetInstrumentType(string instrumentType)
        {
            InstrumentTypeEnum type = InstrumentTypeEnum.Other;
            // New Instrument Types must be added here
            if (string.IsNullOrEmpty(instrumentType)) return type;

            // StartsWith here is case-sensitive and uses the current culture, so "ForexSpot" gives
            // Forex but "forex" falls through to Other.
            if (instrumentType.StartsWith(InstrumentTypeEnum.Binary.ToString()))
            {
                type = InstrumentTypeEnum.Binary;
            }
            else if (instrumentType.StartsWith(InstrumentTypeEnum.Forex.ToString()))
            {
                type = InstrumentTypeEnum.Forex;
            }
            else if (instrumentType.StartsWith(InstrumentTypeEnum.Indices.ToString()))
            {
                type = InstrumentTypeEnum.Indices;
            }
            else if (instrumentType.StartsWith(InstrumentTypeEnum.Commodities.ToString()))
            {
                type = InstrumentTypeEnum.Commodities;
            }
            else if (instrumentType.StartsWith(InstrumentTypeEnum.Option.ToString()))
            {
                type = InstrumentTypeEnum.Option;
            }
            else if (instrumentType.StartsWith(InstrumentTypeEnum.Share.ToString()))
            {
                type = InstrumentTypeEnum.Share;
            }
            else if (instrumentType.StartsWith(InstrumentTypeEnum.Bungee.ToString()))
            {
                type = InstrumentTypeEnum.Bungee;
            }
            else if (instrumentType.StartsWith("Knockout"))
            {
                type = InstrumentTypeEnum.Knockout;
            }
            return type;

        }
    }
}
