/*
 * Turns Elite Dangerous memory telemetry into motion feedback for either the ship or the SRV. Each
 * frame, PreParseData first derives the alive flags from the unscaled readings. It then scales
 * every double field of the raw packet in place by a per-field multiplier from a JSON file, picks
 * the active vehicle and integrates that vehicle's rates into a local yaw angle. The GD_ overrides
 * read only activeVehicle and yaw, so they reflect whatever the latest PreParseData call left
 * behind. The multipliers are reloaded whenever the file watcher raises FileReady.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TaltaZa;
using TaltaZa.Extensions.DictionnaryExtensions;

namespace GSIReader.EliteDangerous
{
    public class EliteDangerousManager : SimpleGameManagerBase<EliteDangerousTelemetry, EliteDangerousReader>
    {
        private static readonly string LocalDir = Path.Combine("_Addons", "GamePlugins", "EliteDangerous");
        private static readonly string LocalMultipliersPath = Path.Combine(LocalDir, "Offsets", $"EliteDangerous64_Multipliers.json");
        /// <summary>
        /// Keyed by EliteDangerousTelemetry field name. Each load replaces the whole table rather
        /// than merging into it.
        /// </summary>
        private Dictionary<string, double> Multipliers { get; set; }

        /// <summary>
        /// Previous packet, used for the integration time step. It is null until the first
        /// PreParseData, which also zeroes the integrated angles.
        /// </summary>
        private EliteDangerousTelemetry lastPacket = null;
        private EliteDangerousActiveTelemetry activeVehicle = new EliteDangerousActiveTelemetry();

        /// <summary>
        /// Angles built up from the activeVehicle rates multiplied by the seconds between packets.
        /// Only yaw is exposed, through GD_OrientationYaw.
        /// </summary>
        private double yaw = 0;
        private double pitch = 0;
        private double roll = 0;
        /// <summary>
        /// Starts as DateTime.MinValue, so VehicleChanged stays false until the first ship/SRV
        /// switch is seen.
        /// </summary>
        DateTime lastVehicleChange;
        private bool VehicleChanged = false;

        private SafeFileWatcher watcher;
        public EliteDangerousManager()
        {
            LoadMultipliers();
            watcher = new SafeFileWatcher(LocalMultipliersPath);
            watcher.FileReady += Watcher_FileReady;
            datareader = new EliteDangerousReader();
        }

        public override void Start()
        {
            // Registers both model names that GD_CarModel can return.
            CarManager.EnsureCar("SRV", "SRV", 0, 0, "N", 0);
            CarManager.EnsureCar("Ship", "Ship", 0, 0, "N", 0);
            base.Start();
        }

        private void Watcher_FileReady(object sender, EventArgs e)
        {
            LoadMultipliers();
        }

        public override void Exit()
        {
            datareader?.Dispose();
            watcher?.Dispose();
        }

        public override EliteDangerousTelemetry GetDataSample()
        {
            return new EliteDangerousTelemetry();
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// The rate channels are offered only while the SRV is not alive. This matches the
        /// ship-only values returned by the change-velocity overrides.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Heave = true,
                Sway = true,
                Surge = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                YawChangeVelocity = NewData?.Raw?.SRVAlive != true,
                RollChangeVelocity = NewData?.Raw?.SRVAlive != true,
                PitchChangeVelocity = NewData?.Raw?.SRVAlive != true,
                MotionNotes = "Elite Dangerous : Pitch and Roll effects are only available in SRV vehicles."
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // OnTrack goes false for one second after a ship/SRV switch, the same window in which
            // the integrated angles are held at zero.
            return new FeedbackData()
            {
                OnTrack = !VehicleChanged
            };
        }

        protected override double GD_SpeedKmh()
        {
            return activeVehicle.Speed;
        }

        protected override bool GD_SpeedKmhCanhBeConverted()
        {
            return false;
        }

        [NotAvailable]
        protected override double GD_OrientationPitch()
        {
            // For the ship, Pitch holds a rate that goes out through GD_PitchChangeVelocity
            // instead, so this orientation channel reads 0.
            if (!activeVehicle.IsSRV) return 0;
            return activeVehicle.Pitch;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            if (!activeVehicle.IsSRV) return 0;
            // Roll is sign-inverted here and in GD_RollChangeVelocity, but the integrator at the
            // end of PreParseData adds the unnegated value.
            return -activeVehicle.Roll;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            // Integrated locally in PreParseData for both vehicles, not read from the game.
            return yaw;
        }

        protected override double? GD_PitchChangeVelocity()
        {
            // Ship only: for the SRV these values feed the orientation channels, so null is
            // returned here.
            if (activeVehicle.IsSRV) return null;
            return activeVehicle.Pitch;
        }

        protected override double? GD_RollChangeVelocity()
        {
            if (activeVehicle.IsSRV) return null;
            return -activeVehicle.Roll;
        }

        protected override double? GD_YawChangeVelocity()
        {
            if (activeVehicle.IsSRV) return null;
            return activeVehicle.Yaw;
        }

        protected override double? GD_AccelerationHeave()
        {
            return activeVehicle.Heave;
        }

        protected override double? GD_AccelerationSurge()
        {
            return activeVehicle.Surge;
        }

        protected override double? GD_AccelerationSway()
        {
            return activeVehicle.Sway;
        }

        protected override string GD_CarModel()
        {
            if (!activeVehicle.IsSRV) return "Ship";
            return "SRV";
        }

        protected override EliteDangerousTelemetry GetNewRawData()
        {
            return datareader.GetTelemetry();
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            return datareader?.IsRunning() == true;
        }

        private void LoadMultipliers()
        {
            // Starts from an empty table, so if reading or parsing throws, the table stays empty
            // and PreParseData multiplies every double field by 0.
            Multipliers = new Dictionary<string, double>();
            try
            {
                Multipliers = JsonConvert.DeserializeObject<Dictionary<string, double>>(File.ReadAllText(LocalMultipliersPath));
            }
            catch
            {

            }
        }
        protected override void PreParseData()
        {
            // Must run before the multipliers. The alive flags come from the unscaled readings, so
            // a field whose multiplier is 0 still counts toward detection.
            UpdateIndicators();
            var data = NewData.Raw;
            EliteDangerousActiveTelemetry vehicle;

            // Apply multipliers
            foreach (var field in data.GetType().GetFields())
            {
                if (field.FieldType == typeof(double))
                {
                    // A double field without an entry gets the default 0 and is zeroed. Example: a
                    // Yaw of 0.5 with a multiplier of 2 becomes 1.0 before vehicle selection.
                    var multi = Multipliers.GetValueOrDefault(field.Name, 0);
                    field.SetValue(data, (double)field.GetValue(data) * multi);
                }
            }

            if (lastPacket == null)
            {
                yaw = 0;
                pitch = 0;
                roll = 0;
            }

            // The ship takes priority when both vehicles report non-zero readings.
            if (NewData.Raw.ShipAlive)
            {
                vehicle = new EliteDangerousActiveTelemetry
                {
                    Heave = NewData.Raw.Heave,
                    Pitch = NewData.Raw.Pitch,
                    Roll = NewData.Raw.Roll,
                    Speed = NewData.Raw.Speed,
                    Surge = NewData.Raw.Surge,
                    Sway = NewData.Raw.Sway,
                    Yaw = NewData.Raw.Yaw,
                    IsSRV = false
                };
            }
            else if (NewData.Raw.SRVAlive)
            {
                vehicle = new EliteDangerousActiveTelemetry
                {
                    Heave = NewData.Raw.SRV_Heave,
                    Pitch = NewData.Raw.SRV_Pitch,
                    Roll = NewData.Raw.SRV_Roll,
                    Speed = NewData.Raw.SRV_Speed,
                    Surge = NewData.Raw.SRV_Surge,
                    Sway = NewData.Raw.SRV_Sway,
                    Yaw = NewData.Raw.SRV_Yaw,
                    IsSRV = true
                };
            }
            else
            {
                // Neither vehicle is moving, so all motion values are 0. IsSRV is carried over so
                // that this frame does not count as a vehicle switch.
                vehicle = new EliteDangerousActiveTelemetry
                {
                    IsSRV = activeVehicle.IsSRV
                };
            }

            if (activeVehicle.IsSRV != vehicle.IsSRV)
            {
                lastVehicleChange = DateTime.UtcNow;
            }
            activeVehicle = vehicle;

            // True for one second after a switch. During that window the angles are zeroed on
            // every frame, not just once.
            VehicleChanged = (DateTime.UtcNow - lastVehicleChange).TotalSeconds < 1;
            if (VehicleChanged)
            {
                ResetTracking();
            }

            // Integrate yaw, pitch and roll locally
            if (lastPacket != null)
            {
                // A gap of 2 s or more skips integration so the angles do not advance by one large
                // jump; a dt of zero or less is also skipped. Example: Yaw 30 with packets 0.02 s
                // apart adds 0.6 to yaw.
                if ((NewData.Raw.CapturedAt - lastPacket.CapturedAt).TotalMilliseconds < 2000)
                {
                    var dt = (NewData.Raw.CapturedAt - lastPacket.CapturedAt).TotalSeconds;

                    if (dt > 0)
                    {
                        yaw = yaw + activeVehicle.Yaw * dt;
                        pitch = pitch + activeVehicle.Pitch * dt;
                        roll = roll + activeVehicle.Roll * dt;
                    }
                }
            }

            // Save current packet for next iteration
            lastPacket = NewData.Raw;
        }

        private void UpdateIndicators()
        {
            var raw = NewData.Raw;

            // A vehicle counts as alive when any one of its seven raw readings is non-zero, so an
            // all-zero frame is treated as absent.
            raw.ShipAlive = (
                raw.Speed != 0 ||
                raw.Sway != 0 ||
                raw.Heave != 0 ||
                raw.Surge != 0 ||
                raw.Pitch != 0 ||
                raw.Roll != 0 ||
                raw.Yaw != 0
            );

            raw.SRVAlive = (
                raw.SRV_Speed != 0 ||
                raw.SRV_Sway != 0 ||
                raw.SRV_Heave != 0 ||
                raw.SRV_Surge != 0 ||
                raw.SRV_Pitch != 0 ||
                raw.SRV_Roll != 0 ||
                raw.SRV_Yaw != 0
            );
        }

        private void ResetTracking()
        {
            yaw = 0;
            pitch = 0;
            roll = 0;
       }
    }
}
