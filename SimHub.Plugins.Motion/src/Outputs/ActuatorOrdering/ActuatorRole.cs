/*
 * Lists the roles an output channel can be given and attaches metadata to each role through
 * attributes: a sort key, a ComponentGroup, whether it can be assigned, the meaning of positive
 * travel, direction sensitivity, a default park position, a localization key with fallback text,
 * and a short label. The integer value of a role and its DisplayOrder are independent, so sorting
 * by value and sorting by DisplayOrder give different sequences. For example, SurgeAxisSecondary
 * has the value 10 but a DisplayOrder of 51, which places it right after SurgeAxis. The test roles
 * and the two raw slot bases near the end carry fewer attributes than the physical roles.
 */
using System;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    /// <summary>
    /// Values are explicit and not contiguous: 12 and 18 to 20 are not used, for example. A stored
    /// number must therefore be matched to a member exactly, not treated as a position in this
    /// list.
    /// </summary>
    public enum ActuatorRole
    {
        /// <summary>
        /// None is the zero value, so a default-initialised ActuatorRole is None. It still carries
        /// CanBeAssigned and a park position of -1 like the lift roles, but it has no
        /// DirectionVerb.
        /// </summary>
        [DisplayOrder(0)]
        [AggregationGroup(ComponentGroup.None)]
        [CanBeAssigned]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_None", "Unused")]
        [RoleShortName("None")]
        None = 0,

        /// <summary>
        /// The four 3DOF corners share ComponentGroup.ThreeDOF, an Up verb and a default park
        /// position of -1, and they carry no DirectionSensitiveRole attribute. Their short names
        /// FL, FR, RL and RR are reused by the FourDofs corners, so a short name alone does not
        /// identify the role.
        /// </summary>
        [DisplayOrder(10)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_LinearCornerFrontLeft", "3DOFs : Front left corner")]
        [RoleShortName("FL")]
        LinearCornerFrontLeft = 1,

        [DisplayOrder(20)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_LinearCornerFrontRight", "3DOFs : Front right corner")]
        [RoleShortName("FR")]
        LinearCornerFrontRight = 2,

        [DisplayOrder(30)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_LinearCornerRearLeft", "3DOFs : Rear left corner")]
        [RoleShortName("RL")]
        LinearCornerRearLeft = 3,

        [DisplayOrder(40)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_LinearCornerRearRight", "3DOFs : Rear right corner")]
        [RoleShortName("RR")]
        LinearCornerRearRight = 4,

        /// <summary>
        /// SurgeAxis and the extra axes after it park at 0 instead of -1. Surge, secondary surge,
        /// sway, heave, pitch, roll and yaw each have their own single-bit ComponentGroup, so no
        /// two of them share a group.
        /// </summary>
        [DisplayOrder(50)]
        [AggregationGroup(ComponentGroup.Surge)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Forward)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_Surge", "Extra axis : Surge")]
        [RoleShortName("Surge")]
        SurgeAxis = 5,

        /// <summary>
        /// By value (10), this role comes after the traction-loss roles (6 to 8) and sway (9). Its
        /// DisplayOrder of 51 still keeps it directly after SurgeAxis (50) in any list sorted by
        /// that attribute.
        /// </summary>
        [DisplayOrder(51)]
        [AggregationGroup(ComponentGroup.SurgeSecondary)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Forward)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_SecondarySurge", "Extra axis : Secondary Surge")]
        [RoleShortName("Secondary Surge")]
        SurgeAxisSecondary = 10,

        /// <summary>
        /// The single and dual traction-loss roles all share ComponentGroup.Traction, so every
        /// traction setup falls into one group. All of them use the Right verb and park at 0.
        /// </summary>
        [DisplayOrder(60)]
        [AggregationGroup(ComponentGroup.Traction)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Right)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_SingleTractionLoss", "Single traction loss : Rear")]
        [RoleShortName("TL")]
        SingleTractionLoss = 6,

        [DisplayOrder(70)]
        [AggregationGroup(ComponentGroup.Traction)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Right)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_FrontTractionLoss", "Dual traction loss : Front")]
        [RoleShortName("TLF")]
        FrontTractionLoss = 7,

        [DisplayOrder(80)]
        [AggregationGroup(ComponentGroup.Traction)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Right)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_RearTractionLoss", "Dual traction loss : Rear")]
        [RoleShortName("TLR")]
        RearTractionLoss = 8,

        /// <summary>
        /// Sway uses the same Right verb as the traction-loss roles but has its own Sway group.
        /// </summary>
        [DisplayOrder(90)]
        [AggregationGroup(ComponentGroup.Sway)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Right)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_Sway", "Extra axis : Sway")]
        [RoleShortName("Sway")]
        SwayAxis = 9,

        /// <summary>
        /// Heave is the only extra axis with an Up verb. DisplayOrder 91 to 94 keeps heave and the
        /// three rotation axes just after sway (90), even though their values are 11 and 15 to 17.
        /// </summary>
        [DisplayOrder(91)]
        [AggregationGroup(ComponentGroup.Heave)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_Heave", "Extra axis : Heave")]
        [RoleShortName("Heave")]
        HeaveAxis = 11,

        /// <summary>
        /// The rotation extra axes (PitchAxis, RollAxis, YawAxis of Geometry/ExtraAxis) follow heave.
        /// </summary>
        [DisplayOrder(92)]
        [AggregationGroup(ComponentGroup.Pitch)]
        [CanBeAssigned]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_Pitch", "Extra axis : Pitch")]
        [RoleShortName("Pitch")]
        PitchAxis = 15,

        /// <summary>
        /// Like PitchAxis and YawAxis, RollAxis has no DirectionVerb attribute, yet it is still
        /// marked direction sensitive and parks at 0.
        /// </summary>
        [DisplayOrder(93)]
        [AggregationGroup(ComponentGroup.Roll)]
        [CanBeAssigned]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_Roll", "Extra axis : Roll")]
        [RoleShortName("Roll")]
        RollAxis = 16,

        [DisplayOrder(94)]
        [AggregationGroup(ComponentGroup.Yaw)]
        [CanBeAssigned]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_Yaw", "Extra axis : Yaw")]
        [RoleShortName("Yaw")]
        YawAxis = 17,

        /// <summary>
        /// The two center roles belong to ComponentGroup.ThreeDOF like the corners. They sort at
        /// 130 and 140, after every extra axis (whose DisplayOrder is at most 94), not next to the
        /// corners at 10 to 40.
        /// </summary>
        [DisplayOrder(130)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_LinearCornerFrontCenter", "3DOFs : Front center")]
        [RoleShortName("FC")]
        LinearFrontCenter = 13,

        [DisplayOrder(140)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_LinearCornerRearCenter", "3DOFs : Rear center")]
        [RoleShortName("RC")]
        LinearRearCenter = 14,

        /// <summary>
        /// Belt roles use the BeltPull verb and are direction sensitive. They park at -1 like the
        /// lift actuators rather than at 0 like the extra axes, and all three share
        /// ComponentGroup.Belts.
        /// </summary>
        [DisplayOrder(210)]
        [AggregationGroup(ComponentGroup.Belts)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.BeltPull)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_BeltLeft", "Dual belt tensioner : Left belt")]
        [RoleShortName("BeltL")]
        BeltLeft = 21,

        [DisplayOrder(220)]
        [AggregationGroup(ComponentGroup.Belts)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.BeltPull)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_BeltRight", "Dual belt tensioner : Right belt")]
        [RoleShortName("BeltR")]
        BeltRight = 22,

        [DisplayOrder(230)]
        [AggregationGroup(ComponentGroup.Belts)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.BeltPull)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_BeltCenter", "Single belt tensioner : Center belt")]
        [RoleShortName("Belt")]
        BeltCenter = 23,

        /// <summary>
        /// The 2DOF side roles are grouped under ThreeDOF rather than a group of their own. Unlike
        /// the 3DOF corners, they are marked DirectionSensitiveRole.
        /// </summary>
        [DisplayOrder(310)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_Left", "2DOFs : Left side")]
        [RoleShortName("SideL")]
        LinearSideLeft = 31,

        [DisplayOrder(320)]
        [AggregationGroup(ComponentGroup.ThreeDOF)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_Right", "2DOFs : Right side")]
        [RoleShortName("SideR")]
        LinearSideRight = 32,

        /// <summary>
        /// The FourDofs corners have their own group but repeat the short names FL, FR, RL and RR.
        /// Only their description text, which starts with 4DOFs, tells them apart from the 3DOF
        /// corners in a label.
        /// </summary>
        [DisplayOrder(330)]
        [AggregationGroup(ComponentGroup.FourDofs)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_FourDofsLinearCornerFrontLeft", "4DOFs : Front left actuator")]
        [RoleShortName("FL")]
        FourDofsLinearCornerFrontLeft = 33,

        [DisplayOrder(340)]
        [AggregationGroup(ComponentGroup.FourDofs)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_FourDofsLinearCornerFrontRight", "4DOFs : Front right actuator")]
        [RoleShortName("FR")]
        FourDofsLinearCornerFrontRight = 34,

        [DisplayOrder(350)]
        [AggregationGroup(ComponentGroup.FourDofs)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_FourDofsLinearCornerRearLeft", "4DOFs : Rear left actuator")]
        [RoleShortName("RL")]
        FourDofsLinearCornerRearLeft = 35,

        [DisplayOrder(360)]
        [AggregationGroup(ComponentGroup.FourDofs)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_FourDofsLinearCornerRearRight", "4DOFs : Rear right actuator")]
        [RoleShortName("RR")]
        FourDofsLinearCornerRearRight = 36,

        /// <summary>
        /// Hexapod values 51 to 56 follow the leg numbers in the descriptions, going from front
        /// right down the right side and back up the left side. Subtracting 50 gives the leg
        /// number: SixDOFsHexapodRearLeft is 54, which is leg 4.
        /// </summary>
        [DisplayOrder(510)]
        [AggregationGroup(ComponentGroup.Hexapod)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_SixDOFsHexapodFrontRight", "6DOFs Hexapod : 1 Front right")]
        [RoleShortName("HexFR")]
        SixDOFsHexapodFrontRight = 51,

        [DisplayOrder(520)]
        [AggregationGroup(ComponentGroup.Hexapod)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_SixDOFsHexapodMiddleRight", "6DOFs Hexapod : 2 Middle right")]
        [RoleShortName("HexMR")]
        SixDOFsHexapodMiddleRight = 52,

        [DisplayOrder(530)]
        [AggregationGroup(ComponentGroup.Hexapod)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_SixDOFsHexapodRearRight", "6DOFs Hexapod : 3 Rear right")]
        [RoleShortName("HexRR")]
        SixDOFsHexapodRearRight = 53,

        [DisplayOrder(540)]
        [AggregationGroup(ComponentGroup.Hexapod)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_SixDOFsHexapodRearLeft", "6DOFs Hexapod : 4 Rear left")]
        [RoleShortName("HexRL")]
        SixDOFsHexapodRearLeft = 54,

        [DisplayOrder(550)]
        [AggregationGroup(ComponentGroup.Hexapod)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_SixDOFsHexapodMiddleLeft", "6DOFs Hexapod : 5 Middle left")]
        [RoleShortName("HexML")]
        SixDOFsHexapodMiddleLeft = 55,

        [DisplayOrder(560)]
        [AggregationGroup(ComponentGroup.Hexapod)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.Up)]
        [DefaultParkPosition(-1d)]
        [LocDescription("ActuatorRole_SixDOFsHexapodFrontLeft", "6DOFs Hexapod : 6 Front left")]
        [RoleShortName("HexFL")]
        SixDOFsHexapodFrontLeft = 56,

        /// <summary>
        /// Wind channels use the AirFlow verb, park at 0 and are marked direction sensitive like
        /// the motion extra axes.
        /// </summary>
        [DisplayOrder(610)]
        [AggregationGroup(ComponentGroup.Wind)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.AirFlow)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_WindLeft", "Wind : Left channel")]
        [RoleShortName("WL")]
        WindLeft = 61,

        [DisplayOrder(620)]
        [AggregationGroup(ComponentGroup.Wind)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.AirFlow)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_WindCenter", "Wind : Center channel")]
        [RoleShortName("WC")]
        WindCenter = 62,

        [DisplayOrder(630)]
        [AggregationGroup(ComponentGroup.Wind)]
        [CanBeAssigned]
        [DirectionVerb(ActuatorPositiveVerb.AirFlow)]
        [DirectionSensitiveRole]
        [DefaultParkPosition(0d)]
        [LocDescription("ActuatorRole_WindRight", "Wind : Right channel")]
        [RoleShortName("WR")]
        WindRight = 63,

        /// <summary>
        /// Test roles have only a sort key and ComponentGroup.Tests: no CanBeAssigned, verb, park
        /// position, description or short name. Their values run from 100 to 108, while their
        /// DisplayOrder steps by 10 from 1000.
        /// </summary>
        [DisplayOrder(1000)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest01 = 100,

        [DisplayOrder(1010)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest02 = 101,

        [DisplayOrder(1020)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest03 = 102,

        [DisplayOrder(1030)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest05 = 103,

        [DisplayOrder(1040)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest06 = 104,

        [DisplayOrder(1050)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest07 = 105,

        [DisplayOrder(1060)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest08 = 106,

        [DisplayOrder(1070)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest09 = 107,

        [DisplayOrder(1080)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisTest10 = 108,

        /// <summary>
        /// The unlimited test roles follow the same pattern with values 500 to 508 and DisplayOrder
        /// 5000 to 5080, also in ComponentGroup.Tests.
        /// </summary>
        [DisplayOrder(5000)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest01 = 500,

        [DisplayOrder(5010)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest02 = 501,

        [DisplayOrder(5020)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest03 = 502,

        [DisplayOrder(5030)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest05 = 503,

        [DisplayOrder(5040)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest06 = 504,

        [DisplayOrder(5050)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest07 = 505,

        [DisplayOrder(5060)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest08 = 506,

        [DisplayOrder(5070)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest09 = 507,

        [DisplayOrder(5080)]
        [AggregationGroup(ComponentGroup.Tests)]
        DirectAxisUnlimitedTest10 = 508,

        /// <summary>
        /// Raw slots, one per output channel (AxisUnused0 + i, Actuator0 + i): MotionOutputBase places
        /// direct positions there (tests, park and calibration moves) and GetAxisValue reads them back.
        /// </summary>
        [DisplayOrder(9000)]
        AxisUnused0 = 1000,

        /// <summary>
        /// Channel 3 maps to 1003 from AxisUnused0 and to 2003 from Actuator0. The two ranges stay
        /// apart only while the channel index is below 1000, since AxisUnused0 + 1000 equals
        /// Actuator0. Neither base carries an AggregationGroup attribute.
        /// </summary>
        [DisplayOrder(9500)]
        Actuator0 = 2000,
    }
}
