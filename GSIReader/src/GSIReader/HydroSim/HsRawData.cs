using HydroSim.IPC;

namespace GSIReader.HydroSim
{
    /// <summary>
    /// Holds one snapshot of every HydroSim shared-memory message, filled by HsReader.ReadAll, plus
    /// the local player's timing entry.
    /// </summary>
    public class HsRawData
    {
        public HydroSimIPCMessage HydroSim;
        public TelemetryIPCMessage Telemetry;
        public SessionIPCMessage Session;
        public TimingIPCMessage Timing;
        public SpectatorsIPCMessage Spectators;
        public CourseInfoIPCMessage CourseInfo;
        public BuoysIPCMessage Buoys;
        public ServerSettingsIPCMessage ServerSettings;
        public ChatIPCMessage SimChat;
        /// <summary>
        /// Taken from the Timing drivers list; it is the default value when no local player is
        /// found.
        /// </summary>
        public DriverIPC PlayerTiming;

        internal void Initialize()
        {
            Telemetry.Initialize();
        }
    }
}
