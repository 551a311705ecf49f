/*
 * Describes a Live for Speed track layout by short code, venue name, layout name and length, and
 * supplies a fixed built-in list of layouts. GetTracks lazily yields a new object for each entry
 * on every enumeration, so callers that want lookups by code collect the results themselves, for
 * instance into a dictionary read with the null-tolerant GetValueOrDefault extension.
 */
using System.Collections.Generic;

namespace LFSReader
{
    public class LFSTrackInfo
    {
        /// <summary>
        /// Leaves every property at its default, so Code, Name and Config are null and Length is 0
        /// until set.
        /// </summary>
        public LFSTrackInfo()
        {

        }

        /// <summary>
        /// Stores the four values as given, without any checks.
        /// </summary>
        public LFSTrackInfo(string code, string name, string config, double length)
        {
            Code = code;
            Name = name;
            Config = config;
            Length = length;
        }

        /// <summary>
        /// In the list, a code is venue letters followed by a layout number, e.g. BL1 or RO10.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }

        public string Config { get; set; }
        /// <summary>
        /// Every listed value is a whole number, though the property is a double.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Lists 46 layouts grouped by venue: Blackwood, South City, Fern Bay, Autocross, Kyoto
        /// Ring, West Hill, Aston and Rockingham. As an iterator it builds nothing until
        /// enumerated, and each pass creates fresh instances, so changing a returned object never
        /// affects later results.
        /// </summary>
        public static IEnumerable<LFSTrackInfo> GetTracks()
        {
            yield return new LFSTrackInfo("BL1", "Blackwood", "GP Track", 3297.000000);
            yield return new LFSTrackInfo("BL2", "Blackwood", "Historic", 3294.000000);
            yield return new LFSTrackInfo("BL3", "Blackwood", "Rallycross", 1838.000000);
            // The car parks, the main autocross layout and the skid pad are listed with length 0,
            // so any caller that divides by Length must handle zero.
            yield return new LFSTrackInfo("BL4", "Blackwood", "Car Park", 0.000000);
            yield return new LFSTrackInfo("SO1", "South City", "Classic", 2033.000000);
            yield return new LFSTrackInfo("SO2", "South City", "Sprint Track 1", 2048.000000);
            yield return new LFSTrackInfo("SO3", "South City", "Sprint Track 2", 1334.000000);
            yield return new LFSTrackInfo("SO4", "South City", "City Long", 4029.000000);
            yield return new LFSTrackInfo("SO5", "South City", "Town Course", 3146.000000);
            yield return new LFSTrackInfo("SO6", "South City", "Chicane Route", 2917.000000);
            yield return new LFSTrackInfo("FE1", "Fern Bay", "Club", 1584.000000);
            yield return new LFSTrackInfo("FE2", "Fern Bay", "Green", 3086.000000);
            yield return new LFSTrackInfo("FE3", "Fern Bay", "Gold", 3514.000000);
            yield return new LFSTrackInfo("FE4", "Fern Bay", "Black", 6559.000000);
            yield return new LFSTrackInfo("FE5", "Fern Bay", "Rallycross", 2018.000000);
            yield return new LFSTrackInfo("FE6", "Fern Bay", "Rallycross Green", 745.000000);
            yield return new LFSTrackInfo("AU1", "Autocross", "Autocross", 0.000000);
            yield return new LFSTrackInfo("AU2", "Autocross", "Skid Pad", 0.000000);
            // Both drag layouts have the same length, so Length alone cannot tell layouts apart;
            // Code is the distinguishing field.
            yield return new LFSTrackInfo("AU3", "Autocross", "Drag Strip", 402.000000);
            yield return new LFSTrackInfo("AU4", "Autocross", "Eight Lane Drag", 402.000000);
            yield return new LFSTrackInfo("KY1", "Kyoto Ring", "Oval", 2980.000000);
            yield return new LFSTrackInfo("KY2", "Kyoto Ring", "National", 5138.000000);
            yield return new LFSTrackInfo("KY3", "Kyoto Ring", "GP Long", 7377.000000);
            yield return new LFSTrackInfo("WE1", "West Hill", "National", 4396.000000);
            yield return new LFSTrackInfo("WE2", "West Hill", "International", 5750.000000);
            yield return new LFSTrackInfo("WE3", "West Hill", "Car Park", 0.000000);
            yield return new LFSTrackInfo("WE4", "West Hill", "Karting", 483.000000);
            yield return new LFSTrackInfo("WE5", "West Hill", "Karting National", 1316.000000);
            yield return new LFSTrackInfo("AS1", "Aston", "Cadet", 1870.000000);
            yield return new LFSTrackInfo("AS2", "Aston", "Aston Club", 3077.000000);
            yield return new LFSTrackInfo("AS3", "Aston", "Aston National", 5602.000000);
            yield return new LFSTrackInfo("AS4", "Aston", "Aston Historic", 8089.000000);
            yield return new LFSTrackInfo("AS5", "Aston", "Aston Grand Prix", 8802.000000);
            yield return new LFSTrackInfo("AS6", "Aston", "Aston Grand Touring", 8002.000000);
            yield return new LFSTrackInfo("AS7", "Aston", "Aston North", 5168.000000);
            // Rockingham codes reach two digits, so RO1 is also a prefix of RO10 and RO11;
            // matching must compare whole codes, not prefixes.
            yield return new LFSTrackInfo("RO1", "Rockingham", "ISSC", 3097.000000);
            yield return new LFSTrackInfo("RO2", "Rockingham", "National", 2697.000000);
            yield return new LFSTrackInfo("RO3", "Rockingham", "Oval", 2363.000000);
            yield return new LFSTrackInfo("RO4", "Rockingham", "ISSC Long", 3253.000000);
            yield return new LFSTrackInfo("RO5", "Rockingham", "Lake", 1046.000000);
            yield return new LFSTrackInfo("RO6", "Rockingham", "Handling", 1559.000000);
            yield return new LFSTrackInfo("RO7", "Rockingham", "International", 3874.000000);
            yield return new LFSTrackInfo("RO8", "Rockingham", "Historic", 3565.000000);
            yield return new LFSTrackInfo("RO9", "Rockingham", "Historic Short", 2197.000000);
            yield return new LFSTrackInfo("RO10", "Rockingham", "International Long", 4056.000000);
            yield return new LFSTrackInfo("RO11", "Rockingham", "Sportscar", 2693.000000);
        }
    }
}
