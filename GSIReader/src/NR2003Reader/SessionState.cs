/*
 * Enumerations for session kind, session progress, flag state, standings filters and the reasons a
 * car is out.
 */
namespace NR2003Reader
{
    /// <summary>
    /// Values count up from zero in order, so kSessionTypeInvalid is 0 and kSessionTypeRace is 5;
    /// inserting a member shifts every later number.
    /// </summary>
    public enum eSessionType
    {
        kSessionTypeInvalid,
        kSessionTypeTesting,            // kSessionTypePractice with hud.showTiming == false && carBoss.setupOptions != kValueSetupUseBase
        kSessionTypePractice,
        kSessionTypeQualifyLone,        // kSessionTypeQualify
        kSessionTypeQualifyOpen,
        kSessionTypeRace
    }
    /// <summary>
    /// Zero is kSessionStateInvalid, so a default value reads as invalid.
    /// </summary>
    public enum eSessionState
    {
        kSessionStateInvalid,
        kSessionStateGetInCar,
        kSessionStateWarmup,
        kSessionStateParadeLaps,
        kSessionStateRacing,
        kSessionStateCheckered,
        kSessionStateCoolDown
    }
    public enum eSessionFlag
    {
        kFlagGreen,
        kFlagYellow,
        kFlagRed
    }
    /// <summary>
    /// Unlike the sequential enums, these are separate bits and can be combined: official race-only
    /// standings give 0x0003.
    /// </summary>
    public enum eStandingsFlags
    {
        kStandingsOfficial = 0x0001,
        kStandingsForRace = 0x0002,     // only return cars that are competing in the race
    }
    /// <summary>
    /// Zero means the car is not out; every other value names a cause, ending with
    /// kReasonOutEjected at 32.
    /// </summary>
    public enum eReasonsOut
    {
        kReasonOutNotOut,
        kReasonOutBrakeFailure,
        kReasonOutCoolantLeak,
        kReasonOutRadiatorLeak,
        kReasonOutEngineFailure,
        kReasonOutEngineHeader,
        kReasonOutEngineValve,
        kReasonOutEnginePiston,
        kReasonOutEngineGearbox,
        kReasonOutEngineClutch,
        kReasonOutEngineCamShaft,
        kReasonOutEngineIgnition,
        kReasonOutEngineFire,
        kReasonOutEngineElectrical,
        kReasonOutFuelLeak,
        kReasonOutFuelInjector,
        kReasonOutFuelPump,
        kReasonOutFuelLine,
        kReasonOutOilLeak,
        kReasonOutOilLine,
        kReasonOutOilPump,
        kReasonOutOilPressure,
        kReasonOutSuspensionFailure,
        kReasonOutTirePuncture,
        kReasonOutTireProblem,
        kReasonOutWheelProblem,
        kReasonOutAccident,
        kReasonOutRetired,
        kReasonOutDisqualified,
        kReasonOutNoFuel,
        kReasonOutBrakeLine,
        kReasonOutLostConnection,
        kReasonOutEjected,
    }
}
