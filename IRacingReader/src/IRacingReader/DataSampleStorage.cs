/*
 * Holds one session data snapshot with its update counter, raw session text and telemetry text.
 */
namespace IRacingReader
{
    public class DataSampleStorage
    {
        public iRacingSDK.SessionData SessionData { get; set; }

        public int SessionDataInfoUpdate { get; set; }

        public string SessionDataRaw { get; set; } = null;

        public string Telemetry { get; set; } = null;
    }
}
