/*
 * Turns telemetry from an external simulator, described by a manifest, into the game-manager
 * values the rest of the program reads. The constructor stores the manifest, builds a parser from
 * it, optionally launches an extractor process, and fixes a set of feedback capabilities according
 * to which standard fields the manifest declares. IsGameRunning caches the reader's latest parsed
 * frame, and GetNewRawData returns that cached frame, so the frame only refreshes when
 * IsGameRunning runs first. The many GD_ getters then read single fields from NewData.Raw,
 * substituting a default or null when a field is absent and converting units or signs where
 * needed. Exit releases both the reader and the extractor process.
 */
namespace SimHub.Plugins.ExternalSims.Runtime
{
    using GameReaderCommon;
    using GameReaderCommon.Feedback;
    using SimHub.Plugins.ExternalSims.Fields.StandardFields;
    using SimHub.Plugins.ExternalSims.Parser;
    using System;
    using System.IO;
    using SimHub.Plugins.Styles;
    using GameReaderCommon.UDP;

    /// <summary>
    /// Every capability and getter is driven by the manifest rather than by a fixed game. A field
    /// the manifest lacks yields zero, null or a fallback string instead of an error.
    /// </summary>
    public class ExternalSimManager : GameManagerBase<ExternalSimTelemetry, ExternalSimUDPReader>, IGameManager, ICarManager, IUDPGame, IUDPForward
    {
        /// <summary>
        /// A null manifest cannot work here, because the capability block after the try
        /// dereferences it outside any handler.
        /// </summary>
        public ExternalSimManager(ExternalSimManifest manifest) 
        {
            Manifest = manifest;
            Parser = new ExternalSimTelemetryParser(manifest);

            // Failures while resolving or starting the extractor are logged and swallowed, so
            // construction still goes on to the capability setup. ProcessRunner may then be null,
            // or assigned but not started if Start threw.
            try
            {
                // The extractor starts only when the manifest enables it and also supplies a
                // non-empty command. Otherwise ProcessRunner stays null, and Exit's
                // null-conditional dispose does nothing.
                if (manifest.UseExtractorProcess && !string.IsNullOrEmpty(manifest.ExtractorProcessCommand))
                {
                    // An absolute command is used as is. A relative one, such as extractor.exe, is
                    // joined onto ManifestPath, so it does not depend on the program's working
                    // directory.
                    if (Path.IsPathRooted(manifest.ExtractorProcessCommand))
                    {
                        ProcessRunner = new ExternalProcessRunner(manifest.ExtractorProcessCommand);
                    }
                    else
                    {
                        ProcessRunner = new ExternalProcessRunner(Path.Combine(manifest.ManifestPath, manifest.ExtractorProcessCommand));
                    }

                    // The process is started inside the constructor, so creating a manager
                    // launches it at once. Exit is where it is disposed.
                    ProcessRunner?.Start();
                }
            }
            catch (Exception err)
            {
                Logging.Current.Error(err);
            }

            // Capabilities are computed once here from the manifest's declared fields, not from
            // live data. Single axes need their one field, while Coordinates and LocalVelocity
            // need all three components. SuspensionVelocity needs any one wheel, and WheelsRumble
            // needs any tyre contact surface. WheelsOnKerbs also needs TelemetryBehaviour to
            // report rumble strips as a contact surface. A wheel-slip field on any corner creates
            // a WheelSlipProvider with SlipScale 0.5; otherwise the provider is null.
            capabilities = new FeedbackCapabilities()
            {
                Yaw = Manifest.HasField(StandardFieldType.YawDegrees),
                Pitch = Manifest.HasField(StandardFieldType.PitchDegrees),
                Roll = Manifest.HasField(StandardFieldType.RollDegrees),
                Heave = manifest.HasField(StandardFieldType.LocalHeaveMs2),
                Sway = manifest.HasField(StandardFieldType.LocalSwayMs2),
                Surge = manifest.HasField(StandardFieldType.LocalSurgeMs2),
                Brake = manifest.HasField(StandardFieldType.Brake),
                Throttle = manifest.HasField(StandardFieldType.Throttle),
                Coordinates = manifest.HasAllFields(StandardFieldType.VehiclePositionNorth, StandardFieldType.VehiclePositionEast, StandardFieldType.VehiclePositionUp),
                Gear = manifest.HasField(StandardFieldType.Gear),
                HasTrackLength = manifest.HasField(StandardFieldType.TrackLength),
                HasTrackProgression = manifest.HasField(StandardFieldType.TrackProgression),
                TCActive = manifest.HasField(StandardFieldType.TcActive),
                ABSActive = Manifest.HasField(StandardFieldType.AbsActive),
                WheelsRumble = manifest.HasField(StandardFieldType.TyreContactSurfaceFrontLeft) || manifest.HasField(StandardFieldType.TyreContactSurfaceFrontRight) || manifest.HasField(StandardFieldType.TyreContactSurfaceRearLeft) || manifest.HasField(StandardFieldType.TyreContactSurfaceRearRight),
                WheelsOnKerbs = (manifest.HasField(StandardFieldType.TyreContactSurfaceFrontLeft) || manifest.HasField(StandardFieldType.TyreContactSurfaceFrontRight) || manifest.HasField(StandardFieldType.TyreContactSurfaceRearLeft) || manifest.HasField(StandardFieldType.TyreContactSurfaceRearRight)) && manifest.TelemetryBehaviour.HasRumbleStripsContactSurface,
                SuspensionVelocity = manifest.HasAnyField(StandardFieldType.SuspensionVelocityFrontLeftMps, StandardFieldType.SuspensionVelocityFrontRightMps, StandardFieldType.SuspensionVelocityRearLeftMps, StandardFieldType.SuspensionVelocityRearRightMps),
                GearGrinding = manifest.HasField(StandardFieldType.GearGrinding),
                LocalVelocity = manifest.HasField(StandardFieldType.LocalVelocityForwardMps) && manifest.HasField(StandardFieldType.LocalVelocityLateralMps) && manifest.HasField(StandardFieldType.LocalVelocityUpMps),
                YawChangeVelocity = manifest.HasField(StandardFieldType.YawRateDegreesPerSecond),
                RollChangeVelocity = manifest.HasField(StandardFieldType.RollRateDegreesPerSecond),
                PitchChangeVelocity = manifest.HasField(StandardFieldType.PitchRateDegreesPerSecond),
                GroundSpeed = manifest.HasField(StandardFieldType.GroundSpeedKmh),
                UseGimbleLockSanitizer = manifest.TelemetryBehaviour.AllowGimbleLockSanitizer,
                WheelSlipCalibrationProvider = manifest.HasAnyField(StandardFieldType.WheelSlipFrontLeft, StandardFieldType.WheelSlipFrontRight, StandardFieldType.WheelSlipRearLeft, StandardFieldType.WheelSlipRearRight) ? new WheelSlipProvider() { SlipScale = 0.5 } : null
            };
        }

        #region IGameManager interface

        /// <summary>
        /// The rate getters return null rather than zero when the manifest omits the field, because
        /// they use GetValueOrNull. A float value is widened to double.
        /// </summary>
        [DynamicSupport(StandardFieldType.PitchRateDegreesPerSecond)]
        protected override double? GD_PitchChangeVelocity() => NewData.Raw.GetValueOrNull<float>(StandardFieldType.PitchRateDegreesPerSecond);

        [DynamicSupport(StandardFieldType.RollRateDegreesPerSecond)]
        protected override double? GD_RollChangeVelocity() => NewData.Raw.GetValueOrNull<float>(StandardFieldType.RollRateDegreesPerSecond);

        [DynamicSupport(StandardFieldType.YawRateDegreesPerSecond)]
        protected override double? GD_YawChangeVelocity() => NewData.Raw.GetValueOrNull<float>(StandardFieldType.YawRateDegreesPerSecond);

        /// <summary>
        /// Builds a fresh FeedbackData on each call from the current frame. It compares with the
        /// previous frame (OldData) only for the OnTrack decision.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            // DefaultMaxSpeed from the manifest is multiplied by 3.6, the metres-per-second to
            // km/h factor, so 80 becomes 288. The speed limiter counts as active for any non-zero
            // PitLimiterActive byte.
            var feedback = new FeedbackData()
            {
                DefaultMaxSpeed = Manifest.TelemetryBehaviour.DefaultMaxSpeed * 3.6,
                SpeedLimiterActive = NewData.Raw.GetValueOrDefault(StandardFieldType.PitLimiterActive, (byte)0) > 0
            };
            // Contact surfaces are read as ushort and cast to the TyreContactSurface flags enum.
            // Indexes 0 to 3 are front-left, front-right, rear-left and rear-right. A wheel counts
            // as in grass or gravel when its surface carries either of those flags.
            feedback.WheelInGrassOrGravel[0] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceFrontLeft, (ushort)0), TyreContactSurface.Grass, TyreContactSurface.Gravel);
            feedback.WheelInGrassOrGravel[1] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceFrontRight, (ushort)0), TyreContactSurface.Grass, TyreContactSurface.Gravel);
            feedback.WheelInGrassOrGravel[2] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceRearLeft, (ushort)0), TyreContactSurface.Grass, TyreContactSurface.Gravel);
            feedback.WheelInGrassOrGravel[3] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceRearRight, (ushort)0), TyreContactSurface.Grass, TyreContactSurface.Gravel);

            // Rumble is 1 when the surface carries RumbleStrips, Grass or Gravel, and 0 otherwise,
            // so leaving the track also produces rumble. The order of the listed flags does not
            // matter, because In returns true on any match.
            feedback.WheelRumble[0] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceFrontLeft, (ushort)0), TyreContactSurface.RumbleStrips, TyreContactSurface.Gravel, TyreContactSurface.Grass) ? 1 : 0;
            feedback.WheelRumble[1] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceFrontRight, (ushort)0), TyreContactSurface.RumbleStrips, TyreContactSurface.Grass, TyreContactSurface.Gravel) ? 1 : 0;
            feedback.WheelRumble[2] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceRearLeft, (ushort)0), TyreContactSurface.RumbleStrips, TyreContactSurface.Grass, TyreContactSurface.Gravel) ? 1 : 0;
            feedback.WheelRumble[3] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceRearRight, (ushort)0), TyreContactSurface.RumbleStrips, TyreContactSurface.Grass, TyreContactSurface.Gravel) ? 1 : 0;


            // The local velocity components default to 0 when absent. A manifest without them
            // therefore yields a zero vector rather than null.
            feedback.LocalVelocity = new LocalVelocity(NewData.Raw.GetValueOrDefault(StandardFieldType.LocalVelocityForwardMps, 0f), NewData.Raw.GetValueOrDefault(StandardFieldType.LocalVelocityLateralMps, 0f), NewData.Raw.GetValueOrDefault(StandardFieldType.LocalVelocityUpMps, 0f));

            // SuspensionVelocity and SuspensionVelocityMs both receive the same per-wheel
            // metres-per-second values, in the same wheel order. A missing wheel reads 0.
            feedback.SuspensionVelocity[0] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityFrontLeftMps, 0f);
            feedback.SuspensionVelocity[1] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityFrontRightMps, 0f);
            feedback.SuspensionVelocity[2] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityRearLeftMps, 0f);
            feedback.SuspensionVelocity[3] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityRearRightMps, 0f);

            feedback.SuspensionVelocityMs[0] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityFrontLeftMps, 0f);
            feedback.SuspensionVelocityMs[1] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityFrontRightMps, 0f);
            feedback.SuspensionVelocityMs[2] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityRearLeftMps, 0f);
            feedback.SuspensionVelocityMs[3] = NewData.Raw.GetValueOrDefault(StandardFieldType.SuspensionVelocityRearRightMps, 0f);

            // The type of each default literal, such as byte, ushort, float, double or uint,
            // selects how the field is read. GearGrinding passes the raw byte through, while
            // FlightIsOnGround becomes true for any non-zero byte.
            feedback.GearGrinding = NewData.Raw.GetValueOrDefault(StandardFieldType.GearGrinding, (byte)0);
            feedback.FlightIsOnGround = NewData.Raw.GetValueOrDefault(StandardFieldType.FlightIsOnGround, (byte)0) > 0;

            // OnTrack stays true only while three header values are each unchanged from the
            // previous frame: the physics discontinuity counter, the user-in-control flag and the
            // AI-in-control flag. A missing frame compares as 0. For example, a counter moving
            // from 3 to 4 between frames marks this frame as off track, and so does any switch of
            // control.
            feedback.OnTrack = true && (NewData?.Raw?.Header.PhysicsDiscontinuityCounter ?? 0) == (OldData?.Raw?.Header.PhysicsDiscontinuityCounter ?? 0);
            feedback.OnTrack = feedback.OnTrack && (NewData?.Raw?.Header.IsUserInControl ?? 0) == (OldData?.Raw?.Header.IsUserInControl ?? 0);
            feedback.OnTrack = feedback.OnTrack && (NewData?.Raw?.Header.IsAIInControl ?? 0) == (OldData?.Raw?.Header.IsAIInControl ?? 0);

            // Regardless of any change between frames, the frame is also off track whenever the
            // user is not in control or the header marks a spectator.
            if (NewData.Raw.Header.IsUserInControl == 0)
            {
                feedback.OnTrack = false;
            }

            if (NewData.Raw.Header.IsSpectator == 1)
            {
                feedback.OnTrack = false;
            }

            return feedback;
        }
        /// <summary>
        /// Spectating is reported only when the header flag equals exactly 1. Any other value,
        /// including other non-zero values, counts as not spectating.
        /// </summary>
        public override bool IsSpectating() => NewData.Raw.Header.IsSpectator == 1;

        /// <summary>
        /// A restart is reported when the base check says so, or when the session id differs from
        /// the previous frame's. A missing frame counts as ulong.MaxValue, so two missing frames
        /// compare equal. A first frame with id 7 after none differs from MaxValue and so counts as
        /// a restart.
        /// </summary>
        protected override bool CheckSessionRestart() => base.CheckSessionRestart() || (NewData?.Raw?.Header.SessionId ?? ulong.MaxValue) != (OldData?.Raw?.Header.SessionId ?? ulong.MaxValue);

        #endregion

        #region helpers 

        /// <summary>
        /// Returns true as soon as the surface contains any of the given flags. HasFlag requires
        /// every bit of the candidate flag to be set in the surface, so a surface combining
        /// RumbleStrips and Grass matches either of them. An empty list returns false.
        /// </summary>
        public bool In(TyreContactSurface tyreContactSurface, params TyreContactSurface[] inValues)
        {
            foreach (var item in inValues)
            {
                if (tyreContactSurface.HasFlag(item))
                {
                    return true;
                }
            }

            return false;

        }

        #endregion

        #region IUDPGame

        /// <summary>
        /// Each call builds a separate reader for the given port from the same manifest. This class
        /// keeps no reference to the reader it returns.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new ExternalSimUDPReader(Manifest, port);
        }

        #endregion

        /// <summary>
        /// Manifest, Parser and ProcessRunner are set only in the constructor and are read-only
        /// afterwards. ProcessRunner is null when no extractor was configured or when building it
        /// threw.
        /// </summary>
        public ExternalSimManifest Manifest { get; }

        public ExternalSimTelemetryParser Parser { get; }

        public ExternalProcessRunner ProcessRunner { get; }

        /// <summary>
        /// Disposes the reader before the extractor process. Both calls are null-conditional, so
        /// Exit does nothing for a part that was never created.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
            ProcessRunner?.Dispose();
        }

        /// <summary>
        /// Sample data is delegated to the parser that was built from the manifest in the
        /// constructor.
        /// </summary>
        public override ExternalSimTelemetry GetDataSample()
        {
            return Parser.GetSampleTelemetry();
        }

        /// <summary>
        /// The game is treated as always in a race and never in menus. Whether data is usable is
        /// decided only by IsGameRunning and IsGamePaused.
        /// </summary>
        public override bool IsGameInRace() => true;

        /// <summary>
        /// Holds the capability object built once in the constructor. The contextual flag is
        /// ignored, so the answer never changes during the manager's life.
        /// </summary>
        FeedbackCapabilities capabilities;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return capabilities;
        }

        /// <summary>
        /// Holds whatever frame the most recent IsGameRunning call took from the reader, which may
        /// be null. GetNewRawData returns exactly this value.
        /// </summary>
        ExternalSimTelemetry latestData;

        protected override ExternalSimTelemetry GetNewRawData() => latestData;

        protected override bool IsGameInMenus() => false;
        /// <summary>
        /// The game counts as paused whenever the header's IsSessionPaused byte is non-zero.
        /// </summary>
        protected override bool IsGamePaused() => NewData.Raw.Header.IsSessionPaused > 0;
        /// <summary>
        /// Caches the reader's latest frame as a side effect before anything else. It then reports
        /// running only when a reader exists, its last parse status was Valid, it is running and a
        /// frame is present. Because this call refreshes latestData, GetNewRawData returns stale
        /// data unless this runs first.
        /// </summary>
        protected override bool IsGameRunning()
        {
            latestData = datareader?.LatestData;
            return datareader != null && datareader.LastStatus == ParseStatus.Valid && datareader.IsRunning && latestData != null;
        }

        /// <summary>
        /// Nothing is prepared before parsing here, because every field is read on demand by the
        /// getters.
        /// </summary>
        protected override void PreParseData()
        {
        }
        /// <summary>
        /// Coordinates are reordered into [-North, Up, East], with missing components read as 0.
        /// For North 10, Up 2 and East 5, the result is [-10, 2, 5]. The attribute lists all three
        /// fields with RequiresAll.
        /// </summary>
        [DynamicSupport(StandardFieldType.VehiclePositionEast, StandardFieldType.VehiclePositionNorth, StandardFieldType.VehiclePositionUp, DynamicSupportType.RequiresAll)]
        protected override double[] GD_CarCoordinates() => new double[] {
            -NewData.Raw.GetValueOrDefault(StandardFieldType.VehiclePositionNorth, 0d),
            NewData.Raw.GetValueOrDefault(StandardFieldType.VehiclePositionUp, 0d),
            NewData.Raw.GetValueOrDefault(StandardFieldType.VehiclePositionEast, 0d)};


        /// <summary>
        /// Pitch is sign-flipped while roll and yaw pass through, so a pitch of 5 degrees becomes
        /// -5. Missing angles read 0.
        /// </summary>
        [DynamicSupport(StandardFieldType.PitchDegrees)]
        protected override double GD_OrientationPitch() => -NewData.Raw.GetValueOrDefault(StandardFieldType.PitchDegrees, 0f);
        [DynamicSupport(StandardFieldType.RollDegrees)]
        protected override double GD_OrientationRoll() => NewData.Raw.GetValueOrDefault(StandardFieldType.RollDegrees, 0f);
        [DynamicSupport(StandardFieldType.YawDegrees)]
        protected override double GD_OrientationYaw() => NewData.Raw.GetValueOrDefault(StandardFieldType.YawDegrees, 0f);
        /// <summary>
        /// ABS active is collapsed to 1 for any non-zero byte, while the ABS setting level is
        /// returned as the raw ushort.
        /// </summary>
        [DynamicSupport(StandardFieldType.AbsActive)]
        protected override int GD_ABSActive() => NewData.Raw.GetValueOrDefault(StandardFieldType.AbsActive, (byte)0) > 0 ? 1 : 0;
        [DynamicSupport(StandardFieldType.AbsSettingLevel)]
        protected override int GD_ABSLevel() => NewData.Raw.GetValueOrDefault(StandardFieldType.AbsSettingLevel, (ushort)0);
        /// <summary>
        /// Although their return type is nullable, the acceleration getters never return null,
        /// because a missing field reads 0. Surge is negated, so 2 m/s² becomes -2, while heave and
        /// sway keep their sign.
        /// </summary>
        [DynamicSupport(StandardFieldType.LocalHeaveMs2)]
        protected override double? GD_AccelerationHeave() => NewData.Raw.GetValueOrDefault(StandardFieldType.LocalHeaveMs2, 0f);
        [DynamicSupport(StandardFieldType.LocalSurgeMs2)]
        protected override double? GD_AccelerationSurge() => -NewData.Raw.GetValueOrDefault(StandardFieldType.LocalSurgeMs2, 0f);
        [DynamicSupport(StandardFieldType.LocalSwayMs2)]
        protected override double? GD_AccelerationSway() => NewData.Raw.GetValueOrDefault(StandardFieldType.LocalSwayMs2, 0f);
        /// <summary>
        /// Air and road temperatures pass through unchanged, defaulting to 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.AirTemperatureDegreesC)]
        protected override double GD_AirTemperature() => NewData.Raw.GetValueOrDefault(StandardFieldType.AirTemperatureDegreesC, 0f);
        [DynamicSupport(StandardFieldType.RoadTemperatureDegreesC)]
        protected override double GD_RoadTemperature() => NewData.Raw.GetValueOrDefault(StandardFieldType.RoadTemperatureDegreesC, 0f);
        /// <summary>
        /// The all-time best uses the nullable conversion from seconds. The best, current and last
        /// lap times use the non-nullable TimeSpan conversion.
        /// </summary>
        [DynamicSupport(StandardFieldType.AllTimeBestLapTimeSeconds)]
        protected override TimeSpan? GD_AllTimeBest() => NewData.Raw.GetNullableTimeSpanFromDouble(StandardFieldType.AllTimeBestLapTimeSeconds);
        [DynamicSupport(StandardFieldType.BestLapTimeSeconds)]
        protected override TimeSpan GD_BestLapTime() => NewData.Raw.GetTimeSpanFromDouble(StandardFieldType.BestLapTimeSeconds);
        [DynamicSupport(StandardFieldType.CurrentLapTime)]
        protected override TimeSpan GD_CurrentLapTime() => NewData.Raw.GetTimeSpanFromDouble(StandardFieldType.CurrentLapTime);
        /// <summary>
        /// Brake is multiplied by 100, so a value of 0.35 gives 35, and 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.Brake)]
        protected override double GD_Brake() => NewData.Raw.GetValueOrDefault(StandardFieldType.Brake, 0f) * 100f;
        /// <summary>
        /// BrakeBias multiplies a nullable float, so an absent field stays null instead of becoming
        /// 0. A value of 0.56 gives 56.
        /// </summary>
        [DynamicSupport(StandardFieldType.BrakeBias)]
        protected override double? GD_BrakeBias() => NewData.Raw.GetValueOrNull<float>(StandardFieldType.BrakeBias) * 100;
        /// <summary>
        /// Car id prefers VehicleId and falls back to VehicleName, while GD_CarModel prefers the
        /// name and falls back to the id. Either is null only when both fields are absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.VehicleId, StandardFieldType.VehicleName, DynamicSupportType.RequiresAny)]
        protected override string GD_CarId() => NewData.Raw.GetStringOrDefault(StandardFieldType.VehicleId, null) ?? NewData.Raw.GetStringOrDefault(StandardFieldType.VehicleName, null);
        [DynamicSupport(StandardFieldType.VehicleName, StandardFieldType.VehicleId, DynamicSupportType.RequiresAny)]
        protected override string GD_CarModel() => NewData.Raw.GetStringOrDefault(StandardFieldType.VehicleName, null) ?? NewData.Raw.GetStringOrDefault(StandardFieldType.VehicleId, null);
        /// <summary>
        /// Track id and track name use the same pairing with EnvironmentId and EnvironmentName.
        /// There is no track configuration field, so GD_TrackConfig always returns null.
        /// </summary>
        [DynamicSupport(StandardFieldType.EnvironmentId, StandardFieldType.EnvironmentName, DynamicSupportType.RequiresAny)]
        protected override string GD_TrackId() => NewData.Raw.GetStringOrDefault(StandardFieldType.EnvironmentId, null) ?? NewData.Raw.GetStringOrDefault(StandardFieldType.EnvironmentName, null);
        [DynamicSupport(StandardFieldType.EnvironmentId, StandardFieldType.EnvironmentName, DynamicSupportType.RequiresAny)]
        protected override string GD_TrackName() => NewData.Raw.GetStringOrDefault(StandardFieldType.EnvironmentName, null) ?? NewData.Raw.GetStringOrDefault(StandardFieldType.EnvironmentId, null);
        [NotAvailable]
        protected override string GD_TrackConfig() => null;
        /// <summary>
        /// Clutch, handbrake and throttle are scaled by 100 like brake, and read 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.Clutch)]
        protected override double GD_Clutch() => NewData.Raw.GetValueOrDefault(StandardFieldType.Clutch, 0f) * 100d;
        [DynamicSupport(StandardFieldType.Handbrake)]
        protected override double GD_Handbrake() => NewData.Raw.GetValueOrDefault(StandardFieldType.Handbrake, 0f) * 100d;
        [DynamicSupport(StandardFieldType.Throttle)]
        protected override double GD_Throttle() => NewData.Raw.GetValueOrDefault(StandardFieldType.Throttle, 0f) * 100d;
        /// <summary>
        /// The redline is taken from the engine shift RPM field.
        /// </summary>
        [DynamicSupport(StandardFieldType.EngineShiftRpm)]
        protected override double GD_Redline() => NewData.Raw.GetValueOrDefault(StandardFieldType.EngineShiftRpm, 0f);
        /// <summary>
        /// Completed laps are read as an unsigned integer, with a 0u default, and then cast to int.
        /// </summary>
        [DynamicSupport(StandardFieldType.CompletedLaps)]
        protected override int GD_CompletedLaps() => (int)NewData.Raw.GetValueOrDefault(StandardFieldType.CompletedLaps, 0u);
        /// <summary>
        /// Fuel and maximum fuel pass through unchanged, with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.Fuel)]
        protected override double GD_Fuel() => NewData.Raw.GetValueOrDefault(StandardFieldType.Fuel, 0f);
        [DynamicSupport(StandardFieldType.MaxFuel)]
        protected override double GD_MaxFuel() => NewData.Raw.GetValueOrDefault(StandardFieldType.MaxFuel, 0f);
        /// <summary>
        /// There is one brake temperature getter per wheel, each passing its field through
        /// unchanged with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.BrakeTemperatureFrontLeftDegreesC)]
        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.BrakeTemperatureFrontLeftDegreesC, 0f);
        [DynamicSupport(StandardFieldType.BrakeTemperatureFrontRightDegreesC)]
        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.BrakeTemperatureFrontRightDegreesC, 0f);
        [DynamicSupport(StandardFieldType.BrakeTemperatureRearLeftDegreesC)]
        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.BrakeTemperatureRearLeftDegreesC, 0f);
        [DynamicSupport(StandardFieldType.BrakeTemperatureRearRightDegreesC)]
        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.BrakeTemperatureRearRightDegreesC, 0f);
        /// <summary>
        /// The sector index is the raw ushort value, with no adjustment to its numbering.
        /// </summary>
        [DynamicSupport(StandardFieldType.CurrentSector)]
        protected override int GD_CurrentSectorIndex() => NewData.Raw.GetValueOrDefault(StandardFieldType.CurrentSector, (ushort)0);
        /// <summary>
        /// The DRS available and DRS enabled states become 1 for any non-zero byte, and 0
        /// otherwise.
        /// </summary>
        [DynamicSupport(StandardFieldType.DrsAvailable)]
        protected override int GD_DRSAvailable() => NewData.Raw.GetValueOrDefault(StandardFieldType.DrsAvailable, (byte)0) > 0 ? 1 : 0;
        [DynamicSupport(StandardFieldType.DrsEnabled)]
        protected override int GD_DRSEnabled() => NewData.Raw.GetValueOrDefault(StandardFieldType.DrsEnabled, (byte)0) > 0 ? 1 : 0;
        [DynamicSupport(StandardFieldType.EngineTorqueNm)]
        protected override double GD_EngineTorque() => NewData.Raw.GetValueOrDefault(StandardFieldType.EngineTorqueNm, 0f);
        /// <summary>
        /// The flag getters return the raw byte rather than normalising it to 0 or 1, so a value of
        /// 2 is passed on as 2.
        /// </summary>
        [DynamicSupport(StandardFieldType.FlagOrange)]
        protected override int GD_Flag_Orange() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagOrange, (byte)0);
        [DynamicSupport(StandardFieldType.FlagBlack)]
        protected override int GD_Flag_Black() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagBlack, (byte)0);
        [DynamicSupport(StandardFieldType.FlagBlue)]
        protected override int GD_Flag_Blue() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagBlue, (byte)0);
        [DynamicSupport(StandardFieldType.FlagCheckered)]
        protected override int GD_Flag_Checkered() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagCheckered, (byte)0);
        [DynamicSupport(StandardFieldType.FlagGreen)]
        protected override int GD_Flag_Green() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagGreen, (byte)0);
        [DynamicSupport(StandardFieldType.FlagWhite)]
        protected override int GD_Flag_White() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagWhite, (byte)0);
        [DynamicSupport(StandardFieldType.FlagYellow)]
        protected override int GD_Flag_Yellow() => NewData.Raw.GetValueOrDefault(StandardFieldType.FlagYellow, (byte)0);
        /// <summary>
        /// Gear is a string field, and when it is absent the getter reports "N".
        /// </summary>
        [DynamicSupport(StandardFieldType.Gear)]
        protected override string GD_Gear() => NewData.Raw.GetStringOrDefault(StandardFieldType.Gear, null) ?? "N";
        /// <summary>
        /// The in-pit and pit-lane states are the raw bytes, and 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.IsInPit)]
        protected override int GD_IsInPit() => NewData.Raw.GetValueOrDefault(StandardFieldType.IsInPit, (byte)0);
        [DynamicSupport(StandardFieldType.IsInPitLane)]
        protected override int GD_IsInPitLane() => NewData.Raw.GetValueOrDefault(StandardFieldType.IsInPitLane, (byte)0);
        [DynamicSupport(StandardFieldType.LastLapTimeSeconds)]
        protected override TimeSpan GD_LastLapTime() => NewData.Raw.GetTimeSpanFromDouble(StandardFieldType.LastLapTimeSeconds);
        /// <summary>
        /// Max gears, race position and total laps use an int default, so those fields are read as
        /// int.
        /// </summary>
        [DynamicSupport(StandardFieldType.MaxGears)]
        protected override int GD_MaxGears() => NewData.Raw.GetValueOrDefault(StandardFieldType.MaxGears, 0);
        /// <summary>
        /// Engine and turbo maximums pass through unchanged, with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.EngineMaxRpm)]
        protected override double GD_MaxRpm() => NewData.Raw.GetValueOrDefault(StandardFieldType.EngineMaxRpm, 0f);
        [DynamicSupport(StandardFieldType.TurboMaxPressureBar)]
        protected override double GD_MaxTurbo() => NewData.Raw.GetValueOrDefault(StandardFieldType.TurboMaxPressureBar, 0f);
        [DynamicSupport(StandardFieldType.OilPressure)]
        protected override double GD_OilPressure() => NewData.Raw.GetValueOrDefault(StandardFieldType.OilPressure, 0f);
        [DynamicSupport(StandardFieldType.OilTemperature)]
        protected override double GD_OilTemperature() => NewData.Raw.GetValueOrDefault(StandardFieldType.OilTemperature, 0f);
        /// <summary>
        /// The pit limiter state here is the raw PitLimiterOn byte. GD_FeedbackData separately
        /// reads PitLimiterActive for its speed limiter flag.
        /// </summary>
        [DynamicSupport(StandardFieldType.PitLimiterOn)]
        protected override int GD_PitLimiterOn() => NewData.Raw.GetValueOrDefault(StandardFieldType.PitLimiterOn, (byte)0);
        [DynamicSupport(StandardFieldType.RacePosition)]
        protected override int GD_Position() => NewData.Raw.GetValueOrDefault(StandardFieldType.RacePosition, 0);
        /// <summary>
        /// RPM and speed pass through, and speed is read from the km/h field without conversion.
        /// </summary>
        [DynamicSupport(StandardFieldType.EngineRpm)]
        protected override double GD_Rpms() => NewData.Raw.GetValueOrDefault(StandardFieldType.EngineRpm, 0f);
        /// <summary>
        /// Only the sector 2 time is mapped, as a nullable TimeSpan built from seconds.
        /// </summary>
        [DynamicSupport(StandardFieldType.Sector2Time)]
        protected override TimeSpan? GD_Sector2Time() => NewData.Raw.GetNullableTimeSpanFromDouble(StandardFieldType.Sector2Time);
        /// <summary>
        /// Time left is converted from seconds with TimeSpan.FromSeconds, so 90.5 gives one minute
        /// and 30.5 seconds. A missing field gives zero.
        /// </summary>
        [DynamicSupport(StandardFieldType.SessionTimeLeft)]
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.FromSeconds(NewData.Raw.GetValueOrDefault(StandardFieldType.SessionTimeLeft, 0d));
        /// <summary>
        /// The session type is returned as the raw string, and is null when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.SessionType)]
        protected override string GD_SessionTypeName() => NewData.Raw.GetStringOrDefault(StandardFieldType.SessionType, null);
        [DynamicSupport(StandardFieldType.SpeedKmh)]
        protected override double GD_SpeedKmh() => NewData.Raw.GetValueOrDefault(StandardFieldType.SpeedKmh, 0f);
        /// <summary>
        /// Unlike ABS active, TC active returns the raw byte without collapsing it to 0 or 1.
        /// </summary>
        [DynamicSupport(StandardFieldType.TcActive)]
        protected override int GD_TCActive() => NewData.Raw.GetValueOrDefault(StandardFieldType.TcActive, (byte)0);
        [DynamicSupport(StandardFieldType.TcSettingLevel)]
        protected override int GD_TCLevel() => NewData.Raw.GetValueOrDefault(StandardFieldType.TcSettingLevel, (ushort)0);
        [DynamicSupport(StandardFieldType.TotalLaps)]
        protected override int GD_TotalLaps() => NewData.Raw.GetValueOrDefault(StandardFieldType.TotalLaps, 0);
        /// <summary>
        /// Track progression passes through unscaled, because this getter applies no percent
        /// conversion.
        /// </summary>
        [DynamicSupport(StandardFieldType.TrackProgression)]
        protected override double GD_TrackPositionPercent() => NewData.Raw.GetValueOrDefault(StandardFieldType.TrackProgression, 0f);
        [DynamicSupport(StandardFieldType.TurboPressureBar)]
        protected override double GD_Turbo() => NewData.Raw.GetValueOrDefault(StandardFieldType.TurboPressureBar, 0f);
        /// <summary>
        /// Tyre pressure, temperature and wear each have one getter per wheel, reading the matching
        /// field with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.TyrePressureFrontLeft)]
        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyrePressureFrontLeft, 0f);
        [DynamicSupport(StandardFieldType.TyrePressureFrontRight)]
        protected override double GD_TyrePressureFrontRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyrePressureFrontRight, 0f);
        [DynamicSupport(StandardFieldType.TyrePressureRearLeft)]
        protected override double GD_TyrePressureRearLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyrePressureRearLeft, 0f);
        [DynamicSupport(StandardFieldType.TyrePressureRearRight)]
        protected override double GD_TyrePressureRearRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyrePressureRearRight, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontLeft)]
        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontLeft, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontRight)]
        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontRight, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearLeft)]
        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearLeft, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearRight)]
        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearRight, 0f);
        [DynamicSupport(StandardFieldType.TyreWearFrontLeft)]
        protected override double GD_TyreWearFrontLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreWearFrontLeft, 0f);
        [DynamicSupport(StandardFieldType.TyreWearFrontRight)]
        protected override double GD_TyreWearFrontRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreWearFrontRight, 0f);
        [DynamicSupport(StandardFieldType.TyreWearRearLeft)]
        protected override double GD_TyreWearRearLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreWearRearLeft, 0f);
        [DynamicSupport(StandardFieldType.TyreWearRearRight)]
        protected override double GD_TyreWearRearRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreWearRearRight, 0f);
        [DynamicSupport(StandardFieldType.WaterTemperature)]
        protected override double GD_WaterTemperature() => NewData.Raw.GetValueOrDefault(StandardFieldType.WaterTemperature, 0f);
        /// <summary>
        /// Ground speed stays null when absent, unlike SpeedKmh, which falls back to 0.
        /// </summary>
        [DynamicSupport(StandardFieldType.GroundSpeedKmh)]
        protected override double? GD_GroundSpeedKmH() => NewData.Raw.GetValueOrNull<float>(StandardFieldType.GroundSpeedKmh);
        /// <summary>
        /// The five car damage values pass through unchanged, with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.CarDamage1)]
        protected override double GD_CarDamage1() => NewData.Raw.GetValueOrDefault(StandardFieldType.CarDamage1, 0f);
        [DynamicSupport(StandardFieldType.CarDamage2)]
        protected override double GD_CarDamage2() => NewData.Raw.GetValueOrDefault(StandardFieldType.CarDamage2, 0f);
        [DynamicSupport(StandardFieldType.CarDamage3)]
        protected override double GD_CarDamage3() => NewData.Raw.GetValueOrDefault(StandardFieldType.CarDamage3, 0f);
        [DynamicSupport(StandardFieldType.CarDamage4)]
        protected override double GD_CarDamage4() => NewData.Raw.GetValueOrDefault(StandardFieldType.CarDamage4, 0f);
        [DynamicSupport(StandardFieldType.CarDamage5)]
        protected override double GD_CarDamage5() => NewData.Raw.GetValueOrDefault(StandardFieldType.CarDamage5, 0f);
        /// <summary>
        /// The deltas and the engine map use GetValueOrNull, so an absent field returns null rather
        /// than 0.
        /// </summary>
        [DynamicSupport(StandardFieldType.DeltaToAllTimeBest)]
        protected override double? GD_DeltaToAllTimeBest() => NewData.Raw.GetValueOrNull<double>(StandardFieldType.DeltaToAllTimeBest);
        [DynamicSupport(StandardFieldType.DeltaToSessionBest)]
        protected override double? GD_DeltaToSessionBest() => NewData.Raw.GetValueOrNull<double>(StandardFieldType.DeltaToSessionBest);
        [DynamicSupport(StandardFieldType.EngineMap)]
        protected override int? GD_EngineMap() => NewData.Raw.GetValueOrNull<int>(StandardFieldType.EngineMap);
        /// <summary>
        /// The turn indicators are public overrides that return the raw byte, with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.TurnIndicatorLeft)]
        public override int GD_TurnIndicatorLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TurnIndicatorLeft, (byte)0);
        [DynamicSupport(StandardFieldType.TurnIndicatorRight)]
        public override int GD_TurnIndicatorRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TurnIndicatorRight, (byte)0);
        /// <summary>
        /// Push-to-pass compares a nullable byte with 0. A lifted comparison yields false, not
        /// null, when the field is absent, so the result is true only for a present non-zero value.
        /// </summary>
        [DynamicSupport(StandardFieldType.PushToPassActive)]

        public override bool? GD_PushToPassActive() => NewData.Raw.GetValueOrNull<byte>(StandardFieldType.PushToPassActive) > 0;
        /// <summary>
        /// Tyre dirt is read per wheel and passed through, with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.TyreDirtFrontLeft)]
        protected override double GD_TyreDirtFrontLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreDirtFrontLeft, 0f);
        [DynamicSupport(StandardFieldType.TyreDirtFrontRight)]
        protected override double GD_TyreDirtFrontRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreDirtFrontRight, 0f);
        [DynamicSupport(StandardFieldType.TyreDirtRearLeft)]
        protected override double GD_TyreDirtRearLeft() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreDirtRearLeft, 0f);
        [DynamicSupport(StandardFieldType.TyreDirtRearRight)]
        protected override double GD_TyreDirtRearRight() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreDirtRearRight, 0f);
        /// <summary>
        /// Track length is read as a double, unlike most fields here, which are read as floats.
        /// </summary>
        [DynamicSupport(StandardFieldType.TrackLength)]
        protected override double GD_TrackLength() => NewData.Raw.GetValueOrDefault(StandardFieldType.TrackLength, 0d);
        /// <summary>
        /// Inner, middle and outer tyre temperatures, three per wheel, pass through unchanged with
        /// 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontLeftInner)]
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontLeftInner, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontLeftMiddle)]
        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontLeftMiddle, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontLeftOuter)]
        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontLeftOuter, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontRightInner)]
        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontRightInner, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontRightMiddle)]
        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontRightMiddle, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureFrontRightOuter)]
        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureFrontRightOuter, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearLeftInner)]
        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearLeftInner, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearLeftMiddle)]
        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearLeftMiddle, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearLeftOuter)]
        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearLeftOuter, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearRightInner)]
        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearRightInner, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearRightMiddle)]
        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearRightMiddle, 0f);
        [DynamicSupport(StandardFieldType.TyreTemperatureRearRightOuter)]
        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.GetValueOrDefault(StandardFieldType.TyreTemperatureRearRightOuter, 0f);
        /// <summary>
        /// The ignition and engine-started states are returned as raw bytes, with 0 when absent.
        /// </summary>
        [DynamicSupport(StandardFieldType.EngineIgnitionOn)]
        protected override int GD_EngineIgnitionOn() => NewData.Raw.GetValueOrDefault(StandardFieldType.EngineIgnitionOn, (byte)0);
        [DynamicSupport(StandardFieldType.EngineStarted)]
        protected override int GD_EngineStarted() => NewData.Raw.GetValueOrDefault(StandardFieldType.EngineStarted, (byte)0);
        /// <summary>
        /// Pit limiter speed is multiplied by 3.6, converting the metres-per-second field to km/h,
        /// so 22.5 becomes 81. An absent field stays null through the nullable multiplication.
        /// </summary>
        [DynamicSupport(StandardFieldType.PitLimiterSpeedMs)]
        protected override double? GD_PitLimiterSpeed() => NewData.Raw.GetValueOrNull<float>(StandardFieldType.PitLimiterSpeedMs) * 3.6;
    }
}
