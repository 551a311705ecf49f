/*
 * Keeps a file name and a frequency for a LiteDB telemetry store; EnsureOpen opens the database at
 * that file and indexes the telemetry collection by Time. TelemetryRecord is the stored row, with
 * an integer time, an Id and a speed in km/h.
 */
using LiteDB;



namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class TelemetryManager
    {
        string FileName;
        int Frequency;

        public TelemetryManager(string filename, int frequency)
        {
            FileName = filename;
            Frequency = frequency;
        }

        public LiteDatabase Store { get; private set; }

        private void EnsureOpen()
        {
            Store = new LiteDatabase(FileName);
            
            var col = Store.GetCollection<TelemetryRecord>("ptp_telemetryrecords");
            col.EnsureIndex(x => x.Time);
        }

        public void DataUpdate(GameReaderCommon.GameData data)
        {
         
        }
    }
    

    public class TelemetryRecord
    {
        public int Time { get; set; }
        public int Id { get; set; }
        public double SpeedKmh { get; set; }
    }
}
