/*
 * Declares packed, sequential binary layouts for blocks shared with a simulator plugin: a
 * telemetry snapshot, a table of requested data-reference entries behind a header, and a raw value
 * buffer, along with enums for value type and aircraft category bits. Pack = 1 removes padding, so
 * field order, field types and array sizes alone fix every byte offset the native side must agree
 * on. The entry struct converts its inline name buffer to and from null-terminated ASCII.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using GameReaderCommon;
using TaltaZa;
using XPlaneReader.Core;

namespace XPlaneReader
{
    public enum DataRefStatus
    {
        Pending,
        Mapped,
        Invalid
    }
}

namespace XPlaneReader.Core
{
    /// <summary>
    /// Each member is a distinct bit, so categories combine with OR; for example Airliner | Cargo
    /// is 8 | 32 = 40.
    /// </summary>
    [Flags]
    public enum AircraftTypeFlags : uint
    {
        Ultralight = 1 << 0,
        Experimental = 1 << 1,
        GeneralAviation = 1 << 2,
        Airliner = 1 << 3,
        Military = 1 << 4,
        Cargo = 1 << 5,
        Glider = 1 << 6,
        Seaplane = 1 << 7,
        Helicopter = 1 << 8,
        VTOL = 1 << 9,
        SciFi = 1 << 10
    }

    /// <summary>
    /// With Pack = 1 the one-byte fields add no padding: struct_version covers bytes 0 to 3,
    /// is_writing byte 4, frame_counter bytes 5 to 8, is_game_connected byte 9, so xplane_version
    /// starts at offset 10 and pitch_deg at 14.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SimHubSharedData
    {
        public uint struct_version;
        public byte is_writing;
        public uint frame_counter;
        public byte is_game_connected;
        public Int32 xplane_version;

        // Attitude
        public float pitch_deg;
        public float roll_deg;
        public float yaw_deg;

        // Body Coordinate Rates (P, Q, R)
        public float pitch_rate;
        public float roll_rate;
        public float yaw_rate;

        // Body Coordinate Accelerations
        public float pitch_accel;
        public float roll_accel;
        public float yaw_accel;

        // G-Force & Velocity
        public float g_ax;
        public float g_ay;
        public float g_az;
        public float vx_acf_axis;
        public float vy_acf_axis;
        public float vz_acf_axis;

        // Local OpenGL Position & Velocity
        public float local_ax;
        public float local_ay;
        public float local_az;
        public float local_vx;
        public float local_vy;
        public float local_vz;

        // Quaternion (w, x, y, z)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] quaternion;

        // Geographic Coordinates
        public double latitude_deg;
        public double longitude_deg;
        public float elevation_m;

        // Flight Dynamics (Airspeed)
        public float true_airspeed_mps;
        public float indicated_airspeed_kts;
        public float groundspeed_mps;
        public float vertical_speed_fpm;

        // Engine Status
        public int engine_count;

        /// <summary>
        /// The engine arrays have different capacities (16 RPM slots, 4 throttle slots, 8 ignition
        /// slots), so an index must stay within both engine_count and the length of the particular
        /// array being read.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] engine_rpm;    // Max 16 engines
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] throttle_ratio; // Max 4 engines (0.0 to 1.0)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] ignition_key;    // Engine ignition/starter state
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] ignition_on;     // Engine “running” state

        // Simulation Time
        public float sim_time_sec;         // out: elapsed simulation time
        public float zulu_time_sec;        // out: current zulu time. 
        public int sim_speed;             // out: Simulation speed

        // Aircraft ID & State Flags
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        [DoNotExpose]
        public byte[] aircraft_description;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        [DoNotExpose]
        public byte[] aircraft_author;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        [DoNotExpose]
        public byte[] aircraft_ui_name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        [DoNotExpose]
        public byte[] aircraft_file;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        [DoNotExpose]
        public byte[] aircraft_path;
        /// <summary>
        /// Backed by uint, so it occupies four bytes here and may hold several AircraftTypeFlags
        /// bits at once.
        /// </summary>
        public AircraftTypeFlags aircraft_type_flags;
        public byte is_paused;
        public byte is_replay;
        public byte is_on_ground;
        public byte is_aircraft_loaded;
        public byte override_flightcontrol;

        // Gear Status (10 gear struts)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public float[] gear_deploy_ratio;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public float[] gear_vertical_deflection;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public float[] gear_speed_mps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] gear_on_ground;

        // Future Proofing Buffer
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        [DoNotExpose]
        public byte[] reserved;
    }


    /// <summary>
    /// The fixed name buffer keeps the 128 name bytes inline, so each entry is 128 + 1 (byte-backed
    /// type) + 4 + 4 + 1 + 1 + 1 = 140 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SHDataRefEntry
    {
        public fixed byte name[128];
        public SHDataRefType type;
        public Int32 arrayCount;
        public uint offset;
        public byte isReady;
        public byte isPluginReady;
        public byte isInvalid;   // set by the simulator plugin when the dataref cannot be read

        /// <summary>
        /// Encodes as ASCII, copies at most 127 bytes and writes a zero right after them, so the
        /// terminator always fits; a 200-character name keeps its first 127 bytes with byte 127 set
        /// to 0. Bytes after the terminator keep whatever a longer earlier name left there.
        /// </summary>
        public void SetName(string nameStr)
        {
            fixed (byte* namePtr = name)
            {
                byte[] nameBytes = Encoding.ASCII.GetBytes(nameStr);
                int len = Math.Min(127, nameBytes.Length);
                for (int i = 0; i < len; i++)
                {
                    namePtr[i] = nameBytes[i];
                }
                namePtr[len] = 0;
            }
        }

        /// <summary>
        /// Stops at the first zero byte or after all 128 bytes, so a buffer with no terminator
        /// still decodes within bounds as a 128-character string.
        /// </summary>
        public string GetName()
        {
            fixed (byte* namePtr = name)
            {
                int len = 0;
                while (len < 128 && namePtr[len] != 0)
                {
                    len++;
                }
                return Encoding.ASCII.GetString(namePtr, len);
            }
        }
    }

    /// <summary>
    /// Packed size is 4 + 4 + 1 + 4 + 4 = 17 bytes, and the entry array starts directly after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SHDataRefTableHeader
    {
        public uint UInt32magic;
        public uint structVersion;
        public byte isWriting;
        public uint updateCounter;
        public uint clientEntryCount;
    }


    /// <summary>
    /// Entries follow the header inline: 512 × 140 = 71,680 bytes, for a total of 71,697 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SHDataRefTable
    {
        public const int MaxEntries = 512; // must match C++
        public SHDataRefTableHeader header;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxEntries)]
        public SHDataRefEntry[] entries;
    }


    /// <summary>
    /// The data block is 512 × 16 = 8,192 bytes, which is 16 bytes for each of the table's 512
    /// entries, and it begins at offset 9, after a 4 + 1 + 4 byte prefix.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SHDataRefValues
    {
        public uint structVersion;
        public byte isWriting;
        public uint updateCounter;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512 * 16)]
        public byte[] data;
    }


    /// <summary>
    /// Byte-backed, so it takes exactly one byte inside each table entry.
    /// </summary>
    public enum SHDataRefType : byte
    {
        Float = 0,
        Double = 1,
        Int = 2,
        FloatArray = 3,
        IntArray = 4,
        DoubleArray = 5,
        IntArrayAsByte = 6
    }
}
