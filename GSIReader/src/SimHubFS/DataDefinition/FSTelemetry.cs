using System;

namespace SimHubFS.DataDefinition
{
    /// <summary>
    /// One JSON datagram of the SimHubFS helper: the sampled simulation variables, the simulator's
    /// global state and the time the helper sampled them.
    /// </summary>
    public class FSTelemetry
    {
        public FSStatus FSStatus { get; set; } = new FSStatus();

        public FSGlobalState GlobalState { get; set; } = new FSGlobalState();

        public DateTime PacketTime { get; set; }
    }

    /// <summary>
    /// Pause flag and the moment the current flight was started; a new SimStartAt means a new
    /// flight was loaded.
    /// </summary>
    public class FSGlobalState
    {
        public bool IsPaused { get; set; }

        public DateTime SimStartAt { get; set; }
    }
}
