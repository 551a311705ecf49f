/*
 * Holds the latest telemetry for the focused unit: motion output, scalar flight values, server
 * strings, fixed slots for engines, landing gears and guns, and bomb, rocket, hit and damage
 * records. Prepare must run before the slots are indexed, since it fills four of each and
 * allocates the three-element position arrays. FocusChanged swaps in a freshly prepared set.
 * DeepClone copies each nested slot object and float array, and IsComplete decides when a state
 * counts as usable.
 */
using GSIReader;
using GSIReader.IL2.Models;

namespace GSIReader.IL2.Models
{
    #region aux classes

    internal class CloneHelpers
    {
        /// <summary>
        /// Null stays null. Otherwise a new array of the same length receives every element, so
        /// changing copy[0] of [1,2,3] leaves the source at 1.
        /// </summary>
        public static float[] CloneArray(float[] src)
        {
            if (src == null) return null;
            float[] dst = new float[src.Length];
            System.Array.Copy(src, dst, src.Length);
            return dst;
        }
    }

    public class LandingGearsData
    {
        public bool IsInstalled;
        public float Extraction;
        public float Pressure;
        public float Velocity;
        public float LastPressureUpdateTick;
        public float[] AFPosition;

        internal void Prepare()
        {
            // IL2Manager's feedback code reads indexes 1 and 2 of this array, so it needs three
            // elements. Left null, indexing it throws NullReferenceException.
            AFPosition = new float[3];
        }

        public LandingGearsData DeepClone()
        {
            // The clone gets its own AFPosition through CloneArray, so later writes to either gear
            // leave the other alone.
            return new LandingGearsData
            {
                IsInstalled = this.IsInstalled,
                Extraction = this.Extraction,
                Pressure = this.Pressure,
                Velocity = this.Velocity,
                LastPressureUpdateTick = this.LastPressureUpdateTick,
                AFPosition = CloneHelpers.CloneArray(this.AFPosition)
            };
        }
    }
    public class EngineData
    {
        public bool IsInstalled;
        public float MaxRPM;
        public float[] LocalEnginePosition;
        public float ManifoldPressure;
        public float RPM;
        public float ShakeFrequency;
        public float ShakeAmplitude;

        internal void Prepare()
        {
            LocalEnginePosition = new float[3];
        }
        public EngineData DeepClone()
        {
            return new EngineData
            {
                IsInstalled = this.IsInstalled,
                MaxRPM = this.MaxRPM,
                ManifoldPressure = this.ManifoldPressure,
                RPM = this.RPM,
                ShakeFrequency = this.ShakeFrequency,
                ShakeAmplitude = this.ShakeAmplitude,
                LocalEnginePosition = CloneHelpers.CloneArray(this.LocalEnginePosition)
            };
        }
    }
    public class AmmoInfo
    {
        public int FireCounter;
        public uint LastFireTicks;

        /// <summary>
        /// Empty here; AmmoDropsInfo overrides it to allocate its launch position.
        /// </summary>
        internal virtual void Prepare()
        {
        }
    }
    public class HitInfo
    {
        public int HitCounter;
        public uint LastHitEventTicks;
        public float[] LastHitPosition;
        public float[] LastHitForce;

        internal void Prepare()
        {
            LastHitPosition = new float[3];
            LastHitForce = new float[3];
        }
        public HitInfo DeepClone()
        {
            return new HitInfo()
            {
                HitCounter = HitCounter,
                LastHitEventTicks = LastHitEventTicks,
                LastHitPosition = CloneHelpers.CloneArray(LastHitPosition),
                LastHitForce = CloneHelpers.CloneArray(LastHitForce)
            };
        }
    }
    public class AmmoDropsInfo :AmmoInfo
    {
        public float LastLaunchEventMass;
        public float[] LastLaunchEventAFPosition;
        public ushort LastLaunchEventFlags;

        internal override void Prepare()
        {
            base.Prepare();
            LastLaunchEventAFPosition = new float[3];
        }

        /// <summary>
        /// Copies the inherited FireCounter and LastFireTicks along with the launch fields, and
        /// gives the clone a separate position array.
        /// </summary>
        public AmmoDropsInfo DeepClone()
        {
            return new AmmoDropsInfo
            {
                FireCounter = FireCounter,
                LastFireTicks = LastFireTicks,
                LastLaunchEventMass = LastLaunchEventMass,
                LastLaunchEventFlags = LastLaunchEventFlags,
                LastLaunchEventAFPosition = CloneHelpers.CloneArray(LastLaunchEventAFPosition)
            };
        }
    }
    public class GunInfo
    {
        public int FireCounter;
        public uint LastFireTicks;
        public float[] AFPosition;
        public float ShootVelocity;
        public float ProjectileMass;

        internal void Prepare()
        {
            AFPosition = new float[3];
        }
        public GunInfo DeepClone()
        {
            return new GunInfo
            {
                FireCounter = FireCounter,
                LastFireTicks = LastFireTicks,
                ShootVelocity = ShootVelocity,
                ProjectileMass = ProjectileMass,
                AFPosition = CloneHelpers.CloneArray(AFPosition)
            };
        }
    }
    #endregion
    public class IL2State
    {
        public MotionOutput MotionOutput;
        public string FocusedObject;
        public EngineData[] Engines;
        public LandingGearsData[] LandingGears;
        public GunInfo[] GunInfos;
        /// <summary>
        /// These four exist from construction, so Prepare can call their Prepare without a null
        /// check.
        /// </summary>
        public AmmoDropsInfo BombDrops = new AmmoDropsInfo();
        public AmmoDropsInfo RocketLanches = new AmmoDropsInfo();
        public HitInfo Hits = new HitInfo();
        public HitInfo Damages = new HitInfo();
        public float EAS;
        public float AOA;
        public float CockpitShakeFrequency;
        public float CockpitShakeAmplitude;
        public float AltitudeAboveGround;
        public float FlapsExtraction;
        public float AirBrakes;
        public string GameServerTitle;
        public string GameServerAddress;
        public string SRSServerAddress;
        public IL2State DeepClone()
        {
            // Scalars, strings and MotionOutput are assigned directly. The four record objects are
            // cloned when non-null and stay null otherwise.
            var result = new IL2State()
            {
                MotionOutput = this.MotionOutput,
                FocusedObject = FocusedObject,
                EAS = EAS,
                AOA = AOA,
                CockpitShakeFrequency = CockpitShakeFrequency,
                CockpitShakeAmplitude = CockpitShakeAmplitude,
                AltitudeAboveGround = AltitudeAboveGround,
                FlapsExtraction = FlapsExtraction,
                AirBrakes = AirBrakes,
                GameServerTitle = GameServerTitle,
                GameServerAddress = GameServerAddress,
                SRSServerAddress = SRSServerAddress,
                BombDrops = this.BombDrops?.DeepClone(),
                RocketLanches = this.RocketLanches?.DeepClone(),
                Hits = this.Hits?.DeepClone(),
                Damages = this.Damages?.DeepClone()
            };
            // Each slot array is rebuilt at the source's length, and null arrays and null elements
            // stay null, so two engines clone to two engines.
            if (Engines != null)
            {
                result.Engines = new EngineData[Engines.Length];
                for (int i = 0; i < Engines.Length; i++)
                    result.Engines[i] = Engines[i]?.DeepClone();
            }
            if (LandingGears != null)
            {
                result.LandingGears = new LandingGearsData[LandingGears.Length];
                for (int i = 0; i < LandingGears.Length; i++)
                    result.LandingGears[i] = LandingGears[i]?.DeepClone();
            }
            if (GunInfos != null)
            {
                result.GunInfos = new GunInfo[GunInfos.Length];
                for (int i = 0; i < GunInfos.Length; i++)
                    result.GunInfos[i] = GunInfos[i]?.DeepClone();
            }
            return result;
        }
        internal void FocusChanged()
        {
            // Zeroes the scalar flight values but leaves FocusedObject, MotionOutput and the
            // server strings as they were.
            EAS = 0;
            AOA = 0;
            CockpitShakeFrequency = 0;
            CockpitShakeAmplitude = 0;
            AltitudeAboveGround = 0;
            FlapsExtraction = 0;
            AirBrakes = 0;

            // Taking the collections from a newly prepared state gives four zeroed slots of each
            // kind and zero counts, instead of reusing the old arrays.
            var newNew = new IL2State().Prepare();
            Engines = newNew.Engines;
            LandingGears = newNew.LandingGears;
            GunInfos = newNew.GunInfos;
            BombDrops = newNew.BombDrops;
            RocketLanches = newNew.RocketLanches;
            Hits = newNew.Hits;
            Damages = newNew.Damages;
        }


        internal bool IsComplete()
        {
            // With the focus set but no motion packet yet, this is false, so
            // IL2Manager.IsGameRunning stays false.
            return !string.IsNullOrWhiteSpace(FocusedObject) && MotionOutput.Packet_ID != 0;
        }

        internal IL2State Prepare()
        {
            // Four slots each, whatever the aircraft. A second call replaces the arrays with new
            // zeroed ones.
            Engines = new EngineData[4];
            LandingGears = new LandingGearsData[4];
            GunInfos = new GunInfo[4];
            for (int i = 0; i < Engines.Length; i++)
            {
                Engines[i] = new EngineData();
                Engines[i].Prepare();
            }
            for (int i = 0; i < LandingGears.Length; i++)
            {
                LandingGears[i] = new LandingGearsData();
                LandingGears[i].Prepare();
            }
            for (int i = 0; i < GunInfos.Length; i++)
            {
                GunInfos[i] = new GunInfo();
                GunInfos[i].Prepare();
            }
            BombDrops.Prepare();
            RocketLanches.Prepare();
            Hits.Prepare();
            Damages.Prepare();
            // Returns this so construction and preparation chain, as in new IL2State().Prepare().
            return this;
        }
    }
}
