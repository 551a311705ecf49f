/*
 * Reads HydroSim's state from nine named shared-memory blocks, one SharedMemoryReader per message
 * type. Callers open the blocks with TryOpenDebounced, take a combined HsRawData snapshot with
 * ReadAll, and release every block with Dispose.
 */
using System;
using System.Linq;
using GameReaderCommon;
using HydroSim.IPC;

namespace GSIReader.HydroSim
{
    public class HsReader : IDisposable
    {
        public SharedMemoryReader<HydroSimIPCMessage> HydroSim { get; } = new SharedMemoryReader<HydroSimIPCMessage>(@"Local\HydroSim");

        public SharedMemoryReader<TelemetryIPCMessage> Telemetry { get; } = new SharedMemoryReader<TelemetryIPCMessage>(@"Local\HydroSimTelemetry");

        public SharedMemoryReader<SessionIPCMessage> Session { get; } = new SharedMemoryReader<SessionIPCMessage>(@"Local\HydroSimSession");

        public SharedMemoryReader<TimingIPCMessage> Timing { get; } = new SharedMemoryReader<TimingIPCMessage>(@"Local\HydroSimTiming");

        public SharedMemoryReader<SpectatorsIPCMessage> Spectators { get; } = new SharedMemoryReader<SpectatorsIPCMessage>(@"Local\HydroSimSpectators");

        public SharedMemoryReader<CourseInfoIPCMessage> CourseInfo { get; } = new SharedMemoryReader<CourseInfoIPCMessage>(@"Local\HydroSimCourseInfo");

        public SharedMemoryReader<BuoysIPCMessage> Buoys { get; } = new SharedMemoryReader<BuoysIPCMessage>(@"Local\HydroSimBuoys");

        public SharedMemoryReader<ServerSettingsIPCMessage> ServerSettings { get; } = new SharedMemoryReader<ServerSettingsIPCMessage>(@"Local\HydroSimServerSettings");

        public SharedMemoryReader<ChatIPCMessage> Chat { get; } = new SharedMemoryReader<ChatIPCMessage>(@"Local\HydroSimChat");

        public bool TryOpenDebounced()
        {
            // The && chain opens the blocks in order and stops at the first failure. It returns
            // true only when all nine are open, and blocks after a failed one are not tried on
            // that call.
            return HydroSim.TryOpenDebounced() && Telemetry.TryOpenDebounced() && Session.TryOpenDebounced() && Timing.TryOpenDebounced() && Spectators.TryOpenDebounced() && CourseInfo.TryOpenDebounced() && Buoys.TryOpenDebounced() && ServerSettings.TryOpenDebounced() && Chat.TryOpenDebounced();
        }

        public HsRawData ReadAll()
        {
            // Server settings are read with Read instead of ReadFast, and before the other blocks.
            ServerSettingsIPCMessage serverSettings = ServerSettings.Read();

            HsRawData hsRawData = new HsRawData
            {

                HydroSim = HydroSim.ReadFast(),
                Telemetry = Telemetry.ReadFast(),
                Session = Session.ReadFast(),
                Timing = Timing.ReadFast(),
                Spectators = Spectators.ReadFast(),
                CourseInfo = CourseInfo.ReadFast(),
                Buoys = Buoys.ReadFast(),
                SimChat = Chat.ReadFast(),
                ServerSettings = serverSettings
            };

            // Timing is read a second time here, and the first driver with isLocalPlayer set is
            // taken. A null drivers array or no matching driver both give the default DriverIPC.
            hsRawData.PlayerTiming = (Timing.Read().drivers?.FirstOrDefault(i => i.isLocalPlayer)).GetValueOrDefault();
            // The three passwords are set to empty strings in the returned snapshot, so callers
            // get the settings without them.
            hsRawData.ServerSettings.password = "";
            hsRawData.ServerSettings.adminPassword = "";
            hsRawData.ServerSettings.refereePassword = "";
            return hsRawData;
        }

        public void Dispose()
        {
            HydroSim.Dispose();
            Telemetry.Dispose();
            Session.Dispose();
            Timing.Dispose();
            Spectators.Dispose();
            CourseInfo.Dispose();
            Buoys.Dispose();
            ServerSettings.Dispose();
            Chat.Dispose();
        }
    }
}
