// Stand-in for the SCS SDK telemetry client library (SCSSdkClient), which no package serves. It
// reads the block that the game's telemetry plugin shares in memory ("Local\SCSTelemetry") at a
// fixed interval and turns it into an SCSTelemetry object; only what ETS2Reader uses. The block
// layout below is this stand-in's (SCSTelemetryBlock), holding the values the reader maps.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using SCSSdkClient.Object;

namespace SCSSdkClient
{
    /// <summary>
    /// Layout of the shared block as this stand-in reads it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SCSTelemetryBlock
    {
        public byte SdkActive;
        public byte Paused;
        public ushort Reserved;
        public ulong Timestamp;
        public uint GameVersionMajor;
        public uint GameVersionMinor;

        public float SpeedMs;
        public float EngineRpm;
        public float EngineRpmMax;
        public int GearDashboard;
        public float Fuel;
        public float FuelCapacity;
        public float OilPressure;
        public float OilTemperature;
        public float WaterTemperature;
        public byte BlinkerLeftActive;
        public byte BlinkerRightActive;
        public ushort Reserved2;

        public double PositionX;
        public double PositionY;
        public double PositionZ;
        /// <summary>Heading, pitch and roll in turns (0..1), as the game gives them.</summary>
        public float Heading;
        public float Pitch;
        public float Roll;
        public float AccelerationX;
        public float AccelerationY;
        public float AccelerationZ;

        public float GameSteer;
        public float GameThrottle;
        public float GameBrake;
        public float GameClutch;

        public uint WheelCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] WheelSuspDeflection;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] WheelVelocity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TruckBrand;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TruckName;
    }

    /// <summary>
    /// Polls the shared block every interval (milliseconds); Telemetry holds the latest read, null
    /// while the block does not exist.
    /// </summary>
    public class SCSSdkTelemetry : IDisposable
    {
        public const string DefaultSharedMemoryMap = "Local\\SCSTelemetry";

        private readonly string map;
        private readonly Timer timer;

        public SCSTelemetry Telemetry { get; private set; }

        public SCSSdkTelemetry(string map = DefaultSharedMemoryMap, int interval = 25)
        {
            this.map = map;
            timer = new Timer(interval) { AutoReset = true };
            timer.Elapsed += (s, e) => Update();
            timer.Start();
        }

        public void Update()
        {
            try
            {
                using (var mmf = MemoryMappedFile.OpenExisting(map, MemoryMappedFileRights.Read))
                using (var view = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                {
                    var bytes = new byte[Marshal.SizeOf(typeof(SCSTelemetryBlock))];
                    int read = 0, r;
                    while (read < bytes.Length && (r = view.Read(bytes, read, bytes.Length - read)) > 0) read += r;
                    Telemetry = Convert(bytes);
                }
            }
            catch (FileNotFoundException)
            {
                Telemetry = null;
            }
            catch (IOException)
            {
                Telemetry = null;
            }
        }

        public static SCSTelemetry Convert(byte[] bytes)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            SCSTelemetryBlock b;
            try
            {
                b = (SCSTelemetryBlock)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(SCSTelemetryBlock));
            }
            finally
            {
                handle.Free();
            }

            return new SCSTelemetry
            {
                SdkActive = b.SdkActive != 0,
                Paused = b.Paused != 0,
                Timestamp = b.Timestamp,
                GameVersionMajor = b.GameVersionMajor,
                GameVersionMinor = b.GameVersionMinor,
                PacketTime = DateTime.Now,
                TruckValues = new TruckValues
                {
                    Brand = CString(b.TruckBrand),
                    Name = CString(b.TruckName),
                    SpeedKph = b.SpeedMs * 3.6f,
                    EngineRpm = b.EngineRpm,
                    EngineRpmMax = b.EngineRpmMax,
                    GearDashboard = b.GearDashboard,
                    Fuel = b.Fuel,
                    FuelCapacity = b.FuelCapacity,
                    OilPressure = b.OilPressure,
                    OilTemperature = b.OilTemperature,
                    WaterTemperature = b.WaterTemperature,
                    BlinkerLeftActive = b.BlinkerLeftActive != 0,
                    BlinkerRightActive = b.BlinkerRightActive != 0,
                    PositionX = b.PositionX,
                    PositionY = b.PositionY,
                    PositionZ = b.PositionZ,
                    Heading = b.Heading,
                    Pitch = b.Pitch,
                    Roll = b.Roll,
                    AccelerationX = b.AccelerationX,
                    AccelerationY = b.AccelerationY,
                    AccelerationZ = b.AccelerationZ,
                    WheelCount = (int)Math.Min(b.WheelCount, 16),
                    WheelSuspDeflection = b.WheelSuspDeflection,
                    WheelVelocity = b.WheelVelocity,
                },
                ControlValues = new ControlValues
                {
                    GameSteer = b.GameSteer,
                    GameThrottle = b.GameThrottle,
                    GameBrake = b.GameBrake,
                    GameClutch = b.GameClutch,
                }
            };
        }

        private static string CString(byte[] bytes)
        {
            if (bytes == null) return string.Empty;
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}

namespace SCSSdkClient.Object
{
    public class SCSTelemetry
    {
        public bool SdkActive { get; set; }
        public bool Paused { get; set; }
        /// <summary>Game time in microseconds; it stops while the game stops.</summary>
        public ulong Timestamp { get; set; }
        public uint GameVersionMajor { get; set; }
        public uint GameVersionMinor { get; set; }
        /// <summary>When the block was read.</summary>
        public DateTime PacketTime { get; set; }
        public TruckValues TruckValues { get; set; } = new TruckValues();
        public ControlValues ControlValues { get; set; } = new ControlValues();
    }

    public class TruckValues
    {
        public string Brand { get; set; }
        public string Name { get; set; }
        public float SpeedKph { get; set; }
        public float EngineRpm { get; set; }
        public float EngineRpmMax { get; set; }
        public int GearDashboard { get; set; }
        public float Fuel { get; set; }
        public float FuelCapacity { get; set; }
        public float OilPressure { get; set; }
        public float OilTemperature { get; set; }
        public float WaterTemperature { get; set; }
        public bool BlinkerLeftActive { get; set; }
        public bool BlinkerRightActive { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double PositionZ { get; set; }
        public float Heading { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float AccelerationX { get; set; }
        public float AccelerationY { get; set; }
        public float AccelerationZ { get; set; }
        public int WheelCount { get; set; }
        public float[] WheelSuspDeflection { get; set; } = new float[16];
        public float[] WheelVelocity { get; set; } = new float[16];
    }

    public class ControlValues
    {
        public float GameSteer { get; set; }
        public float GameThrottle { get; set; }
        public float GameBrake { get; set; }
        public float GameClutch { get; set; }
    }
}
