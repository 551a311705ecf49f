/*
 * Lists every motion axis the plugin knows and attaches an AxisProperties attribute to each real
 * axis, giving its unit kind, whether it is signed, display names for the axis and its two
 * directions, and flags for editing, fading and visibility. Members before the two Dummy entries
 * have no explicit values, so they count up from 0 in declaration order: YawDegrees is 0 and
 * ExtraYawDegrees is 27. Inserting a member in the middle changes the number of every member after
 * it.
 */
namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    /// Motion axes; each AxisProperties entry declares the unit, sign, labels and UI flags.
    /// </summary>
    public enum MotionAxis
    {
        /// <summary>
        /// Value 0. Among the six primary axes, this is the only one whose direction labels also
        /// give a rotation sense in parentheses.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Yaw",
            negativeName: "Turn to the left (Clockwise)",
            positiveName: "Turn to the right (Anticlockwise)",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        YawDegrees,
        /// <summary>
        /// Value 1. Negative is Rear and positive is Front, the same labels ExtraPitchDegrees uses.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Pitch",
            negativeName: "Rear",
            positiveName: "Front",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        PitchDegrees,
        /// <summary>
        /// Value 2. Left is negative, matching the labels of SwayMm and ExtraRollDegrees.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Roll",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        RollDegrees,
        /// <summary>
        /// Value 3 and the first millimetre axis. Negative is Down, as on the corner axes.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Heave",
            negativeName: "Down",
            positiveName: "Up",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        HeaveMm,
        /// <summary>
        /// Value 4. Backward is negative, the same labels as ExtraSurgeMm and
        /// ExtraSurgeSecondaryMm.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Surge",
            negativeName: "Backward",
            positiveName: "Forward",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        SurgeMm,
        /// <summary>
        /// Value 5, the last primary axis. All six primary axes are signed, editable, faded and
        /// visible. The first three are in degrees and these last three in millimetres.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Sway",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        SwayMm,
        /// <summary>
        /// Corner axes are unsigned and not editable, unlike the primary axes above.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: false,
            name: "Front Left Corner",
            negativeName: "Down",
            positiveName: "Up",
            isEditableAxis: false,
            isFade: false,
            isVisible: true)]
        CornerFrontLeftMm,
        /// <summary>
        /// Value 7. The flags match the front left corner; only the name differs.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: false,
            name: "Front Right Corner",
            negativeName: "Down",
            positiveName: "Up",
            isEditableAxis: false,
            isFade: false,
            isVisible: true)]
        CornerFrontRightMm,
        /// <summary>
        /// Value 8. The flags again match the other corners.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: false,
            name: "Rear Left Corner",
            negativeName: "Down",
            positiveName: "Up",
            isEditableAxis: false,
            isFade: false,
            isVisible: true)]
        CornerRearLeftMm,
        /// <summary>
        /// Value 9, the last corner. The corners keep Down and Up as direction labels even though
        /// they are unsigned.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: false,
            name: "Rear Right Corner",
            negativeName: "Down",
            positiveName: "Up",
            isEditableAxis: false,
            isFade: false,
            isVisible: true)]
        CornerRearRightMm,
        /// <summary>
        /// Side axes stay signed, with Inward as the negative direction.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Side Left",
            negativeName: "Inward",
            positiveName: "Outward",
            isEditableAxis: false,
            isFade: false,
            isVisible: true)]
        SideLeftMm,
        /// <summary>
        /// Value 11. This mirrors SideLeftMm, which is value 10, with only the name changed.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Side Right",
            negativeName: "Inward",
            positiveName: "Outward",
            isEditableAxis: false,
            isFade: false,
            isVisible: true)]
        SideRightMm,

        /// <summary>
        /// Value 12. This axis is not editable but is faded, unlike the corner and side axes, which
        /// are neither.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Extra Sway",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: false,
            isFade: true,
            isVisible: true)]
        ExtraSwayMm,

        /// <summary>
        /// Value 13. The flags match ExtraSwayMm, and the labels match SurgeMm.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Extra Surge",
            negativeName: "Backward",
            positiveName: "Forward",
            isEditableAxis: false,
            isFade: true,
            isVisible: true)]
        ExtraSurgeMm,

        /// <summary>
        /// Value 14. It is the only axis among values 12 to 16 measured in degrees. It is labelled
        /// Left and Right like the two millimetre traction loss axes that follow it.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Extra Traction Loss",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: false,
            isFade: true,
            isVisible: true)]
        ExtraTLDegrees,

        /// <summary>
        /// Value 15. This is the front millimetre counterpart of ExtraTLDegrees, with the same
        /// flags.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Extra TL Front",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: false,
            isFade: true,
            isVisible: true)]
        ExtraTLFrontMm,

        /// <summary>
        /// Value 16. This is the rear counterpart of ExtraTLFrontMm and the last non-editable axis
        /// in the list.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Extra TL Rear",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: false,
            isFade: true,
            isVisible: true)]
        ExtraTLRearMm,

        /// <summary>
        /// Belt tensioners use percent and are unsigned; Release is the low end.
        /// </summary>
        [AxisProperties(
            UnitKind.Percent,
            isSigned: false,
            name: "Left Belt",
            negativeName: "Release",
            positiveName: "Pull",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraBeltTensionerLeftPercent,
        /// <summary>
        /// Value 18. It is identical to the left belt apart from the name.
        /// </summary>
        [AxisProperties(
            UnitKind.Percent,
            isSigned: false,
            name: "Right Belt",
            negativeName: "Release",
            positiveName: "Pull",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraBeltTensionerRightPercent,
        /// <summary>
        /// Value 19, the last belt axis. All three belts are editable, faded and visible.
        /// </summary>
        [AxisProperties(
            UnitKind.Percent,
            isSigned: false,
            name: "Center Belt",
            negativeName: "Release",
            positiveName: "Pull",
            isEditableAxis: true,
            isFade:true,
            isVisible: true)]
        ExtraBeltTensionerCenterPercent,
        /// <summary>
        /// Wind axes are hidden and not faded, unlike the belt axes.
        /// </summary>
        [AxisProperties(
            UnitKind.Percent,
            isSigned: false,
            name: "Wind Left",
            negativeName: "Off",
            positiveName: "Full",
            isEditableAxis: true,
            isFade: false,
            isVisible: false)]
        ExtraWindLeftPercent,
        /// <summary>
        /// Value 21. The flags match Wind Left.
        /// </summary>
        [AxisProperties(
            UnitKind.Percent, 
            isSigned: false,
            name: "Wind Right",
            negativeName: "Off",
            positiveName: "Full",
            isEditableAxis: true,
            isFade:false,
            isVisible: false)]
        ExtraWindRightPercent,
        /// <summary>
        /// Value 22, the last wind axis. All three wind axes are editable even though they are
        /// hidden.
        /// </summary>
        [AxisProperties(
            UnitKind.Percent, 
            isSigned: false,
            name: "Wind Center",
            negativeName: "Off",
            positiveName: "Full",
            isEditableAxis: true, 
            isFade: false,
            isVisible: false)]
        ExtraWindCenterPercent,

        /// <summary>
        /// Value 23. It shares unit and labels with ExtraSurgeMm (value 13) but is editable,
        /// whereas that axis is not.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Secondary Extra surge",
            negativeName: "Backward",
            positiveName: "Forward",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraSurgeSecondaryMm,

        /// <summary>
        /// Value 24. It shares labels with HeaveMm and, unlike the extra axes at values 12 to 16,
        /// is editable.
        /// </summary>
        [AxisProperties(
            UnitKind.Millimeters,
            isSigned: true,
            name: "Extra Heave",
            negativeName: "Down",
            positiveName: "Up",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraHeaveMm,

        /// <summary>
        /// Value 25. It carries the same labels as PitchDegrees.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Extra Pitch",
            negativeName: "Rear",
            positiveName: "Front",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraPitchDegrees,

        /// <summary>
        /// Value 26. It carries the same labels as RollDegrees.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Extra Roll",
            negativeName: "Left",
            positiveName: "Right",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraRollDegrees,

        /// <summary>
        /// Value 27, the last implicitly numbered member. Its labels omit the parenthetical
        /// rotation sense that YawDegrees has.
        /// </summary>
        [AxisProperties(
            UnitKind.Degrees,
            isSigned: true,
            name: "Extra Yaw",
            negativeName: "Turn to the left",
            positiveName: "Turn to the right",
            isEditableAxis: true,
            isFade: true,
            isVisible: true)]
        ExtraYawDegrees,

        /// <summary>
        /// Values 100 and 101 sit apart from the axis range and carry no AxisProperties.
        /// </summary>
        Dummy1 = 100,
        /// <summary>
        /// Values 28 to 99 are unused, so an axis appended after ExtraYawDegrees takes 28 and stays
        /// below these entries.
        /// </summary>
        Dummy2 = 101
    }
}
