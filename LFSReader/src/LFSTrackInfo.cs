using System.Collections.Generic;

namespace LFSReader
{
    /// <summary>
    /// Live for Speed layout, keyed by its short code.
    /// </summary>
    public class LFSTrackInfo
    {
        public LFSTrackInfo() { }
        public LFSTrackInfo(string code, string name, string config, double length)
        {
            Code = code;
            Name = name;
            Config = config;
            Length = length;
        }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Config { get; set; }
        public double Length { get; set; }

        /// <summary>
        /// Lazy sequence that builds new instances on every enumeration. Codes are meant to be
        /// unique because callers look tracks up by code.
        /// </summary>
        public static IEnumerable<LFSTrackInfo> GetTracks()
        {
            yield return new LFSTrackInfo("BL1", "Blackwood", "GP Track", 3297);
            yield return new LFSTrackInfo("BL2", "Blackwood", "Historic", 3294);
            yield return new LFSTrackInfo("BL3", "Blackwood", "Rallycross", 1838);
            // Length 0 marks open areas without a lap, such as car parks, autocross and the skid
            // pad.
            yield return new LFSTrackInfo("BL4", "Blackwood", "Car Park", 0);
            yield return new LFSTrackInfo("SO1", "South City", "Classic", 2033);
            yield return new LFSTrackInfo("SO2", "South City", "Sprint Track 1", 2048);
            yield return new LFSTrackInfo("SO3", "South City", "Sprint Track 2", 1334);
            yield return new LFSTrackInfo("SO4", "South City", "City Long", 4029);
            yield return new LFSTrackInfo("SO5", "South City", "Town Course", 3146);
            yield return new LFSTrackInfo("SO6", "South City", "Chicane Route", 2917);
            yield return new LFSTrackInfo("FE1", "Fern Bay", "Club", 1584);
            yield return new LFSTrackInfo("FE2", "Fern Bay", "Green", 3086);
            yield return new LFSTrackInfo("FE3", "Fern Bay", "Gold", 3514);
            yield return new LFSTrackInfo("FE4", "Fern Bay", "Black", 6559);
            yield return new LFSTrackInfo("FE5", "Fern Bay", "Rallycross", 2018);
            yield return new LFSTrackInfo("FE6", "Fern Bay", "Rallycross Green", 745);
            yield return new LFSTrackInfo("AU1", "Autocross", "Autocross", 0);
            yield return new LFSTrackInfo("AU2", "Autocross", "Skid Pad", 0);
            // Both drag strips use 402, a quarter mile in metres.
            yield return new LFSTrackInfo("AU3", "Autocross", "Drag Strip", 402);
            yield return new LFSTrackInfo("AU4", "Autocross", "Eight Lane Drag", 402);
            yield return new LFSTrackInfo("KY1", "Kyoto Ring", "Oval", 2980);
            yield return new LFSTrackInfo("KY2", "Kyoto Ring", "National", 5138);
            yield return new LFSTrackInfo("KY3", "Kyoto Ring", "GP Long", 7377);
            yield return new LFSTrackInfo("WE1", "West Hill", "National", 4396);
            yield return new LFSTrackInfo("WE2", "West Hill", "International", 5750);
            yield return new LFSTrackInfo("WE3", "West Hill", "Car Park", 0);
            yield return new LFSTrackInfo("WE4", "West Hill", "Karting", 483);
            yield return new LFSTrackInfo("WE5", "West Hill", "Karting National", 1316);
            yield return new LFSTrackInfo("AS1", "Aston", "Cadet", 1870);
            yield return new LFSTrackInfo("AS2", "Aston", "Aston Club", 3077);
            yield return new LFSTrackInfo("AS3", "Aston", "Aston National", 5602);
            yield return new LFSTrackInfo("AS4", "Aston", "Aston Historic", 8089);
            yield return new LFSTrackInfo("AS5", "Aston", "Aston Grand Prix", 8802);
            yield return new LFSTrackInfo("AS6", "Aston", "Aston Grand Touring", 8002);
            yield return new LFSTrackInfo("AS7", "Aston", "Aston North", 5168);
            yield return new LFSTrackInfo("RO1", "Rockingham", "ISSC", 3097);
            yield return new LFSTrackInfo("RO2", "Rockingham", "National", 2697);
            yield return new LFSTrackInfo("RO3", "Rockingham", "Oval", 2363);
            yield return new LFSTrackInfo("RO4", "Rockingham", "ISSC Long", 3253);
            yield return new LFSTrackInfo("RO5", "Rockingham", "Lake", 1046);
            yield return new LFSTrackInfo("RO6", "Rockingham", "Handling", 1559);
            yield return new LFSTrackInfo("RO7", "Rockingham", "International", 3874);
            yield return new LFSTrackInfo("RO8", "Rockingham", "Historic", 3565);
            yield return new LFSTrackInfo("RO9", "Rockingham", "Historic Short", 2197);
            yield return new LFSTrackInfo("RO10", "Rockingham", "International Long", 4056);
            yield return new LFSTrackInfo("RO11", "Rockingham", "Sportscar", 2693);
        }
    }
}
