namespace SimHubFS.DataDefinition
{
    /// <summary>
    /// The simulation variables the helper requests from the simulator, under the names and units
    /// it asks for them.
    /// </summary>
    public class FSStatus
    {
        /// <summary>
        /// Text values take no unit, hence null; STRING256 fills a fixed 256-character field.
        /// </summary>
        [SimVarDescription("TITLE", null, SIMCONNECT_DATATYPE.STRING256)]
        public string Title { get; set; }

        /// <summary>
        /// Each attribute's datatype goes with its property type: INT32 with int or bool, FLOAT64
        /// with double, FLOAT32 with float.
        /// </summary>
        [SimVarDescription("CAMERA STATE", "number", SIMCONNECT_DATATYPE.INT32)]
        public int CameraState { get; set; }

        [SimVarDescription("AIRSPEED TRUE", "knots", SIMCONNECT_DATATYPE.FLOAT64)]
        public double AirSpeedTrue { get; set; }

        [SimVarDescription("PLANE LATITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64)]
        public double PlaneLatitude { get; set; }

        [SimVarDescription("PLANE LONGITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64)]
        public double PlaneLongitude { get; set; }

        [SimVarDescription("PLANE ALTITUDE", "feet", SIMCONNECT_DATATYPE.FLOAT64)]
        public double PlaneAltitude { get; set; }

        /// <summary>
        /// The name says degrees but the unit asked for is radians, so the value arrives in
        /// radians; the same holds for bank.
        /// </summary>
        [SimVarDescription("PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64)]
        public double PlanePitchDegrees { get; set; }

        [SimVarDescription("PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64)]
        public double PlaneBankDegrees { get; set; }

        [SimVarDescription("PLANE HEADING DEGREES TRUE", "degrees", SIMCONNECT_DATATYPE.FLOAT64)]
        public double PlaneHeadingDegreesTrue { get; set; }

        /// <summary>
        /// Accelerations come in feet per second squared, while the body velocities below come in
        /// meters per second.
        /// </summary>
        [SimVarDescription("ACCELERATION BODY X", "feet per second squared", SIMCONNECT_DATATYPE.FLOAT64)]
        public double AccelerationBodyX { get; set; }

        [SimVarDescription("ACCELERATION BODY Y", "feet per second squared", SIMCONNECT_DATATYPE.FLOAT64)]
        public double AccelerationBodyY { get; set; }

        [SimVarDescription("ACCELERATION BODY Z", "feet per second squared", SIMCONNECT_DATATYPE.FLOAT64)]
        public double AccelerationBodyZ { get; set; }

        [SimVarDescription("VELOCITY BODY X", "meters per second", SIMCONNECT_DATATYPE.FLOAT64)]
        public double VelocityBodyX { get; set; }

        [SimVarDescription("VELOCITY BODY Y", "meters per second", SIMCONNECT_DATATYPE.FLOAT64)]
        public double VelocityBodyY { get; set; }

        [SimVarDescription("VELOCITY BODY Z", "meters per second", SIMCONNECT_DATATYPE.FLOAT64)]
        public double VelocityBodyZ { get; set; }

        /// <summary>
        /// Rotation rates are asked for in degrees per second, not the radians used for pitch and
        /// bank.
        /// </summary>
        [SimVarDescription("ROTATION VELOCITY BODY X", "degrees per second", SIMCONNECT_DATATYPE.FLOAT64)]
        public double RotationVelocityBodyX { get; set; }

        [SimVarDescription("ROTATION VELOCITY BODY Y", "degrees per second", SIMCONNECT_DATATYPE.FLOAT64)]
        public double RotationVelocityBodyY { get; set; }

        [SimVarDescription("ROTATION VELOCITY BODY Z", "degrees per second", SIMCONNECT_DATATYPE.FLOAT64)]
        public double RotationVelocityBodyZ { get; set; }

        /// <summary>
        /// A count, but requested as FLOAT64, so it arrives as a double.
        /// </summary>
        [SimVarDescription("NUMBER OF ENGINES", "number", SIMCONNECT_DATATYPE.FLOAT64)]
        public double NumberOfEngines { get; set; }

        [SimVarDescription("GENERAL ENG RPM:1", "rpm", SIMCONNECT_DATATYPE.FLOAT64)]
        public double GeneralEngRPM1 { get; set; }

        [SimVarDescription("GENERAL ENG RPM:2", "rpm", SIMCONNECT_DATATYPE.FLOAT64)]
        public double GeneralEngRPM2 { get; set; }

        [SimVarDescription("GENERAL ENG RPM:3", "rpm", SIMCONNECT_DATATYPE.FLOAT64)]
        public double GeneralEngRPM3 { get; set; }

        [SimVarDescription("GENERAL ENG RPM:4", "rpm", SIMCONNECT_DATATYPE.FLOAT64)]
        public double GeneralEngRPM4 { get; set; }

        [SimVarDescription("MAX RATED ENGINE RPM", "rpm", SIMCONNECT_DATATYPE.FLOAT64)]
        public double MaxRatedEngineRPM { get; set; }

        /// <summary>
        /// The simulator sends an INT32 here, held in a bool property.
        /// </summary>
        [SimVarDescription("SIM ON GROUND", "bool", SIMCONNECT_DATATYPE.INT32)]
        public bool IsOnGround { get; set; }

        /// <summary>
        /// The ":n" suffix picks the gear index; index 0 has no number in its property name.
        /// </summary>
        [SimVarDescription("GEAR IS ON GROUND:0", "bool", SIMCONNECT_DATATYPE.INT32)]
        public bool GearIsOnGround { get; set; }

        [SimVarDescription("GEAR IS ON GROUND:1", "bool", SIMCONNECT_DATATYPE.INT32)]
        public bool GearIsOnGround1 { get; set; }

        [SimVarDescription("GEAR IS ON GROUND:2", "bool", SIMCONNECT_DATATYPE.INT32)]
        public bool GearIsOnGround2 { get; set; }

        [SimVarDescription("GEAR IS ON GROUND:3", "bool", SIMCONNECT_DATATYPE.INT32)]
        public bool GearIsOnGround3 { get; set; }

        /// <summary>
        /// "percent over 100" gives 0 to 1 rather than 0 to 100.
        /// </summary>
        [SimVarDescription("GEAR ANIMATION POSITION:0", "percent over 100", SIMCONNECT_DATATYPE.FLOAT32)]
        public float GearAnimationPosition { get; set; }

        [SimVarDescription("GEAR ANIMATION POSITION:1", "percent over 100", SIMCONNECT_DATATYPE.FLOAT32)]
        public float GearAnimationPosition1 { get; set; }

        [SimVarDescription("GEAR ANIMATION POSITION:2", "percent over 100", SIMCONNECT_DATATYPE.FLOAT32)]
        public float GearAnimationPosition2 { get; set; }
    }
}
