/*
 * Holds the sizing and live extension of a straight-stroke actuator and works out how far along
 * its stroke it is. Changes to diameter, centered length or total stroke raise
 * ActuatorSizeChanged, and changes to extension raise ActuatorExtensionChanged.
 * UpdateExtensionFromTargetPosition turns a target point into an extension and moves the top link
 * there. The extension is then mapped onto -1..1 across the stroke, which drives usage and
 * validity. Collision checks model the actuator as a cylinder from the motor to the top link.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using System;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear
{
public class LinearActuatorConfig : ActuatorBase
{
public override CylinderToOBBResult GetDistanceToHitBox(OBB obb)
{
// The cylinder runs from the motor position to the top link's current position, and its radius is
// half of ActuatorDiameter.
return obb.DistanceToCylinderWithPoints(MotorPosition.ToDVector3(), TopLinkConfig.CurrentPosition.ToDVector3(), ActuatorDiameter / 2);
}

private double actuatorDiameter = 80;

public event EventHandler RotationErrorChanged;

public double ActuatorDiameter { get => actuatorDiameter; set { if (actuatorDiameter == value) return; actuatorDiameter = value; OnActuatorSizeChangedChanged(); } }

public override IActuatorView CreateView(Model3DGroup view, HelixToolkit.Wpf.HelixViewport3D helixViewportMotorView, bool showDimensions, bool showHitBoxes)
{
return new LinearActuatorView(view, this, helixViewportMotorView)
{
LabelVisibility = showDimensions,
HitboxVisibility = showHitBoxes,
};
}

/// <summary>
/// The position is a linear map of ±half stroke onto ±1, so it is invalid once the extension passes
/// either end of the stroke.
/// </summary>
public override bool IsInvalid => Math.Abs(ActuatorPositionPercent) > 1;

private double actuatorExtension;

public override Point3D GetSingularityStartPosition()
{
return MotorPosition;
}

/// <summary>
/// The extension is runtime state, so it is not written to JSON. Only the sizing properties are
/// persisted.
/// </summary>
[JsonIgnore]
public double ActuatorExtension
{
get => actuatorExtension; set
{
if (actuatorExtension == value) return;
actuatorExtension = value;
OnActuatorExtensionChanged();
}
}

private double actuatorCenteredLength;

public double ActuatorCenteredLength { get => actuatorCenteredLength; set { if (actuatorCenteredLength == value) return; actuatorCenteredLength = value; OnActuatorSizeChangedChanged(); } }

private double actuatorTotalStroke;

public event EventHandler ActuatorSizeChanged;

public event EventHandler ActuatorExtensionChanged;

public double ActuatorTotalStroke { get => actuatorTotalStroke; set { if (actuatorTotalStroke == value) return; actuatorTotalStroke = value; OnActuatorSizeChangedChanged(); } }

private void OnActuatorExtensionChanged()
{
ActuatorExtensionChanged?.Invoke(this, EventArgs.Empty);
}

private void OnActuatorSizeChangedChanged()
{
ActuatorSizeChanged?.Invoke(this, EventArgs.Empty);
}

[JsonIgnore]
public override double ActuatorPositionPercent => TaltaZa.Extensions.MathExtensions.Map(ActuatorExtension, -ActuatorTotalStroke / 2, ActuatorTotalStroke / 2, -1, 1, false);

private double distanceCapacityPercent;

[JsonIgnore]
public double DistanceCapacityPercent
{
// The setter is internal and, unlike the other properties, raises no event when the value changes.
get => distanceCapacityPercent; internal set
{
if (distanceCapacityPercent == value) return;
distanceCapacityPercent = value;
}
}

public void UpdateExtensionFromTargetPosition(DVector3 targetPos)
{
// The extension is the motor-to-target distance minus the centered length. For example, a motor at
// the origin, a target at (0,0,550) and a centered length of 500 give 50; a shorter distance gives
// a negative extension. The extension is set first, so ActuatorExtensionChanged handlers still see
// the old top link position.
ActuatorExtension = (targetPos - MotorPosition.ToDVector3()).Length() - ActuatorCenteredLength;
TopLinkConfig.CurrentPosition = targetPos.ToPoint3D();
}

public override double GetUsagePercent()
{
// The result is 0 at mid-stroke and 1 at either end of the stroke.
return Math.Abs(ActuatorPositionPercent);
}

public override double GetActuatorRange()
{
return ActuatorTotalStroke;
}

public override ActuatorMovementUnit GetActuatorMovementUnit()
{
return ActuatorMovementUnit.Mm;
}

public override double GetCrankLength()
{
// A linear actuator has no crank, so it reports 0.
return 0;
}
}
}
