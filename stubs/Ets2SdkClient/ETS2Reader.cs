// Stand-in for the older ETS2 telemetry plugin client library (Ets2SdkClient), which no package
// serves. It reads the block that the game's plugin shares in memory ("Local\SimTelemetryETS2")
// at a fixed rate and wraps it as Ets2Telemetry; only what ETS2Reader uses. The block layout
// (Ets2TelemetryStructure) is this stand-in's, holding the values the reader maps.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Timers;

namespace Ets2SdkClient
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Ets2TelemetryStructure
    {
        public uint time;
        public uint paused;
        public uint ets2_telemetry_plugin_revision;
        public uint ets2_version_major;
        public uint ets2_version_minor;

        public float speed;
        public float accelerationX;
        public float accelerationY;
        public float accelerationZ;
        public float coordinateX;
        public float coordinateY;
        public float coordinateZ;
        /// <summary>Rotations in turns (0..1).</summary>
        public float rotationX;
        public float rotationY;
        public float rotationZ;

        public int gearDashboard;
        public float engineRpm;
        public float engineRpmMax;
        public float fuel;
        public float fuelCapacity;
        public float oilPressure;
        public float oilTemperature;
        public float waterTemperature;

        public float gameThrottle;
        public float gameBrake;
        public float gameClutch;

        public byte blinkerLeftOn;
        public byte blinkerRightOn;
        public ushort reserved;

        public uint wheelCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] wheelRps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] wheelSuspensionDeflection;
    }

    /// <summary>Values kept outside the block by the plugin (none are needed here).</summary>
    public struct Ets2SdkUnmanaged
    {
    }

    /// <summary>
    /// Only these sections are mapped; the library's Ets2Telemetry also carries job, damage and
    /// other data.
    /// </summary>
    public class Ets2Telemetry
    {
        public Ets2Telemetry() : this(new Ets2TelemetryStructure(), new Ets2SdkUnmanaged())
        {
        }

        public Ets2Telemetry(Ets2TelemetryStructure raw, Ets2SdkUnmanaged rawUnmanaged)
        {
            Time = raw.time;
            Paused = raw.paused != 0;
            PacketTime = DateTime.Now;
            Version = new VersionInfo { Ets2Major = raw.ets2_version_major, Ets2Minor = raw.ets2_version_minor, PluginRevision = raw.ets2_telemetry_plugin_revision };
            Physics = new PhysicsInfo
            {
                SpeedKmh = raw.speed * 3.6f,
                AccelerationX = raw.accelerationX,
                AccelerationY = raw.accelerationY,
                AccelerationZ = raw.accelerationZ,
                CoordinateX = raw.coordinateX,
                CoordinateY = raw.coordinateY,
                CoordinateZ = raw.coordinateZ,
                RotationX = raw.rotationX,
                RotationY = raw.rotationY,
                RotationZ = raw.rotationZ,
            };
            Drivetrain = new DrivetrainInfo
            {
                GearDashboard = raw.gearDashboard,
                EngineRpm = raw.engineRpm,
                EngineRpmMax = raw.engineRpmMax,
                Fuel = raw.fuel,
                FuelMax = raw.fuelCapacity,
                OilPressure = raw.oilPressure,
                OilTemperature = raw.oilTemperature,
                WaterTemperature = raw.waterTemperature,
            };
            Controls = new ControlsInfo { GameThrottle = raw.gameThrottle, GameBrake = raw.gameBrake, GameClutch = raw.gameClutch };
            Lights = new LightsInfo { BlinkerLeftOn = raw.blinkerLeftOn != 0, BlinkerRightOn = raw.blinkerRightOn != 0 };
            int wheels = (int)Math.Min(raw.wheelCount, 16);
            TruckWheels = new WheelsInfo
            {
                RPS = raw.wheelRps == null ? new float[wheels] : Copy(raw.wheelRps, wheels),
                SuspensionDeflection = raw.wheelSuspensionDeflection == null ? new float[wheels] : Copy(raw.wheelSuspensionDeflection, wheels),
            };
        }

        private static float[] Copy(float[] source, int count)
        {
            var result = new float[Math.Max(count, 4)];
            Array.Copy(source, result, Math.Min(source.Length, result.Length));
            return result;
        }

        public uint Time { get; }
        public bool Paused { get; }
        public DateTime PacketTime { get; }
        public VersionInfo Version { get; }
        public PhysicsInfo Physics { get; }
        public DrivetrainInfo Drivetrain { get; }
        public ControlsInfo Controls { get; }
        public LightsInfo Lights { get; }
        public WheelsInfo TruckWheels { get; }

        public class VersionInfo
        {
            public uint Ets2Major { get; set; }
            public uint Ets2Minor { get; set; }
            public uint PluginRevision { get; set; }
        }

        public class PhysicsInfo
        {
            public float SpeedKmh { get; set; }
            public float AccelerationX { get; set; }
            public float AccelerationY { get; set; }
            public float AccelerationZ { get; set; }
            public float CoordinateX { get; set; }
            public float CoordinateY { get; set; }
            public float CoordinateZ { get; set; }
            public float RotationX { get; set; }
            public float RotationY { get; set; }
            public float RotationZ { get; set; }
        }

        public class DrivetrainInfo
        {
            public int GearDashboard { get; set; }
            public float EngineRpm { get; set; }
            public float EngineRpmMax { get; set; }
            public float Fuel { get; set; }
            public float FuelMax { get; set; }
            public float OilPressure { get; set; }
            public float OilTemperature { get; set; }
            public float WaterTemperature { get; set; }
        }

        public class ControlsInfo
        {
            public float GameThrottle { get; set; }
            public float GameBrake { get; set; }
            public float GameClutch { get; set; }
        }

        public class LightsInfo
        {
            public bool BlinkerLeftOn { get; set; }
            public bool BlinkerRightOn { get; set; }
        }

        public class WheelsInfo
        {
            public float[] RPS { get; set; }
            public float[] SuspensionDeflection { get; set; }
        }
    }

    /// <summary>
    /// Reads the shared block at the given rate (reads per second); Ets2Telemetry holds the latest
    /// read, null while the block does not exist.
    /// </summary>
    public class Ets2SdkTelemetry : IDisposable
    {
        public const string Map = "Local\\SimTelemetryETS2";

        private readonly Timer timer;

        /// <summary>
        /// Callers must poll this property; the library's client instead raises a Data event with
        /// each read.
        /// </summary>
        public Ets2Telemetry Ets2Telemetry { get; private set; }

        public Ets2SdkTelemetry(int fps)
        {
            timer = new Timer(1000.0 / Math.Max(1, fps)) { AutoReset = true };
            timer.Elapsed += (s, e) => Update();
            timer.Start();
        }

        private void Update()
        {
            try
            {
                using (var mmf = MemoryMappedFile.OpenExisting(Map, MemoryMappedFileRights.Read))
                using (var view = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                {
                    var bytes = new byte[Marshal.SizeOf(typeof(Ets2TelemetryStructure))];
                    int read = 0, r;
                    while (read < bytes.Length && (r = view.Read(bytes, read, bytes.Length - read)) > 0) read += r;
                    var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    try
                    {
                        var raw = (Ets2TelemetryStructure)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Ets2TelemetryStructure));
                        Ets2Telemetry = new Ets2Telemetry(raw, new Ets2SdkUnmanaged());
                    }
                    finally
                    {
                        handle.Free();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Ets2Telemetry = null;
            }
            catch (IOException)
            {
                Ets2Telemetry = null;
            }
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }
    }
}
