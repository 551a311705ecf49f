using GameReaderCommon;
using Newtonsoft.Json;
using System.Linq;

namespace GSIReader.IL2.Models
{
    /// <summary>
    /// SEvent.
    /// <para>Base event struct.</para>
    /// <para>All global events inherit from this base. Do not use it directly.</para>
    /// </summary>
    public abstract class SEvent
    {
        /// <summary>
        /// Every subclass passes its own EventID, so id matches the payload type unless reassigned.
        /// UNKNOWN applies only when no id is given.
        /// </summary>
        public SEvent(EventID id = EventID.UNKNOWN)
        {
            // size is not set here and stays null until assigned.
            this.id = id;
        }
        /// <summary>
        /// Event id.
        /// </summary>
        [DoNotExpose]
        public EventID id { get; set; }
        /// <summary>
        /// Data size.
        /// </summary>
        [DoNotExpose]
        public byte? size { get; set; }
    }
    /// <summary>
    /// SEventSetFocus.
    /// <para>Current unit changed.</para>
    /// <para>Should clear all data and fill your own.</para>
    /// </summary>
    public class SEventSetFocus : SEvent
    {
        /// <summary>
        /// data starts null here, unlike the address and title events, which start as "".
        /// </summary>
        public SEventSetFocus() : base(EventID.SET_FOCUS)
        {
        }
        /// <summary>
        /// Focus internal name.
        /// </summary>
        public string data { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventSetupEngine.
    /// <para>Setup engine.</para>
    /// </summary>
    public class SEventSetupEngine : SEvent
    {
        /// <summary>
        /// Setup and data payloads start non-null, so a new event can be filled field by field
        /// without allocating.
        /// </summary>
        public SEventSetupEngine() : base(EventID.SETUP_ENG)
        {
        }
        /// <summary>
        /// Setup engine data.
        /// </summary>
        public STEEngineSetup data { get; set; } = new STEEngineSetup();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventSetupGun.
    /// <para>Setup gun.</para>
    /// </summary>
    public class SEventSetupGun : SEvent
    {
        public SEventSetupGun() : base(EventID.SETUP_GUN)
        {
        }
        /// <summary>
        /// Setup gun data.
        /// </summary>
        public STEGunSetup data { get; set; } = new STEGunSetup();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventSetupLandingGear.
    /// <para>Setup landing gear.</para>
    /// </summary>
    public class SEventSetupLandingGear : SEvent
    {
        public SEventSetupLandingGear() : base(EventID.SETUP_LGEAR)
        {
        }
        /// <summary>
        /// Setup landing gear data.
        /// </summary>
        public STELandingGearSetup data { get; set; } = new STELandingGearSetup();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventDropBomb.
    /// <para>Bomb drop.</para>
    /// </summary>
    public class SEventDropBomb : SEvent
    {
        public SEventDropBomb() : base(EventID.DROP_BOMB)
        {
        }
        /// <summary>
        /// Drop data.
        /// </summary>
        public STEDropData data { get; set; } = new STEDropData();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventRocketLaunch.
    /// <para>Rocket launch.</para>
    /// </summary>
    public class SEventRocketLaunch : SEvent
    {
        /// <summary>
        /// Rocket launches reuse STEDropData, so only id tells them apart from bomb drops.
        /// </summary>
        public SEventRocketLaunch() : base(EventID.ROCKET_LAUNCH)
        {
        }
        /// <summary>
        /// Drop data.
        /// </summary>
        public STEDropData data { get; set; } = new STEDropData(); 

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventHit.
    /// <para>Some unit hit.</para>
    /// </summary>
    public class SEventHit : SEvent
    {
        public SEventHit() : base(EventID.HIT)
        {
        }
        /// <summary>
        /// Hit data.
        /// </summary>
        public STEHit data { get; set; } = new STEHit();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventDamage.
    /// <para>Some unit damaged (get damaged by gun bullet, shell, etc).</para>
    /// </summary>
    public class SEventDamage : SEvent
    {
        /// <summary>
        /// Damage shares STEHit with HIT, so the two differ only by id.
        /// </summary>
        public SEventDamage() : base(EventID.DAMAGE)
        {
        }
        /// <summary>
        /// Damage data.
        /// </summary>
        public STEHit data { get; set; } = new STEHit();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventExplosion.
    /// <para>Explosion.</para>
    /// </summary>
    public class SEventExplosion : SEvent
    {
        public SEventExplosion() : base(EventID.EXPLOSION)
        {
        }
        /// <summary>
        /// Explosion data.
        /// </summary>
        public STEExplosion data { get; set; } = new STEExplosion();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// SEventGunFire.
    /// <para>Unit shoot by gun.</para>
    /// <para>Setup gun ID.</para>
    /// </summary>
    public class SEventGunFire : SEvent
    {
        /// <summary>
        /// data is a single byte, so gun indices range from 0 to 255.
        /// </summary>
        public SEventGunFire() : base(EventID.GUN_FIRE)
        {
        }
        /// <summary>
        /// Shooted gun index.
        /// </summary>
        public byte data { get; set; }

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventServerAddress.
    /// <para>Server address update.</para>
    /// </summary>
    public class SEventServerAddress : SEvent
    {
        /// <summary>
        /// Server address, title and SRS address all start as "", not null, so string handling
        /// needs no null check until reassigned.
        /// </summary>
        public SEventServerAddress() : base(EventID.SRV_ADDR)
        {
        }
        /// <summary>
        /// New server address.
        /// </summary>
        public string data { get; set; } = "";

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventServerTitle.
    /// <para>Server title update.</para>
    /// </summary>
    public class SEventServerTitle : SEvent
    {
        public SEventServerTitle() : base(EventID.SRV_TITLE)
        {
        }
        /// <summary>
        /// New server title.
        /// </summary>
        public string data { get; set; } = "";

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventSRSAddress.
    /// <para>SRS address update.</para>
    /// </summary>
    public class SEventSRSAddress : SEvent
    {
        public SEventSRSAddress() : base(EventID.SRS_ADDR)
        {
        }
        /// <summary>
        /// SRS address.
        /// </summary>
        public string data { get; set; } = "";

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventClientData.
    /// <para>Client data update.</para>
    /// </summary>
    public class SEventClientData : SEvent
    {
        /// <summary>
        /// The client payload starts with a 32-char name buffer already allocated.
        /// </summary>
        public SEventClientData() : base(EventID.CLIENT_DAT)
        {
        }
        /// <summary>
        /// Client data.
        /// </summary>
        public STClientData data { get; set; } = new STClientData();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// SEventControlledData.
    /// <para>Client controlled data.</para>
    /// </summary>
    public class SEventControlledData : SEvent
    {
        /// <summary>
        /// The controlled-data payload starts non-null with zero IDs until filled.
        /// </summary>
        public SEventControlledData() : base(EventID.CTRL_DAT)
        {
        }
        /// <summary>
        /// Client controlled data.
        /// </summary>
        public STControlledData data { get; set; } = new STControlledData();

        ///<inheritdoc/>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
