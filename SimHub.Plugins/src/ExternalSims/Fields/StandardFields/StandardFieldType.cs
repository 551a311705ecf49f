/*
 * Catalogues the standard telemetry channels an external sim can supply. Each StandardFieldType
 * member carries an attribute that fixes how it is sent: either a NumericFieldFormat with a
 * BinaryDataType, or a StringFieldFormat with a width. The attribute also holds a display label
 * and a description of units, range and sign convention. Every member has an explicit integer, so
 * moving or renaming a member leaves its number unchanged. TyreContactSurface names the bits
 * carried by the four UInt16 tyre contact surface channels, so a reading can be cast to it and
 * tested bit by bit.
 */
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Linq;
using WelraLix;

namespace SimHub.Plugins.ExternalSims.Fields.StandardFields
{
    /// <summary>
    /// Members are grouped by topic rather than by type: orientation and rates, local motion, world
    /// position, identity strings, engine and inputs, lap timing, temperatures, per-wheel data and
    /// flags. Only the hand-set numbers identify a member, not its place in the list.
    /// </summary>
    public enum StandardFieldType
    {
        /// <summary>
        /// Heading and position share one frame. At yaw 90 the nose points east, so driving forward
        /// must raise VehiclePositionEast while VehiclePositionNorth stays put. At yaw 0 only the
        /// north value grows.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Yaw (degrees)", "Vehicle heading relative to the world frame. 0 = north, positive clockwise (90 = east). Must align with VehiclePositionNorth/East")]
        YawDegrees=0,

        /// <summary>
        /// The sign follows the driver's view: when hard braking dips the nose, pitch reads
        /// positive.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Pitch (degrees)", "Vehicle pitch angle. Positive when the nose moves downward (driver perspective)")]
        PitchDegrees=1,

        /// <summary>
        /// A car leaning onto its right-hand wheels reports positive roll, and
        /// RollRateDegreesPerSecond uses the same sign.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Roll (degrees)", "Vehicle roll angle. Positive when the vehicle tilts to the right (driver perspective)")]
        RollDegrees=2,

        /// <summary>
        /// Compute the rate from the unwrapped angle. Turning right from 359 to 1 degree in 0.1 s
        /// must give +20 deg/s, whereas a plain difference of the wrapped values would give -3580
        /// deg/s.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Yaw rate (degrees/s)", "Rate of change of vehicle heading. Positive for clockwise rotation (turning right). Must be continuous and not affected by angle wrapping")]
        YawRateDegreesPerSecond=3,

        /// <summary>
        /// Same sign as PitchDegrees, so this is the time derivative of that angle.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Pitch rate (degrees/s)", "Rate of change of vehicle pitch. Positive when the nose moves downward")]
        PitchRateDegreesPerSecond=4,

        /// <summary>
        /// Same sign as RollDegrees: tilting further right gives a positive rate.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Roll rate (degrees/s)", "Rate of change of vehicle roll. Positive when the vehicle tilts to the right (driver perspective)")]
        RollRateDegreesPerSecond=5,

        /// <summary>
        /// The three acceleration channels use the car's own axes, not world axes, so hard braking
        /// gives a negative surge whatever the heading.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Local surge acceleration (m/s²)", "Relative to vehicle local orientation. Positive is acceleration, negative deceleration")]
        LocalSurgeMs2=6,

        /// <summary>
        /// Positive sway points to the driver's right in the car frame.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Local sway acceleration (m/s²)", "Relative to vehicle local orientation. Positive is an acceleration to the right, negative to the left")]
        LocalSwayMs2=7,

        /// <summary>
        /// Gravity is excluded, so a car at rest on level ground reads 0 here rather than about
        /// 9.81 m/s².
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Local heave acceleration (m/s²)", "Relative to vehicle local orientation. Positive is an up acceleration, negative down, do not include gravity")]
        LocalHeaveMs2=8,

        /// <summary>
        /// Local velocities use the same car frame as the accelerations. A car driving straight
        /// ahead at 20 m/s reads 20 forward, and 0 lateral and up.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Local forward velocity (m/s)", "Relative to vehicle local orientation. Positive is forward")]
        LocalVelocityForwardMps=9,

        /// <summary>
        /// Sliding sideways to the right at 3 m/s gives +3 here, whatever the heading.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Local lateral velocity (m/s)", "Relative to vehicle local orientation. Positive is right")]
        LocalVelocityLateralMps=10,

        [NumericFieldFormat(BinaryDataType.Float32, "Local up velocity (m/s)", "Relative to vehicle local orientation. Positive is up")]
        LocalVelocityUpMps=11,

        /// <summary>
        /// World positions are Double, unlike the Float32 motion channels. About 10 km from the
        /// origin a Float32 can only step by 2^-10 m, roughly 1 mm, while a Double steps far more
        /// finely.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Vehicle position north (m)", "World position along north-south axis (positive toward north)")]
        VehiclePositionNorth=12,

        /// <summary>
        /// East axis of the same world frame in which YawDegrees is measured.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Vehicle position east (m)", "World position along east-west axis (positive toward east)")]
        VehiclePositionEast=13,

        /// <summary>
        /// Positive upward; it matches the sign of LocalVelocityUpMps only while the car is level.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Vehicle position up (m)", "World vertical position (positive upward)")]
        VehiclePositionUp=14,

        /// <summary>
        /// Byte flag: 1 while on the ground, 0 while airborne.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Flight is on ground flag", "Flight is on ground (0 flying, 1 on ground)")]
        FlightIsOnGround=15,

        /// <summary>
        /// Displayed speed, which can differ from GroundSpeedKmh. With the wheels spinning in place
        /// it can read above zero while ground speed stays at 0.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Vehicle speed (km/h)", "Vehicle speed in km/h (as reported by the HUD including wheels spin etc ...)")]
        SpeedKmh=16,

        /// <summary>
        /// Speed over the ground taken from physics, so wheel spin does not raise it.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Ground speed (km/h)", "Ground speed derived from physics (Real ground velocity)")]
        GroundSpeedKmh=17,

        /// <summary>
        /// String channels carry UTF-8 text with the width given in the attribute, 256 here. This
        /// name may be localized because VehicleId can supply the stable key.
        /// </summary>
        [StringFieldFormat(256, "Vehicle name (UTF8)", "Display name of the active vehicle, can be localized if Vehicle Id is provided")]
        VehicleName=18,

        /// <summary>
        /// Stable key for the vehicle. When it is unspecified the vehicle name stands in, so a
        /// localized name would then change the key between languages.
        /// </summary>
        [StringFieldFormat(128, "Vehicle id (UTF8)", "Unique ID of the active vehicle, stable independently of localization, can be a file name as long as stable and unique, if unspecified vehicle name will be used")]
        VehicleId=19,

        /// <summary>
        /// Same name and id pairing as the vehicle channels, applied to the track or world.
        /// </summary>
        [StringFieldFormat(256, "Environment name (UTF8)", "Display name of the active track/world, can be localized if Environment Id is provided")]
        EnvironmentName=20,

        /// <summary>
        /// When unspecified, EnvironmentName is used in its place.
        /// </summary>
        [StringFieldFormat(128, "Environment id (UTF8)", "Unique ID of the active active track/world,stable independently of localization, can be a file name as long as stable and unique, if unspecified Environment Name will be used")]
        EnvironmentId=21,

        /// <summary>
        /// The unit is m/s, unlike the km/h speed channels, so an 80 km/h limit is sent as about
        /// 22.22.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Pit limiter speed", "Current pit limiter speed (m/s)")]
        PitLimiterSpeedMs=22,

        /// <summary>
        /// Ignition and engine running are separate flags, so ignition can be 1 while EngineStarted
        /// is still 0.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Engine Ignition on flag", "Engine ignition status flag (0 off, 1 on)")]
        EngineIgnitionOn=23,

        [NumericFieldFormat(BinaryDataType.Byte, "Engine started", "Engine is started status flag (0 off, 1 on)")]
        EngineStarted=24,

        /// <summary>
        /// EngineMaxRpm and EngineShiftRpm share this Float32 scale, so ratios can be formed
        /// directly: 6500 / 8000 = 0.8125.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Engine RPM", "Current engine revolutions per minute")]
        EngineRpm=25,

        [NumericFieldFormat(BinaryDataType.Float32, "Max RPM", "Maximum engine RPM")]
        EngineMaxRpm=26,

        /// <summary>
        /// Because the value may change per gear, it must go out in the same update as Gear.
        /// Otherwise a reading could pair the new gear with the old gear's shift point.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Optimal shift RPM", "Optimal shift RPM (Redline), can be for the currnent gear (Must be updated at the same time as the current gear)")]
        EngineShiftRpm=27,

        [NumericFieldFormat(BinaryDataType.Float32, "Engine torque (Nm)", "Engine torque value")]
        EngineTorqueNm=28,

        /// <summary>
        /// Turbo pressures are in Bar, while the oil and tyre pressures further down use PSI.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Turbo pressure (Bar)", "Current turbo pressure")]
        TurboPressureBar=29,

        [NumericFieldFormat(BinaryDataType.Float32, "Max turbo pressure (Bar)", "Maximum turbo pressure")]
        TurboMaxPressureBar=30,

        /// <summary>
        /// Pedal inputs are normalized from 0 to 1, so a half-pressed throttle is 0.5, not 50.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Throttle input", "Throttle pedal position (0-1)")]
        Throttle=31,

        [NumericFieldFormat(BinaryDataType.Float32, "Brake input", "Brake pedal position (0-1)")]
        Brake=32,

        [NumericFieldFormat(BinaryDataType.Float32, "Clutch input", "Clutch pedal position (0-1)")]
        Clutch=33,

        [NumericFieldFormat(BinaryDataType.Float32, "Handbrake input", "Handbrake position (0-1)")]
        Handbrake=34,

        /// <summary>
        /// On the same 0 to 1 scale as the pedals, with 1 meaning full front bias.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Brake bias", "Brake bias (0-1, 1 = front bias)")]
        BrakeBias=35,

        /// <summary>
        /// Whole-number map or mode index, Int32.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Int32, "Engine map", "Current engine map / mode")]
        EngineMap=36,

        /// <summary>
        /// Track length in meters, as Double.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Track length (meters)", "Total track length in meters")]
        TrackLength=37,

        /// <summary>
        /// Gear is text, not a number, so reverse and neutral fit: send R, N, or 1, 2 and up,
        /// within a width of 8.
        /// </summary>
        [StringFieldFormat(8, "Gear", "Current gear as text (R,N,1..N)")]
        Gear=38,

        /// <summary>
        /// Int32 count. Comparing it with Gear first needs the gear text parsed to a number.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Int32, "Max gears", "Maximum number of gears")]
        MaxGears=39,

        /// <summary>
        /// Byte flag that is 1 while the gear is misengaged and grinding.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Gear grinding", "Gear is misengaged and currently grinding")]
        GearGrinding=40,

        /// <summary>
        /// Five generic damage slots whose scale is either 0 to 1 or defined by the game, so
        /// consumers cannot assume one range across games.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Car damage 1", "Generic damage channel 1 (0-1 or game-defined)")]
        CarDamage1=41,

        [NumericFieldFormat(BinaryDataType.Float32, "Car damage 2", "Generic damage channel 2 (0-1 or game-defined)")]
        CarDamage2=42,

        [NumericFieldFormat(BinaryDataType.Float32, "Car damage 3", "Generic damage channel 3 (0-1 or game-defined)")]
        CarDamage3=43,

        [NumericFieldFormat(BinaryDataType.Float32, "Car damage 4", "Generic damage channel 4 (0-1 or game-defined)")]
        CarDamage4=44,

        [NumericFieldFormat(BinaryDataType.Float32, "Car damage 5", "Generic damage channel 5 (0-1 or game-defined)")]
        CarDamage5=45,

        /// <summary>
        /// Rises from 0 at the start/finish line to 1 at lap completion along a continuous
        /// reference path. On a non-looping track, 1 must be emitted once when the path is
        /// finished.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Track progression (0–1)", "Normalized vehicle progression along the track reference path from 0(start / finish line) to 1(lap completion).The reference path must be a continuous lap - aligned spline(ideal racing line or AI path).For non - looping tracks, a value of 1 must be emitted once the path is completed.")]
        TrackProgression=46,

        /// <summary>
        /// Free-text session name with a width of 64, such as Practice, Qualifying or Race.
        /// </summary>
        [StringFieldFormat(64, "Session type", "Session type name (Practice, Qualifying, Race...)")]
        SessionType=47,

        /// <summary>
        /// Remaining session time in seconds, as Double.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Session time left (seconds)", "Remaining session time")]
        SessionTimeLeft=48,

        /// <summary>
        /// UInt32 starting at 0, so it reads 0 during the first lap and becomes 1 when that lap is
        /// completed.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.UInt32, "Completed laps", "Number of completed laps (Starting at 0)")]
        CompletedLaps=49,

        /// <summary>
        /// Signed so that it can hold -1 when a lap total does not apply.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Int32, "Total laps", "Total number of laps in session, -1 if not applicable")]
        TotalLaps=50,

        /// <summary>
        /// Counts from 1, so the leader reads 1.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Int32, "Race position", "Current race position (1 to number of opponents)")]
        RacePosition=51,

        [NumericFieldFormat(BinaryDataType.Double, "Current lap time", "Current lap time in seconds")]
        CurrentLapTime=52,

        /// <summary>
        /// Must change in the same update as CompletedLaps. When laps go from 3 to 4, this must
        /// already hold lap 4's time, or a reader sees the new count with the old time.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Last lap time", "Last completed lap time in seconds (must be updated at the same time as completed laps")]
        LastLapTimeSeconds=53,

        /// <summary>
        /// Same update rule as the last lap time: a best set on the lap just completed must appear
        /// alongside the incremented lap count.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Best lap time", "Best lap time in session in seconds (must be updated at the same time as completed laps")]
        BestLapTimeSeconds=54,

        /// <summary>
        /// UInt16 counting from 1, so the first sector reads 1, not 0.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.UInt16, "Active sector", "Active sector number starting from 1 (1,2 ... 3)")]
        CurrentSector=55,

        /// <summary>
        /// Only sectors 1 and 2 have time channels in this enum.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Sector 1 time", "Sector 1 time in seconds")]
        Sector1Time=56,

        [NumericFieldFormat(BinaryDataType.Double, "Sector 2 time", "Sector 2 time in seconds")]
        Sector2Time=57,

        /// <summary>
        /// Best across all sessions for this vehicle and track pair, under the same update rule
        /// tied to CompletedLaps.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "All time best lap time", "Best lap time ever for the player for this vehicle/track combination (must be updated at the same time as completed laps")]
        AllTimeBestLapTimeSeconds=58,

        /// <summary>
        /// Delta in seconds to the all-time best; DeltaToSessionBest measures against the session
        /// best instead.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Double, "Delta to all-time best (seconds)", "Time difference to personal best lap")]
        DeltaToAllTimeBest=59,

        [NumericFieldFormat(BinaryDataType.Double, "Delta to session best (seconds)", "Time difference to best lap in session")]
        DeltaToSessionBest=60,

        /// <summary>
        /// Fuel in liters, so Fuel / MaxFuel gives the tank fraction, for example 30 / 60 = 0.5.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Fuel level", "Remaining fuel amount (Liters)")]
        Fuel=61,

        [NumericFieldFormat(BinaryDataType.Float32, "Max fuel", "Maximum fuel capacity (Liters)")]
        MaxFuel=62,

        /// <summary>
        /// All temperature channels are Float32 in °C, covering fluids, air, road and brakes.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Oil temperature", "Engine oil temperature (°C)")]
        OilTemperature=63,

        [NumericFieldFormat(BinaryDataType.Float32, "Water temperature", "Engine coolant temperature (°C)")]
        WaterTemperature=64,

        [NumericFieldFormat(BinaryDataType.Float32, "Air temperature", "Ambient air temperature (°C)")]
        AirTemperatureDegreesC=65,

        [NumericFieldFormat(BinaryDataType.Float32, "Road temperature", "Track surface temperature (°C)")]
        RoadTemperatureDegreesC=66,

        /// <summary>
        /// Brake temperatures run FL, FR, RL, RR, the same order every per-wheel group below
        /// follows.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Front left brake temperature", "Front left brake temperature temperature (°C)")]
        BrakeTemperatureFrontLeftDegreesC=67,

        [NumericFieldFormat(BinaryDataType.Float32, "Front right brake temperature", "Front right brake temperature temperature (°C)")]
        BrakeTemperatureFrontRightDegreesC=68,

        [NumericFieldFormat(BinaryDataType.Float32, "Rear left brake temperature", "Rear left brake temperature temperature (°C)")]
        BrakeTemperatureRearLeftDegreesC=69,

        [NumericFieldFormat(BinaryDataType.Float32, "Rear right brake temperature", "Rear right brake temperature temperature (°C)")]
        BrakeTemperatureRearRightDegreesC=70,

        /// <summary>
        /// Slip runs from 0 for no slip to 1 for complete slip.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Wheel slip ratio FL", "Front left wheel slip (0, no slip - 1 complete slip)")]
        WheelSlipFrontLeft=71,

        [NumericFieldFormat(BinaryDataType.Float32, "Wheel slip ratio FR", "Front right wheel slip (0, no slip - 1 complete slip)")]
        WheelSlipFrontRight=72,

        [NumericFieldFormat(BinaryDataType.Float32, "Wheel slip ratio RL", "Rear left wheel slip (0, no slip - 1 complete slip)")]
        WheelSlipRearLeft=73,

        [NumericFieldFormat(BinaryDataType.Float32, "Wheel slip ratio RR", "Rear right wheel slip (0, no slip - 1 complete slip)")]
        WheelSlipRearRight=74,

        /// <summary>
        /// Suspension velocity per wheel, in m/s.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Suspension Velocity FL (m/s)", "Front left Suspension Velocity")]
        SuspensionVelocityFrontLeftMps=75,

        [NumericFieldFormat(BinaryDataType.Float32, "Suspension Velocity FR (m/s)", "Front right Suspension Velocity")]
        SuspensionVelocityFrontRightMps=76,

        [NumericFieldFormat(BinaryDataType.Float32, "Suspension Velocity RL (m/s)", "Rear left Suspension Velocity")]
        SuspensionVelocityRearLeftMps=77,

        [NumericFieldFormat(BinaryDataType.Float32, "Suspension Velocity RR (m/s)", "Rear right Suspension Velocity")]
        SuspensionVelocityRearRightMps=78,

        /// <summary>
        /// Dirt level per wheel on a 0 to 1 scale.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Tyre dirt FL", "Front left tyre dirt level (0-1)")]
        TyreDirtFrontLeft=79,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre dirt FR", "Front right tyre dirt level (0-1)")]
        TyreDirtFrontRight=80,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre dirt RL", "Rear left tyre dirt level (0-1)")]
        TyreDirtRearLeft=81,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre dirt RR", "Rear right tyre dirt level (0-1)")]
        TyreDirtRearRight=82,

        /// <summary>
        /// UInt16 bit field whose bits match TyreContactSurface. A tyre touching both a rumble
        /// strip and grass reads 2 | 4 = 6, and 0 means no contact.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.UInt16, "Tyre contact surface FL", "Front left tyre contact surface; 0 no contact, 1 : primary surface (usually typical track surface where no rumble is trigerred), 2 : Rumble strips, 4 : grass, 8 : Gravel")]
        TyreContactSurfaceFrontLeft= 83,

        [NumericFieldFormat(BinaryDataType.UInt16, "Tyre contact surface FR", "Front right tyre contact surface; 0 no contact, 1 : primary surface (usually typical track surface where no rumble is trigerred), 2 : Rumble strips, 4 : grass, 8 : Gravel")]
        TyreContactSurfaceFrontRight = 84,

        [NumericFieldFormat(BinaryDataType.UInt16, "Tyre contact surface RL", "Rear left tyre contact surface; 0 no contact, 1 : primary surface (usually typical track surface where no rumble is trigerred), 2 : Rumble strips, 4 : grass, 8 : Gravel")]
        TyreContactSurfaceRearLeft = 85,

        [NumericFieldFormat(BinaryDataType.UInt16, "Tyre contact surface RR", "Rear right tyre contact surface; 0 no contact, 1 : primary surface (usually typical track surface where no rumble is trigerred), 2 : Rumble strips, 4 : grass, 8 : Gravel")]
        TyreContactSurfaceRearRight=86,

        /// <summary>
        /// Indicators and push-to-pass are Byte flags holding 0 or 1.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Turn indicator left", "Left turn indicator active (0 or 1)")]
        TurnIndicatorLeft=87,

        [NumericFieldFormat(BinaryDataType.Byte, "Turn indicator right", "Right turn indicator active (0 or 1)")]
        TurnIndicatorRight=88,

        [NumericFieldFormat(BinaryDataType.Byte, "Push to pass active flag", "Push-to-pass system active (0 or 1)")]
        PushToPassActive=89,

        /// <summary>
        /// Oil pressure is in PSI, unlike the Bar turbo channels: 2 bar is about 29 PSI.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Oil pressure (PSI)", "Engine oil pressure")]
        OilPressure=90,

        /// <summary>
        /// Tyre pressures are in PSI too, so a 1.8 bar tyre reads about 26.1.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Tyre pressure FL (PSI)", "Front left tyre pressure")]
        TyrePressureFrontLeft=91,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre pressure FR (PSI)", "Front right tyre pressure")]
        TyrePressureFrontRight=92,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre pressure RL (PSI)", "Rear left tyre pressure")]
        TyrePressureRearLeft=93,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre pressure RR (PSI)", "Rear right tyre pressure")]
        TyrePressureRearRight=94,

        /// <summary>
        /// One overall temperature per tyre; the inner, middle and outer channels that follow give
        /// the spread across each tread.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FL (°C)", "Global Front left tyre temperature")]
        TyreTemperatureFrontLeft = 95,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FR (°C)", "Global Front right tyre temperature")]
        TyreTemperatureFrontRight = 96,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RL (°C)", "Global Rear left tyre temperature")]
        TyreTemperatureRearLeft = 97,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RR (°C)", "Global rear right tyre temperature")]
        TyreTemperatureRearRight = 98,

        /// <summary>
        /// Zone temperatures run inner, middle, outer for each wheel in turn, so each wheel takes
        /// three consecutive numbers: FL 99 to 101, FR 102 to 104, RL 105 to 107 and RR 108 to 110.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FL inner (°C)", "Front left inner tyre temperature")]
        TyreTemperatureFrontLeftInner = 99,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FL middle (°C)", "Front left middle tyre temperature")]
        TyreTemperatureFrontLeftMiddle = 100,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FL outer (°C)", "Front left outer tyre temperature")]
        TyreTemperatureFrontLeftOuter = 101,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FR inner (°C)", "Front right inner tyre temperature")]
        TyreTemperatureFrontRightInner = 102,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FR middle (°C)", "Front right middle tyre temperature")]
        TyreTemperatureFrontRightMiddle = 103,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature FR outer (°C)", "Front right outer tyre temperature")]
        TyreTemperatureFrontRightOuter = 104,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RL inner (°C)", "Rear left inner tyre temperature")]
        TyreTemperatureRearLeftInner = 105,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RL middle (°C)", "Rear left middle tyre temperature")]
        TyreTemperatureRearLeftMiddle = 106,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RL outer (°C)", "Rear left outer tyre temperature")]
        TyreTemperatureRearLeftOuter = 107,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RR inner (°C)", "Rear right inner tyre temperature")]
        TyreTemperatureRearRightInner = 108,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RR middle (°C)", "Rear right middle tyre temperature")]
        TyreTemperatureRearRightMiddle = 109,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre temperature RR outer (°C)", "Rear right outer tyre temperature")]
        TyreTemperatureRearRightOuter = 110,

        /// <summary>
        /// Wear counts down from 100 for a new tyre to 0 for a destroyed one, so a tyre that has
        /// used a quarter of its life reads 75.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Tyre wear FL (%)", "Front left tyre wear (100% is brand new, 0% destroyed)")]
        TyreWearFrontLeft=111,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre wear FR (%)", "Front right tyre wear (100% is brand new, 0% destroyed)")]
        TyreWearFrontRight=112,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre wear RL (%)", "Rear left tyre wear (100% is brand new, 0% destroyed)")]
        TyreWearRearLeft=113,

        [NumericFieldFormat(BinaryDataType.Float32, "Tyre wear RR (%)", "Rear right tyre wear (100% is brand new, 0% destroyed)")]
        TyreWearRearRight=114,

        /// <summary>
        /// The active flag says the aid is intervening now, while the UInt16 setting channel beside
        /// it holds the chosen level.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "ABS active flag", "ABS system currently active (0 or 1)")]
        AbsActive=115,

        [NumericFieldFormat(BinaryDataType.UInt16, "ABS level setting value", "ABS level setting value (In car or assists setting)")]
        AbsSettingLevel=116,

        [NumericFieldFormat(BinaryDataType.Byte, "Traction control active flag", "TC currently active (0 or 1)")]
        TcActive=117,

        [NumericFieldFormat(BinaryDataType.UInt16, "Traction level setting value", "TC level setting  (In car or assists setting)")]
        TcSettingLevel=118,

        /// <summary>
        /// Availability and enablement are separate, so DRS can be available (1) while not yet
        /// enabled (0).
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "DRS available flag", "DRS system available (0 or 1)")]
        DrsAvailable=119,

        [NumericFieldFormat(BinaryDataType.Byte, "DRS enabled flag", "DRS currently enabled (0 or 1)")]
        DrsEnabled=120,

        /// <summary>
        /// PitLimiterOn is 1 whenever the limiter is switched on, but PitLimiterActive is 1 only
        /// while it is actually capping speed, so On 1 with Active 0 is a valid pair.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Pit limiter enabled flag", "Pit limiter is enabled status (0 or 1)")]
        PitLimiterOn=121,

        [NumericFieldFormat(BinaryDataType.Byte, "Pit limiter active flag", "Pit limiter is currently limiting speed status (0 or 1)")]
        PitLimiterActive=122,

        /// <summary>
        /// Being in the pit lane covers driving through it; IsInPit is only for being stopped in
        /// the pit.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Car in pit lane flag", "Car is in pit lane (0 or 1)")]
        IsInPitLane=123,

        [NumericFieldFormat(BinaryDataType.Byte, "Car in pit flag", "Car is stopped in pit (0 or 1)")]
        IsInPit=124,

        /// <summary>
        /// Each flag is its own Byte channel, so several can be active at once, such as yellow and
        /// blue.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Yellow flag", "Yellow flag active")]
        FlagYellow=125,

        [NumericFieldFormat(BinaryDataType.Byte, "Blue flag", "Blue flag active")]
        FlagBlue=126,

        [NumericFieldFormat(BinaryDataType.Byte, "Black flag", "Black flag active")]
        FlagBlack=127,

        [NumericFieldFormat(BinaryDataType.Byte, "White flag", "White flag active")]
        FlagWhite=128,

        [NumericFieldFormat(BinaryDataType.Byte, "Green flag", "Green flag active")]
        FlagGreen=129,

        [NumericFieldFormat(BinaryDataType.Byte, "Orange flag", "Orange flag active")]
        FlagOrange=130,

        /// <summary>
        /// Lock runs from 0 (rolling) to 1 (locked wheel).
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Wheel lock FL", "Front left wheel lock (0, rolling - 1 locked)")]
        WheelLockFrontLeft=131,

        /// <summary>
        /// Front right counterpart of the wheel lock channel above, on the same scale.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Float32, "Wheel lock FR", "Front right wheel lock (0, rolling - 1 locked)")]
        WheelLockFrontRight=132,

        [NumericFieldFormat(BinaryDataType.Float32, "Wheel lock RL", "Rear left wheel lock (0, rolling - 1 locked)")]
        WheelLockRearLeft=133,

        [NumericFieldFormat(BinaryDataType.Float32, "Wheel lock RR", "Rear right wheel lock (0, rolling - 1 locked)")]
        WheelLockRearRight=134,

        /// <summary>
        /// Checkered flag as a Byte, like the other flag channels.
        /// </summary>
        [NumericFieldFormat(BinaryDataType.Byte, "Checkered flag", "Checkered flag active")]
        FlagCheckered = 131,
    }

    
    /// <summary>
    /// Bit values for the tyre contact surface channels. The ushort base matches their UInt16 type,
    /// so a reading casts without narrowing.
    /// </summary>
    [Flags]
    public enum TyreContactSurface : ushort
    {
        /// <summary>
        /// None is 0, so HasFlag(TyreContactSurface.None) is true for every value; compare with ==
        /// None to detect no contact.
        /// </summary>
        None = 0x00, //0
        /// <summary>
        /// The ordinary track surface, where no rumble is triggered.
        /// </summary>
        Primary = 0x01, //1
        RumbleStrips = 0x02, //2
        Grass = 0x04, //4
        Gravel = 0x08 //8
    }
}
