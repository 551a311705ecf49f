/*
 * Plain data holders describing a track (names, code, configuration strings) and a car, each with
 * an optional picture as raw bytes.
 */
using SimHub;
using SimHub.Plugins;

namespace GameReaderCommon
{
    public class GameTrack
    {
        public string Name { get; set; }
        public string TrackCode { get; set; }

        public string Track { get; set; }
        public string TrackConfig { get; set; }
        public byte[] Picture { get; set; }
    }

    public class GameCar
    {
        public string Name { get; set; }
        public byte[] Picture { get; set; }
    }
}
