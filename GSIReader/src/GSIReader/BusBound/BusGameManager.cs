/*
 * Adapts the bus game's shared-memory telemetry to the host's game-data and feedback model.
 * IsGameRunning polls the reader, stores the latest Game snapshot and trims its fixed arrays to
 * their counts. GetNewRawData then hands that snapshot out, and the GD_ overrides read NewData to
 * supply speed, RPM, pedals, gear, orientation, accelerations and indicators. PreParseData caches
 * the local acceleration and restarts the indicator blink phase when the light state changes.
 * GD_FeedbackData keeps recent wheel samples and derives suspension velocity from the oldest one
 * against the current frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using KVP = System.Collections.Generic.KeyValuePair<double, BusGameTelemetry.Wheel[]>;

namespace GSIReader.BusBound
{
    /// <summary>
    /// Links this manager to the installer that enables the game's telemetry setting.
    /// </summary>
    [GameInstallManager(typeof(BusBoundInstallManager))]
    public class BusGameManager : SimpleGameManagerBase<BusTelemetry, BSMR>
    {
        /// <summary>
        /// Latest snapshot read in IsGameRunning. GetNewRawData returns it, so it is only fresh
        /// after IsGameRunning has run.
        /// </summary>
        private BusGameTelemetry.Game lastData;
        /// <summary>
        /// Timestamp and wheel-array pairs, at most three after each GD_FeedbackData call; the
        /// oldest is the baseline for suspension velocity.
        /// </summary>
        private Queue<KeyValuePair<double, BusGameTelemetry.Wheel[]>> wheels =
            new Queue<KeyValuePair<double, BusGameTelemetry.Wheel[]>>();
        /// <summary>
        /// Last seen TimeStampMS and the UTC time it last changed, used to treat a frozen timestamp
        /// as the game no longer running.
        /// </summary>
        private double lastTimeStamp = 0;
        private DateTime lastTimeStampChange = default(DateTime);
        private double lastSuspensionTimeStamp = 0;
        /// <summary>
        /// Start of the current blink cycle, shared by both indicator outputs.
        /// </summary>
        private DateTime blinkStart;

        public BusGameManager()
        {
            // Opens the shared-memory block by name; the name must match the one the game creates.
            datareader = new BSMR("Local\\{6E432EA0-2E71-42A2-AD36-1B946D1CE1A6}");
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GroundSpeed = true,
                Heave = true,
                Sway = true,
                LocalVelocity = true,
                Pitch = true,
                Roll = true,
                Yaw = true,
                Speed = true,
                RPM = true,
                Surge = true,
                SuspensionVelocity = true,                
                WheelSlipUseSimpleBraking = true
            };
        }

        /// <summary>
        /// Divides by 100 and multiplies by 3.6, the same conversion GD_SpeedKmh applies to
        /// SpeedCMS: 1500 becomes 15, then 54 km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.Telemetry.Bus.LocalVelocity.z,
                NewData.Raw.Telemetry.Bus.LocalVelocity.x, NewData.Raw.Telemetry.Bus.LocalVelocity.y)/100*3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Game axes map to feedback axes as z to front and y to left, both negated, and x to
            // up, each divided by 100. OnTrack is true for every drive state except OutOfDrive.
            var telemetryData = new FeedbackData()
            {
                DefaultMaxSpeed = 100,
                OnTrack = (byte)NewData.Raw.Telemetry.DriveState != 0,
                LocalVelocity = new LocalVelocity()
                {
                    Front = -NewData.Raw.Telemetry.Bus.LocalVelocity.z/100.0,
                    Left = -NewData.Raw.Telemetry.Bus.LocalVelocity.y/100.0,
                    Up = NewData.Raw.Telemetry.Bus.LocalVelocity.x/100.0
                }
            };
            // Suspension velocity needs a previous frame, so nothing is queued or computed on the
            // first sample.
            if (data.OldData != null)
            {
                wheels.Enqueue(new KeyValuePair<double, BusGameTelemetry.Wheel[]>(NewData.Raw.Telemetry.TimeStampMS,
                    NewData.Raw.Telemetry.Bus.Wheels));

                // Keeping three entries makes the baseline up to two frames old, so each
                // difference spans a longer interval.
                while (wheels.Count > 3)
                {
                    wheels.Dequeue();
                }
            
                // Game wheels 1 and 2 swap places in the feedback arrays; wheels 0 and 3 keep
                // their index.
                SetSuspensionVelocity(telemetryData, 0, 0);
                SetSuspensionVelocity(telemetryData, 1, 2);
                SetSuspensionVelocity(telemetryData, 2, 1);
                SetSuspensionVelocity(telemetryData, 3, 3);
            }
            
            return telemetryData;
        }
        
        /// <summary>
        /// Velocity is the change in SuspensionOffset, divided by 100, over the time since the
        /// oldest queued sample. With timestamps 1000 and 1050 ms, mod is 0.05 s, and an offset
        /// rise of 0.5 gives 0.005 / 0.05 = 0.1, stored as 0.1 in SuspensionVelocityMs and 100 in
        /// SuspensionVelocity. The baseline may be no older than the current frame, for instance
        /// when the queue holds only the current frame or the timestamp did not advance. In that
        /// case the previous frame's values are carried over and no division happens.
        /// </summary>
        private void SetSuspensionVelocity(FeedbackData target, int idx, int targetIdx)
        {
            double oldTs = wheels.FirstOrDefault().Key;
            BusGameTelemetry.Wheel[] oldWheelData = wheels.FirstOrDefault().Value;

            if (oldTs < NewData.RawData.Telemetry.TimeStampMS)
            {
                BusGameTelemetry.Wheel oldWheel = oldWheelData[idx];
                BusGameTelemetry.Wheel newWheel = NewData.Raw.Telemetry.Bus.Wheels[idx];
                double mod = (NewData.RawData.Telemetry.TimeStampMS - oldTs) / 1000.0;
                double offset = (newWheel.SuspensionOffset - oldWheel.SuspensionOffset) / 100.0 / mod;
                target.SuspensionVelocity[targetIdx] = (offset * 1000.0);
                target.SuspensionVelocityMs[targetIdx] = offset;
            }
            else
            {
                target.SuspensionVelocity[targetIdx] = OldData.FeedbackData.SuspensionVelocity[targetIdx];
                target.SuspensionVelocityMs[targetIdx] = OldData.FeedbackData.SuspensionVelocityMs[targetIdx];
            }
        }

        /// <summary>
        /// Releases the shared-memory reader.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
        }

        /// <summary>
        /// Marshals a zero-filled buffer the size of Game, giving a sample whose numbers are zero
        /// and whose fixed arrays have their declared lengths. The buffer is pinned only for the
        /// conversion.
        /// </summary>
        public override BusTelemetry GetDataSample()
        {
            BusTelemetry sample = new BusTelemetry
            {
            
            };
            GCHandle pinnedStructure = GCHandle.Alloc(new byte[Marshal.SizeOf(typeof(BusGameTelemetry.Game))], GCHandleType.Pinned);
            BusGameTelemetry.Game sampleData =
                (BusGameTelemetry.Game)Marshal.PtrToStructure(pinnedStructure.AddrOfPinnedObject(), typeof(BusGameTelemetry.Game));
            pinnedStructure.Free();
            
            sample.Telemetry = sampleData;
            return sample;
        }

        public override bool IsGameInRace()
        {
            return NewData.Raw.Telemetry.IsGameActive > 0;
        }

        protected override double GD_OrientationPitch()
        {
            return NewData.Raw.Telemetry.Bus.Rotation.pitch;
        }
        
        protected override double GD_OrientationRoll()
        {
            return NewData.Raw.Telemetry.Bus.Rotation.roll;
        }


        protected override double GD_OrientationYaw()
        {
            return NewData.Raw.Telemetry.Bus.Rotation.yaw;
        }
        
        /// <summary>
        /// The three accelerations use the raw game axes cached in PreParseData: x is surge,
        /// negated y is sway and negated z is heave, each divided by 100.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return -acceleration.Y / 100;
        }

        protected override double? GD_AccelerationHeave()
        {
            return -acceleration.Z / 100;
        }

        protected override double? GD_AccelerationSurge()
        {
            return acceleration.X / 100;
        }

        /// <summary>
        /// Wraps the snapshot last read by IsGameRunning; no shared memory is read here.
        /// </summary>
        protected override BusTelemetry GetNewRawData()
        {
            var data = lastData;
            return new BusTelemetry()
            {
                Telemetry = data,
            };
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Returns true only while the reader opens, the game reports itself active and TimeStampMS
        /// has changed within the last two seconds. Every other path clears the cached motion
        /// state.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (datareader.TryOpenDebounced())
            {
                lastData = datareader.ReadFast();
                // Array.Resize cuts each fixed-size array to its count field, so later consumers
                // see only the filled entries.
                Array.Resize(ref lastData.Districts, (int)lastData.DistrictCount);
                Array.Resize(ref lastData.LineDrive.IncidentHistory, (int)lastData.LineDrive.IncidentHistoryCount);
                Array.Resize(ref lastData.LineDrive.ActivePerks, (int)lastData.LineDrive.PerkCount);
                Array.Resize(ref lastData.LineDrive.Line.Stops, (int)lastData.LineDrive.Line.StopCount);
                Array.Resize(ref lastData.Bus.Ramps, (int)lastData.Bus.RampCount);
                Array.Resize(ref lastData.Bus.Doors, (int)lastData.Bus.DoorCount);

                if (lastData.IsGameActive > 0)
                {
                    // If the timestamp stays at, say, 5000, lastTimeStampChange stops moving and
                    // this returns false two seconds after the last change. A timestamp that never
                    // leaves 0 never updates it, because lastTimeStamp starts at 0.
                    if (lastData.TimeStampMS != lastTimeStamp)
                    {
                        lastTimeStamp = lastData.TimeStampMS;
                        lastTimeStampChange = DateTime.UtcNow;
                    }
                    if (lastTimeStampChange > DateTime.UtcNow.AddSeconds(-2))
                    {
                        return true;
                    }
                }
               
              
            }
    
            // Clearing these keeps a later session from differencing against samples taken before
            // the stop.
            acceleration = new Vector3();
            velocity = new Queue<KeyValuePair<double, KeyValuePair<DateTime, BusGameTelemetry.Vector3>>>();
            wheels = new Queue<KeyValuePair<double, BusGameTelemetry.Wheel[]>>();
            return false;
        }

        Vector3 acceleration = new Vector3();
        Queue<KeyValuePair<double, KeyValuePair<DateTime, BusGameTelemetry.Vector3>>> velocity =
            new Queue<KeyValuePair<double, KeyValuePair<DateTime, BusGameTelemetry.Vector3>>>();

        /// <summary>
        /// Runs before the GD_ getters. Copying the acceleration here gives the three acceleration
        /// overrides one value per frame.
        /// </summary>
        protected override void PreParseData()
        {
            
            if (data.OldData != null)
            {
                // Any change of indicator or hazard state restarts the blink cycle, so the light
                // comes on at a fixed point after the switch.
                if (NewData.Raw.Telemetry.Bus.IndicatorLightState != OldData.Raw.Telemetry.Bus.IndicatorLightState)
                {
                    blinkStart = DateTime.UtcNow;
                }
                if (NewData.Raw.Telemetry.Bus.IsWarningLightsOn !=  OldData.Raw.Telemetry.Bus.IsWarningLightsOn)
                {
                    blinkStart = DateTime.UtcNow;
                }
            }
            
            acceleration = new Vector3((float)NewData.Raw.Telemetry.Bus.LocalAcceleration.x, (float)NewData.Raw.Telemetry.Bus.LocalAcceleration.y, (float)NewData.Raw.Telemetry.Bus.LocalAcceleration.z);
        }
        
        /// <summary>
        /// Exact component-wise equality with no tolerance.
        /// </summary>
        bool equals(BusGameTelemetry.Vector3 value, BusGameTelemetry.Vector3 localVelocity)
        {
            return value.x == localVelocity.x && value.z == localVelocity.z && value.y == localVelocity.y;
        }

        /// <summary>
        /// Blinking runs on a 1450 ms cycle from blinkStart: off for the first 700 ms, then on for
        /// 750 ms. At 1000 ms elapsed the remainder 1000 exceeds 700, so 1 is returned; at 1500 ms
        /// the remainder is 50, so 0 is returned. Hazard lights drive both sides.
        /// </summary>
        public override int GD_TurnIndicatorLeft()
        {
            if ((NewData.Raw.Telemetry.Bus.IndicatorLightState == BusGameTelemetry.IndicatorState.Left || NewData.Raw.Telemetry.Bus.IsWarningLightsOn > 0) &&
                ((DateTime.UtcNow-blinkStart).TotalMilliseconds % (700 + 750)) > 700)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same cycle as the left indicator, for the right indicator or hazard lights.
        /// </summary>
        public override int GD_TurnIndicatorRight()
        {
            if ((NewData.Raw.Telemetry.Bus.IndicatorLightState == BusGameTelemetry.IndicatorState.Right || NewData.Raw.Telemetry.Bus.IsWarningLightsOn > 0) &&
                ((DateTime.UtcNow-blinkStart).TotalMilliseconds % (700 + 750)) > 700)
            {
                return 1;
            }
            return 0;
        }

        protected override int GD_EngineIgnitionOn()
        {
            // Any ignition state other than Off counts as on.
            return (byte)NewData.Raw.Telemetry.Bus.Engine.Ignition > 0 ? 1 : 0;
        }

        protected override int GD_EngineStarted()
        {
            return NewData.Raw.Telemetry.Bus.Engine.IsOn;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.Telemetry.Bus.Engine.MaxRPM;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Telemetry.Bus.Engine.RPM;
        }

        protected override string GD_Gear()
        {
            // Unrecognised values fall back to N.
            switch (NewData.Raw.Telemetry.Bus.CurrentAutomaticGear)
            {
                case BusGameTelemetry.Gear.Neutral:
                    return "N";
                case BusGameTelemetry.Gear.Drive:
                    return "D";
                case BusGameTelemetry.Gear.Reverse:
                    return "R";
            }

            return "N";
        }

        protected override double GD_SpeedKmh()
        {
            // SpeedCMS is divided by 100, then multiplied by 3.6: 1000 gives 10, then 36 km/h.
            return NewData.Raw.Telemetry.Bus.SpeedCMS / 100.0 * 3.6;
        }

        protected override double GD_Throttle()
        {
            // Multiplied by 100 to express the pedal value as a percentage, as GD_Brake also does.
            return NewData.Raw.Telemetry.Bus.Throttle * 100f;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.Telemetry.Bus.Brake * 100f;
        }

        protected override double GD_Handbrake()
        {
            // A non-zero flag maps to full handbrake, 100; otherwise 0.
            return NewData.Raw.Telemetry.Bus.IsHandbrakeActive > 0 ? 100 : 0;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.Telemetry.Bus.BusModelNameString();
        }

        [NotAvailable]
        protected override int GD_ABSActive() => 0;
    }
}
