using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// The block the telemetry exporter writes to the shared memory "Local\SHNR2003". UpdateId
    /// changes with every write; the sample header and the per-car records come from the game's
    /// telemetry stream, MemVelocity and MemRpm are read by the exporter from the game's memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Telemetry
    {
        public int UpdateId;
        public SampleHeader SampleHeader;
        /// <summary>
        /// Milliseconds since the sample header was received.
        /// </summary>
        public double ElapsedMsSinceLastHeader;
        public float MemVelocity;                           // m/s
        public float MemRpm;
        public CurrentWeekend CurrentWeekend;
        public SessionInfo SessionInfo;
        public DriverInCar DriverInCar;
        public GameIsPaused GameIsPaused;
        public DriverInput DriverInput;
        public ChassisData ChassisData;
        public WheelData WheelData;
        public TireData TireData;
        public GaugeData GaugeData;
        public CarSetup CarSetup;
        public Standings Standings;
        /// <summary>
        /// carIdx of the player's car, the index of its record in Cars.
        /// </summary>
        public int CarsDataPLayerId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.kMaxCars)]
        public CarsData[] Cars;                             // by carIdx

        /// <summary>
        /// The player's record, or null while the block holds none (player id out of range).
        /// </summary>
        public CarsData? GetPlayerCarsData()
        {
            if (Cars == null || CarsDataPLayerId < 0 || CarsDataPLayerId >= Cars.Length)
            {
                return null;
            }
            return Cars[CarsDataPLayerId];
        }
    }
}
