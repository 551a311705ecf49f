/*
 * Mirrors the producer's shared block of simulator state byte for byte. Sequential layout with
 * Pack = 1 places every field directly after the previous one with no padding, so adding,
 * removing, reordering or resizing any field shifts every later offset and misreads those fields.
 * Fixed-size arrays are marshalled by value with the SizeConst shown, so each takes up that many
 * elements in the layout. XPlaneDataReader marshals the whole struct from the primary mapping on
 * each update, and the read-only properties trim per-engine arrays to engine_count without taking
 * part in the layout.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace XPlaneReader.Core
{
    // XPlaneReader.Core/SimHubSharedData.cs
    // Matches SimHubPlugin.cs struct SimHubSharedData field order/sizes.

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SimHubSharedData
    {
        // --- Sim state ---
        public uint frame_counter;
        /// <summary>
        /// Both flags are ints that XPlaneDataReader reads as booleans, where any non-zero value
        /// means true.
        /// </summary>
        public int is_game_connected;
        public int is_paused;

        // --- Aircraft metadata ---
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] aircraft_description;

        /// <summary>
        /// Each metadata buffer is a fixed 260- or 512-byte block that XPlaneDataReader decodes as
        /// UTF-8 up to the first zero byte. A name that fills the whole buffer is decoded in full
        /// without a terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] aircraft_author;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] aircraft_ui_name;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] aircraft_file;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] aircraft_path;

        // --- Engine Related ---
        public int engine_count;                // number of running engines
        public int engine_type;              // 0=Piston,1=Jet,2=Turboprop,3=Helicopter

        /// <summary>
        /// Each per-engine array always has eight slots whatever engine_count says, and unused
        /// trailing slots still occupy bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_rpm;              // [8]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_power;            // [8]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_torque;           // [8]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_thrust;           // [8]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_throttle;         // [8]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_mixture;          // [8]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_propeller_pitch;  // [8]




        /// <summary>
        /// The two gear arrays differ in length and type, three floats then ten ints, and both
        /// sizes are part of the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] gear_vertical_deflection;   // [3]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public int[] gear_on_ground;          // [10]


        // --- Flight state ---
        public int fuel_tanks;               // Dynamic number of wings with fuel.
        public int stall_warn_index;         // Stall warning to pass on to feedback
        public int is_damaged;               // is aircraft damaged
        public int n1_torque_spool;  // Turbine Engine Reverter Information
        public float p_coefficient;  // 1 = Props, 0 = Not    
        public int is_reverted;


        // --- Aerodynamics / coefficients ---
        public float cl;
        public float cd;
        public float cm;

        // --- Electrical ---
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] bat; // volts

        // --- Environment ---
        public float baro_pressure; // hPa
        public float temperature_susaltitude;

        // --- GPS position ---
        public float latitude_deg;
        public float longitude_deg;
        public float elevation_m;

        // --- Radios ---
        public float nav1_dme_dist_m;

        // --- Heading / trim ---
        public float heading_mag_deg;
        public float pitch_deg;
        public float roll_deg;
        public float yaw_deg;

        public float alpha;
        public float lat_ref;
        public float lon_ref;

        public float local_x;
        public float local_y;
        public float local_z;

        /// <summary>
        /// These velocity and acceleration triples feed XPlaneDataResult.UpdateComputedData, which
        /// reorders each as (-z, -x, y) and rotates it by roll, pitch and yaw.
        /// </summary>
        public float local_vx;
        public float local_vy;
        public float local_vz;
        public float local_ax;
        public float local_ay;
        public float local_az;

        // --- Time ---
        public float sim_time_sec;

        /// <summary>
        /// These two engine arrays sit here, after sim_time_sec, rather than beside the other
        /// engine arrays; moving them would change every later offset.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_n1;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] engine_itt;

        public float roll_rate;   // P
        public float pitch_rate;  // Q
        public float yaw_rate;    // R


        // --- Physics / Motion ---
        public float on_ground;
        public float g_nrml;
        public float g_side;
        public float g_axil;
        public float mach;
        public float indicated_airspeed;
        public float groundspeed_ms;
        public float agl;
        public float gear_deployment;
        public float flap_deployment;
        public float in_reverse;
        public int engine_starter_state;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] wing_damage; // now array size 3
        public int has_jet_reverse;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] wings_lift;

        // --- Velocities (lat/lon/elev in some autogen tools) ---
        public float vx_lat;
        public float vy_lon;
        public float vz_elev;

        // --- World position ---
        public float x_local;
        public float y_local;
        public float z_local;
        public float x_wrl;
        public float y_wrl;
        public float z_wrl;

        // --- Orientation & angular rates ---
        public float roll_rate_p;  // rad/s
        public float pitch_rate_q; // rad/s
        public float yaw_rate_r;   // rad/s

        /// <summary>
        /// With Pack = 1 these doubles take eight bytes at whatever offset the preceding fields
        /// leave, with no alignment padding.
        /// </summary>
        public double lat_dd;
        public double lon_dd;
        public float groundspeed_lat;
        public float groundspeed_lon;
        public float groundspeed_elev;
        public float r22_rotor_rpm;
        public float r22_rotor_normal_load;
        public float r22_aircraft_x_gyro_accel;
        public float r22_aircraft_y_gyro_accel;
        public float r22_clutch_capacity;
        public float r22_clutch_torque;
        public float r22_wind_flap;
        public float r22_control_frame_left_right;
        public float r22_control_frame_fore_aft;
        public float r22_control_frame_collective;
        public float r22_rotor_mast_torque;
        public float r22_tail_rotor_rpm;
        public float r22_temp_in;
        public int running_state;
        public int obj_count;
        public int is_external_view;

        public int im_using_external_views;

        // --- Aerodynamic / flight ---
        public float alpha_deg;
        public float beta_deg;
        public float alpha_dot_deg_s;
        public float beta_dot_deg_s;
        public float gamma_deg;
        public float rho_kg_m3;
        public float lift_n;
        public float drag_n;
        public float engine_stall_raw;

        // --- Propeller / engine ---
        public float ext_x;
        public float ext_y;
        public float ext_z;
        public float ext_psi;
        public float ext_phi;
        public float ext_the;
        public float ext_heading_deg;

        // --- Others (FMS, orientation cosines, rotor) ---
        public float fms_lat;
        public float fms_lon;
        public float fms_alt;
        public float fms_time;
        public float orient_a;
        public float orient_b;
        public float orient_c;
        public float orient_d;
        public float rotor_rpm;
        public float mass_ratio;
        public float cg_pos_norm;
        public int is_showing_map;

        public int is_aircraft_loaded;


        public float stability_margin;
        public float static_margin;



        // Return only the used entries.
        public float[] engine_thrust_arr => engine_thrust.Take(engine_count).ToArray();
        /// <summary>
        /// Take(engine_count) keeps the first engine_count slots. With engine_count 2 the result
        /// has two floats, a count above 8 still yields all eight, and zero or a negative count
        /// yields an empty array. The backing arrays are filled by marshalling, so a
        /// default-constructed struct has null arrays here.
        /// </summary>
        public float[] engine_power_arr => engine_power.Take(engine_count).ToArray();


        /// <summary>
        /// The expression-bodied properties above are not fields and add no bytes, so vx_acf_axis
        /// follows static_margin directly in memory.
        /// </summary>
        public float vx_acf_axis;
        public float vy_acf_axis;
        public float vz_acf_axis;

        public float vh_ind;
        public int on_kerb0;
        public int on_kerb1;
        public int on_kerb2;
        public int on_kerb3;

        /// <summary>
        /// is_on_ground is an int flag, separate from the float on_ground field in the motion
        /// section.
        /// </summary>
        public int is_on_ground;
        public int override_flightcontrol;




        // Return only valid ones
        public float[] engine_itt_arr => engine_itt.Take(engine_count).ToArray();
        /// <summary>
        /// Same trimming as above; each call allocates a new array.
        /// </summary>
        public float[] engine_n1_arr => engine_n1.Take(engine_count).ToArray();

        public float[] engine_throttle_arr => engine_throttle.Take(engine_count).ToArray();
        public float[] engine_mixture_arr => engine_mixture.Take(engine_count).ToArray();
        public float[] engine_propeller_pitch_arr => engine_propeller_pitch.Take(engine_count).ToArray();
    }
}
