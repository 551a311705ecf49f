using System.Linq;
using System.Runtime.InteropServices;

namespace LFSReader.RBRUdp
{
    /// <summary>
    /// The datagram of the RBR NGP plugin's UDP telemetry: step counter, stage, controls, then the
    /// car with its four suspensions (left front, right front, left back, right back), packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TelemetryData
    {
        /// <summary>
        /// The fields below are marshaled in declaration order with no padding, so reordering or
        /// resizing any of them shifts everything after it.
        /// </summary>
        public uint totalSteps;
        public Stage stage;
        public Control control;
        public Car car;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Stage
        {
            public int index;
            public float progress;
            public float raceTime;
            public float driveLineLocation;
            public float distanceToEnd;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Control
        {
            public float steering;
            public float throttle;
            public float brake;
            public float handbrake;
            public float clutch;
            public int gear;
            public float footbrakePressure;
            public float handbrakePressure;
        }

        /// <summary>
        /// The same six-axis layout is used for both velocities and accelerations in Car.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Motion
        {
            public float surge;
            public float sway;
            public float heave;
            public float roll;
            public float pitch;
            public float yaw;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Engine
        {
            public float rpm;
            public float radiatorCoolantTemperature;
            public float engineCoolantTemperature;
            public float engineTemperature;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Car
        {
            public int index;
            public float speed;
            public float positionX;
            public float positionY;
            public float positionZ;
            public float roll;
            public float pitch;
            public float yaw;
            public Motion velocities;
            public Motion accelerations;
            public Engine engine;
            /// <summary>
            /// The packet sends the suspensions in this order. GetSuspensions returns them in the
            /// same order under the host's FL, FR, RL, RR names.
            /// </summary>
            public Suspension suspensionLF;
            public Suspension suspensionRF;
            public Suspension suspensionLB;
            public Suspension suspensionRB;

            /// <summary>The four suspensions in the host's wheel order: FL, FR, RL, RR.</summary>
            public Suspension[] GetSuspensions() => new[] { suspensionLF, suspensionRF, suspensionLB, suspensionRB };
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Damper
        {
            public float damage;
            public float pistonVelocity;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BrakeDisk
        {
            public float layerTemperature;
            public float temperature;
            public float wear;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TireSegment
        {
            public float temperature;
            public float wear;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Tire
        {
            public float pressure;
            public float temperature;
            public float carcassTemperature;
            public float treadTemperature;
            public uint currentSegment;
            /// <summary>
            /// Eight segments are always marshaled. GetWear averages all of them, so one segment at
            /// 0.1 and seven at 0 give 0.0125, and a null array gives 0.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public TireSegment[] segments;

            /// <summary>Mean wear of the tread segments (0 when none were received).</summary>
            public double GetWear() => segments == null || segments.Length == 0 ? 0 : segments.Average(s => (double)s.wear);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Wheel
        {
            public BrakeDisk brakeDisk;
            public Tire tire;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Suspension
        {
            public float springDeflection;
            public float rollbarForce;
            public float springForce;
            public float damperForce;
            public float strutForce;
            /// <summary>
            /// Stored as an int, so it takes exactly four bytes in the packed layout.
            /// </summary>
            public int helperSpringIsActive;
            public Damper damper;
            public Wheel wheel;
        }
    }
}
