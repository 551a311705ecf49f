using Newtonsoft.Json;
using System;
using System.Linq;

namespace GSIReader.IL2.Models
{
    /// <summary>
    /// SpecificID for events.
    /// </summary>
    public enum EventID : short
    {
        /// <summary>
        /// Current unit changed.
        /// </summary>
        SET_FOCUS = 0, // 0x00000000
        /// <summary>
        /// Setup engine.
        /// </summary>
        SETUP_ENG = 1, // 0x00000001
        /// <summary>
        /// Setup gun.
        /// </summary>
        SETUP_GUN = 2, // 0x00000002
        /// <summary>
        /// Setup landing gear.
        /// </summary>
        SETUP_LGEAR = 3, // 0x00000003
        /// <summary>
        /// Bomb drop.
        /// </summary>
        DROP_BOMB = 4, // 0x00000004
        /// <summary>
        /// Rocket launch.
        /// </summary>
        ROCKET_LAUNCH = 5, // 0x00000005
        /// <summary>
        /// Some unit hit.
        /// </summary>
        HIT = 6, // 0x00000006
        /// <summary>
        /// Some unit damaged (get damaged by gun bullet, shell, etc).
        /// </summary>
        DAMAGE = 7, // 0x00000007
        /// <summary>
        /// Explosion.
        /// </summary>
        EXPLOSION = 8, // 0x00000008
        /// <summary>
        /// Unit shoot by gun.
        /// </summary>
        GUN_FIRE = 9, // 0x00000009
        /// <summary>
        /// Server address update.
        /// </summary>
        SRV_ADDR = 10, // 0x0000000a
        /// <summary>
        /// Server title update.
        /// </summary>
        SRV_TITLE = 11, // 0x0000000b
        /// <summary>
        /// SRS address update.
        /// </summary>
        SRS_ADDR = 12, // 0x0000000c
        /// <summary>
        /// Client data update.
        /// </summary>
        CLIENT_DAT = 13, // 0x0000000d
        /// <summary>
        /// Client controlled data.
        /// </summary>
        CTRL_DAT = 14,
        /// <summary>
        /// Unknown event.
        /// </summary>
        UNKNOWN = 15
    };

#if IL2_LINK_INDICATOR_IDS
    // The link library's own indicator ids; the reader decodes the telemetry indicator ids of
    // IndicatorID.cs, so this enum of the same name is left out of the build.
    /// <summary>
    /// Indicator id.
    /// <para>Can get some values from indicator with this id.</para>
    /// </summary>
    public enum IndicatorID
    {
        /// <summary>
        /// Engine indicator.
        /// </summary>
        ENGINES = 0,
        /// <summary>
        /// Telemetry data from flight model.
        /// </summary>
        TELEMETRY = 1,
        /// <summary>
        /// Landing gear stat.
        /// </summary>
        CHASSIS = 2,
        /// <summary>
        /// Various controls stat.
        /// </summary>
        CONTROLS = 3,
        /// <summary>
        /// Aerodynamic parameters of the flow around the aircraft's wing.
        /// </summary>
        FLOW_FIELD = 4,
        /// <summary>
        /// Stats from Relative Air Source? (RASU) - air heating and de-icing of the aircraft airframe.
        /// </summary>
        ANTI_ICE = 5,
        /// <summary>
        /// Aerodynamic wing angle.
        /// </summary>
        AOA = 6,
        /// <summary>
        /// A ValuesNum order number.
        /// <para>An ordinal counter that starts from zero and increases only when the indicator's ValuesNum value changes.</para>
        /// </summary>
        SLOTS_CONFIG = 7,
        /// <summary>
        /// Stats for wing, control actuation and other control surface elements for medium and heave aircraft.
        /// </summary>
        HDRAULICS = 8,
        /// <summary>
        /// Pressurization stat.
        /// </summary>
        PRESSURIZATION = 9,
        /// <summary>
        /// Radio stat (frequencies, volumes, etc.).
        /// </summary>
        RADIO = 10,
        /// <summary>
        /// Oxygen system parameters.
        /// </summary>
        OXYGEN_SYSTEM = 11,
        /// <summary>
        /// Unknown indicator.
        /// </summary>
        UNKNOWN = 13
    }
#endif
    /// <summary>
    /// Indicator.
    /// <para>Values indicator from simulator.</para>
    /// </summary>
    public class SIndicator
    {
        /// <summary>
        /// Indicator id.
        /// <para>Info about indicator values.</para>
        /// </summary>
        public IndicatorID id { get; set; }
        /// <summary>
        /// Number of values fetched from indicator.
        /// </summary>
        public byte numOfValues { get; set; }
        /// <summary>
        /// Values fetched from indicator.
        /// </summary>
        public float[] values { get; set; }

        /// <summary>
        /// Without an argument the indicator is marked UNKNOWN. values stays null until set, and
        /// numOfValues is a separate count that is never checked against values.Length here.
        /// </summary>
        public SIndicator(IndicatorID id = IndicatorID.UNKNOWN)
        {
            this.id = id;
        }

        ///<inheritdoc/>
        public override string ToString()
        {
            // Serializes the public properties with Newtonsoft defaults, so id is written as its
            // number and a null values array as null.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STEEngineSetup.
    /// <para>Contains know engine data.</para>
    /// </summary>
    public class STEEngineSetup
    {
        /// <summary>
        /// Index of the engine.
        /// </summary>
        public short nIndex { get; set; }
        /// <summary>
        /// Engine ID.
        /// </summary>
        public short nID { get; set; }
        /// <summary>
        /// Engine position in world (m).
        /// </summary>
        public float[] afPos { get; set; } = new float[3];
        /// <summary>
        /// Engine max RPM.
        /// </summary>
        public float fMaxRPM { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            // afPos starts as a three-element array, so indexing and serialization find it
            // non-null unless it is replaced. nIndex and nID are separate fields, and the code
            // here ties neither to a slot.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// STEGunSetup.
    /// <para>Contains know gun setup data.</para>
    /// </summary>
    public class STEGunSetup
    {
        /// <summary>
        /// Gun index.
        /// </summary>
        public short nIndex { get; set; }
        /// <summary>
        /// Gun position in world (m).
        /// </summary>
        public float[] afPos { get; set; } = new float[3];
        /// <summary>
        /// Projectile mass (kg).
        /// </summary>
        public float fProjectileMass { get; set; }
        /// <summary>
        /// Shoot velocity (m/s).
        /// </summary>
        public float fShootVelocity { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            // Gun setup payload: position in metres, projectile mass in kg and muzzle velocity in
            // m/s. afPos starts with three elements.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STELandingGearSetup.
    /// <para>Contains know landing gear setup data.</para>
    /// </summary>
    public class STELandingGearSetup
    {
        /// <summary>
        /// Index of the landing gear.
        /// </summary>
        public short nIndex { get; set; }
        /// <summary>
        /// Landing gear ID.
        /// </summary>
        public short nID { get; set; }
        /// <summary>
        /// Landing gear position in world (m).
        /// </summary>
        public float[] afPos { get; set; } = new float[3];

        ///<inheritdoc/>
        public override string ToString()
        {
            // Same layout as engine setup minus the RPM. afPos starts with three elements.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STEDropData.
    /// <para>Contains bomb drop or rocket launch data.</para>
    /// </summary>
    public class STEDropData
    {
        /// <summary>
        /// Position in world (m).
        /// </summary>
        public float[] afPos { get; set; } = new float[3];
        /// <summary>
        /// Mass (kg).
        /// </summary>
        public float fMass { get; set; }
        /// <summary>
        /// Flags.
        /// <para>Specific flags.</para>
        /// </summary>
        public ushort uFlags { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            // Shared by bomb drops and rocket launches. uFlags is kept as a raw ushort and nothing
            // here decodes it.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STEHit.
    /// <para>Contains hit data.</para>
    /// </summary>
    public class STEHit
    {
        /// <summary>
        /// Position in world (m).
        /// </summary>
        public float[] afPos { get; set; } = new float[3];
        /// <summary>
        /// Hit force (N).
        /// </summary>
        public float[] afHitF { get; set; } = new float[3];

        ///<inheritdoc/>
        public override string ToString()
        {
            // Used by both hit and damage events. Position and force each start as three-element
            // arrays, with force in newtons per component.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STEExplosion.
    /// <para>Contains explosion data.</para>
    /// </summary>
    public class STEExplosion
    {
        /// <summary>
        /// Position in world.
        /// </summary>
        public float[] afPos { get; set; } = new float[3];
        /// <summary>
        /// Explosion radius.
        /// </summary>
        public float fExpRad { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            // No unit is given for position or radius, unlike the other payloads.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STClientData.
    /// <para>Contains client data.</para>
    /// </summary>
    public class STClientData
    {
        /// <summary>
        /// Client name.
        /// </summary>
        public char[] sPlayerName { get; set; } = new char[32];
        /// <summary>
        /// Client ID.
        /// <para>-1 if single player.</para>
        /// </summary>
        public int nClientID { get; set; }
        /// <summary>
        /// Server client ID.
        /// <para>ID of the player slot on server.</para>
        /// </summary>
        public int nServerClientID { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            // sPlayerName is a fixed 32-char buffer, so the JSON carries all 32 slots, unused ones
            // included. nClientID is -1 in single player.
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// STControlledData.
    /// <para>Contains client controlled data.</para>
    /// </summary>
    public class STControlledData
    {
        /// <summary>
        /// Parent client ID.
        /// <para>ID of the controlling player.</para>
        /// </summary>
        public int nParentClientID { get; set; }
        /// <summary>
        /// Coalition ID.
        /// <para>Default RED = 1, BLUE = 2, NEUTRAL = 3.</para>
        /// </summary>
        public short nCoalitionID { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            // nCoalitionID defaults to RED 1, BLUE 2, NEUTRAL 3. The JSON shows the raw number.
            return JsonConvert.SerializeObject(this);
        }
    }
}
