using System;
using System.Numerics;
using GameReaderCommon;

namespace LorvoTro.WRC23
{
    /// <summary>
    /// What WRC23TelemetryReader has received of the current session: the last datagram of each
    /// kind, the session state they imply and the motion values worked out from the last update.
    /// </summary>
    public class WRC23TelemetryContainer
    {
        public WRC23SessionStart SessionStart;
        public WRC23SessionUpdate SessionUpdate;
        public WRC23SessionEvent SessionEnd;
        public WRC23SessionEvent SessionPause;
        public WRC23SessionEvent SessionResume;

        public SessionState LastSessionState;
        public DateTime LastSessionStateChangedAt;

        public GeometryUtilities.EulerAngle SessionUpdateYawPitchRoll;
        public Vector3 SessionUpdateLocalVelocity;
        public Vector3 SessionUpdateLocalAcceleration;

        /// <summary>
        /// A copy of the fields as they are now, so a reader replacing them later leaves the copy
        /// unchanged.
        /// </summary>
        public WRC23TelemetryContainer ShallowCopy() => (WRC23TelemetryContainer)MemberwiseClone();
    }
}
