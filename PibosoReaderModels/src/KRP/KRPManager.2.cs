/*
 * Turns telemetry snapshots from a named shared-memory block into the per-field game values that
 * GameManagerBase requests. The constructor opens and starts a SharedMemoryReader, and
 * GetNewRawData hands back its current Data(). Each GD_ getter then reads one field from
 * NewData.Raw, either unchanged or after a unit or sign conversion: ×3.6 for speed, ×100 for pedal
 * inputs, ×9.80665 for accelerations, and negated axes for some values. Getters marked
 * NotAvailable return a fixed placeholder. The feedback methods combine the orientation getters
 * with the world velocity to rotate that velocity into the kart's own frame, and Exit stops the
 * reader that the constructor started.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Numerics;
using System.Linq;

namespace PibosoReader.Models.KRP
{
    //
    // KRP Manager
    //
    [GamePakInstallManager(@"_Addons\GamePlugins\KartRacingPro\install.pak")]
    public class KRPManager : GameManagerBase<SProxyData_t, SharedMemoryReader<SProxyData_t>>
    {
        /// <summary>
        /// Returns null rather than false, so callers see "no value" instead of an inactive
        /// push-to-pass.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// Handbrake is not read from the snapshot, so it is always 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        /// <summary>
        /// Maps a raw gear index to its display label: 0 becomes "N" and -1 becomes "R". Any other
        /// value is printed as its number, so 4 gives "4" and -2 gives "-2". It is public and
        /// static, so it needs no manager instance.
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
            {
                return "N";
            }
            else if (gear == -1)
            {
                return "R";
            }
            return gear.ToString();
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        /// <summary>
        /// Reads the gear count from the event block, which describes the session, rather than from
        /// the per-frame data block.
        /// </summary>
        protected override int GD_MaxGears()
        {
               return NewData.Raw.m_sEvent.m_iNumberOfGears;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }
        /// <summary>
        /// Opens the mapping named Local\SH_KRPProxyObject and starts the reader right away, so
        /// reading begins as soon as the manager exists; Exit holds the matching Stop call.
        /// </summary>
        public KRPManager()
        {
            datareader = new SharedMemoryReader<SProxyData_t>(@"Local\SH_KRPProxyObject");
            datareader.Start();
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Stops the reader that the constructor started; GetNewRawData and IsGameRunning both go
        /// through this same reader.
        /// </summary>
        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// Uses -1 as its placeholder, unlike the 0 that most other unavailable getters return.
        /// </summary>
        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            return -1;
        }

        /// <summary>
        /// Returns an otherwise default snapshot whose m_sSplit is a four-element array instead of
        /// null.
        /// </summary>
        public override SProxyData_t GetDataSample()
        {
            return new SProxyData_t
            {
                m_sSplit = new SPluginsKartSplit_t[4]
            };
        }

        /// <summary>
        /// Any state above 0 counts as in race. State 1 is also reported by IsGamePaused, so a
        /// paused session is both in race and paused, while 0 or a negative state is neither.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.m_iState > 0;
        }

        /// <summary>
        /// The snapshot returned here is what NewData.Raw exposes to the getters below.
        /// </summary>
        protected override SProxyData_t GetNewRawData()
        {
            return datareader.Data();
        }

        /// <summary>
        /// Multiplying by 3.6 converts m/s to km/h, so a speedometer value of 25 gives 90.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return (NewData.Raw.m_sData.m_fSpeedometer * 3.6);
         }

        /// <summary>
        /// When the event reports zero gears, the label is always "1" whatever m_iGear holds.
        /// Otherwise GetGear formats the current gear, so 0 shows "N".
        /// </summary>
        protected override string GD_Gear()
        {
            if (NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
            {
                return "1";
            }
            return GetGear(NewData.Raw.m_sData.m_iGear);
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.m_sData.m_iRPM;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.m_sEvent.m_iMaxRPM;
        }

        /// <summary>
        /// Menus are never reported; the game state comes only from m_iState through IsGameInRace
        /// and IsGamePaused.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return NewData.Raw.m_iState == 1;
        }

        /// <summary>
        /// "Running" follows the reader's own IsRunning flag, not any field inside the snapshot.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
            // nothing to do
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        /// <summary>
        /// Air temperature comes from the session block, as does the road temperature in
        /// GD_RoadTemperature.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            return NewData.Raw.m_sSession.m_fAirTemperature;
        }

        /// <summary>
        /// The return type is nullable, yet the placeholder is TimeSpan.Zero rather than null.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// m_bestLapTime goes through the millisecond helper, the same as m_lastLapTime; the
        /// current lap time instead uses the seconds helper.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.m_bestLapTime);
        }

        /// <summary>
        /// The brake input is scaled by 100, so an input of 0.5 gives 50.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.m_sData.m_fInputBrake * 100;
        }

        /// <summary>
        /// Returns 0 even though the return type allows null.
        /// </summary>
        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        /// <summary>
        /// X and Y pass through unchanged, while Z has its sign flipped, so a raw Z of 12.5 becomes
        /// -12.5.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[]
            {
                NewData.Raw.m_sData.m_fPosX,
                NewData.Raw.m_sData.m_fPosY,
                NewData.Raw.m_sData.m_fPosZ * (-1)
            };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        /// <summary>
        /// Keeps the characters of the fixed-size name buffer up to the first NUL. If the buffer
        /// starts with NUL the name is empty, and if it has no NUL the whole buffer is used.
        /// </summary>
        protected override string GD_CarModel()
        {
            string carModel = new string(NewData.Raw.m_sEvent.m_szKartName.TakeWhile(i => i != '\0').ToArray());
            return carModel;
        }

        /// <summary>
        /// The clutch input is scaled by 100, the same as brake and throttle.
        /// </summary>
        protected override double GD_Clutch()
        {
            return NewData.Raw.m_sData.m_fInputClutch * 100;
        }

        /// <summary>
        /// Completed laps are the current lap number minus one, so lap 3 gives 2 and a lap number
        /// of 0 gives -1.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.m_sLap.m_iLapNum - 1;
        }

        /// <summary>
        /// m_fCurLapTime is treated as seconds, unlike the best-lap and last-lap fields, which are
        /// treated as milliseconds.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime);
        }

        /// <summary>
        /// Converts the zero-based split index to a one-based sector, so split 0 reports sector 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            return NewData.Raw.m_iSplit + 1;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        /// <summary>
        /// Fuel is passed through unscaled; GD_MaxFuel reads the matching capacity from the event
        /// block.
        /// </summary>
        protected override double GD_Fuel()
        {
            return NewData.Raw.m_sData.m_fFuel;
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        /// <summary>
        /// m_lastLapTime is read as milliseconds, the same as m_bestLapTime.
        /// </summary>
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.m_lastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.m_sEvent.m_fMaxFuel;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        /// <summary>
        /// The placeholder here is 1, not 0, so the player is always reported in first place.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position()
        {
            return 1;
        }

        /// <summary>
        /// Road temperature is taken from the session's track temperature.
        /// </summary>
        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.m_sSession.m_fTrackTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Returns an empty string rather than null, unlike GD_TrackConfig.
        /// </summary>
        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        /// <summary>
        /// The throttle input is scaled by 100, so an input of 1 gives 100.
        /// </summary>
        protected override double GD_Throttle()
        {
            return NewData.Raw.m_sData.m_fInputThrottle * 100;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        /// <summary>
        /// Returns null rather than an empty string.
        /// </summary>
        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        /// <summary>
        /// Track length is passed through unscaled from the event block.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return NewData.Raw.m_sEvent.m_fTrackLength;
        }

        /// <summary>
        /// Cuts the name at the first NUL, the same way GD_CarModel does.
        /// </summary>
        protected override string GD_TrackName()
        {
            string trackName = new string(NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray());
            return trackName;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }

        /// <summary>
        /// Water temperature is passed through unscaled from the per-frame data block.
        /// </summary>
        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.m_sData.m_fWaterTemperature;
        }

        /// <summary>
        /// Reads from data.GameNewData, not NewData as the other getters do, and negates the raw
        /// pitch.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return (-(data.GameNewData.Raw.m_sData.m_fPitch));
        }

        /// <summary>
        /// Negates the raw roll, which is also read from data.GameNewData.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            return (-(data.GameNewData.Raw.m_sData.m_fRoll));
        }

        /// <summary>
        /// Yaw is passed through with its sign unchanged, unlike pitch and roll.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            return (data.GameNewData.Raw.m_sData.m_fYaw);
        }


        /// <summary>
        /// Multiplying by standard gravity, 9.80665, turns the acceleration into m/s². Sway negates
        /// X, so X = 0.5 gives about -4.90.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return (-NewData.Raw.m_sData.m_fAccelerationX * 9.80665);
        }

        /// <summary>
        /// Surge negates the Z axis, the same way GD_CarCoordinates flips Z.
        /// </summary>
        protected override double? GD_AccelerationSurge()
        {
            return (-NewData.Raw.m_sData.m_fAccelerationZ * 9.80665);
        }

        /// <summary>
        /// Heave keeps the sign of Y, because Y is not flipped anywhere in this class.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return (NewData.Raw.m_sData.m_fAccelerationY * 9.80665);
        }

        /// <summary>
        /// Sets to true each feedback channel that the getters above or GD_FeedbackData fill.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                RPM = true,
                Speed = true,
                Coordinates = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
            };
        }

        /// <summary>
        /// GroundSpeed is the magnitude of the world velocity from FeedbackData.ToSpeed, multiplied
        /// by 3.6 for km/h. LocalVelocity passes the rotated vector to its constructor in the order
        /// Z, X, Y.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var velocity = GetLocalVelocity(NewData);
            return new FeedbackData
            {
                DefaultMaxSpeed = 80d,
                GroundSpeed = FeedbackData.ToSpeed(NewData.Raw.m_sData.m_fVelocityX,
                    NewData.Raw.m_sData.m_fVelocityY, NewData.Raw.m_sData.m_fVelocityZ) * 3.6d,
                LocalVelocity = new LocalVelocity(velocity.Z, velocity.X, velocity.Y)
            };
        }
        /// <summary>
        /// The orientation getters negate pitch and roll, and the extra -1 here undoes that, so the
        /// rotation uses the raw m_fPitch, m_fRoll and m_fYaw converted from degrees to radians.
        /// The velocity comes from the data argument, but the angles come through the getters,
        /// which read data.GameNewData.
        /// </summary>
        private Vector3 GetLocalVelocity(StatusData<SProxyData_t> data)
        {
             var worldVelocity = new Vector3(data.Raw.m_sData.m_fVelocityX, data.Raw.m_sData.m_fVelocityY, data.Raw.m_sData.m_fVelocityZ);
             var yaw = (float)GeometryUtilities.DegreeToRadian(GD_OrientationYaw());
             var pitch = (float)GeometryUtilities.DegreeToRadian(GD_OrientationPitch() * -1);
             var roll = (float)GeometryUtilities.DegreeToRadian(GD_OrientationRoll() * -1);

             return WorldToLocalVelocity(worldVelocity, yaw, pitch, roll);
        }
              /// <summary>
              /// System.Numerics treats vectors as rows, so roll·pitch·yaw applies roll, then
              /// pitch, then yaw, mapping kart-local vectors into world space. Its transpose, which
              /// is its inverse for a pure rotation, maps world velocity back into kart space.
              /// Worked example: yaw 90°, pitch 0, roll 0 and world velocity (0, 0, 10) give local
              /// (-10, 0, 0).
              /// </summary>
              private static Vector3 WorldToLocalVelocity(Vector3 worldVelocity, float yaw, float pitch, float roll)
        {
            var yawRotation = Matrix4x4.CreateRotationY(yaw);
            var pitchRotation = Matrix4x4.CreateRotationX(pitch);
            var rollRotation = Matrix4x4.CreateRotationZ(roll);
            // Changing the multiplication order changes which axis is rotated first, which gives a
            // different frame whenever more than one angle is nonzero.
            var composedMatrix = rollRotation * pitchRotation * yawRotation;

            // Transposing replaces a general matrix inverse; this only holds because the matrix
            // contains rotations alone, with no scale or translation.
            var transformedMatrix = Matrix4x4.Transpose(composedMatrix);
            var localVelocity = Vector3.Transform(worldVelocity, transformedMatrix);

            return localVelocity;
        }


    }
}
