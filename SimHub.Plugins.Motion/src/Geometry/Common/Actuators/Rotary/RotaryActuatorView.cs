/*
 * Builds and maintains the WPF 3D scene for a rotary actuator. The scene holds a motor body mesh,
 * a shaft and a crank, plus ball joints at the crank tip and the top link and a cylinder linking
 * them. A text label is added to a separate viewport. The motor group is turned by two rotations
 * bound to the config, and the root model is translated to the motor's X/Y position. Config
 * events, subscribed weakly, trigger the matching refresh, and each refresh path ends in
 * UpdateJoints. The joints and link live in the outer view rather than the motor model, so they
 * are placed from config coordinates instead of inheriting the motor transforms.
 */
using HelixToolkit.Wpf;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary
{
[AddINotifyPropertyChangedInterface]
public class RotaryActuatorView : IActuatorView
{
/// <summary>
/// This is the root model returned by GetModel. It carries the translation to the motor position
/// and contains motorGroup.
/// </summary>
Model3DGroup model3DGroup = new Model3DGroup();

/// <summary>
/// Each of the three crank groups is rotated about X by its own angle from the config: actual,
/// worse and best.
/// </summary>
Model3DGroup CrankGroup = new Model3DGroup();

Model3DGroup WorseCrankGroup = new Model3DGroup();

Model3DGroup BestCrankGroup = new Model3DGroup();

/// <summary>
/// The current link cylinder in View is kept here so it can be removed before a new one is added.
/// </summary>
Model3D link;

public event EventHandler MotorPositionUpdated;

public RotaryActuatorConfig Motor { get; }

public IActuator GetMotor()
{
return Motor;
}

public Point3D GetSizeStart()
{
return Motor.GetCurrentCrankExtremity();
}

public Model3DGroup GetModel()
{
return model3DGroup;
}

Model3DGroup MotorBody;

Model3D Shaft;

GeometryModel3D Crank;

GeometryModel3D BallJoint;

GeometryModel3D TopBallJoint;

bool labelVisibility = true;

Model3DGroup View;

private readonly HelixViewport3D helixViewportMotorView;

private Model3DGroup motorGroup;

private BillboardTextVisual3D Billboard;

[AlsoNotifyFor(nameof(HitboxVisibility))]
private bool hitboxVisibility;

private GeometryModel3D worseCrank;

private GeometryModel3D bestCrank;

public bool HitboxVisibility
{
get => hitboxVisibility;

set
{
if (hitboxVisibility == value) {
return;
}

hitboxVisibility = value;
}
}

public bool LabelVisibility
{
get => labelVisibility;

set
{
if (labelVisibility == value) {
return;
}

labelVisibility = value;

// Hiding removes the label from the viewport. Showing checks Contains first, so the label is never
// added twice.
if (!labelVisibility) {
helixViewportMotorView.Children.Remove(Billboard);
} else {
if (!helixViewportMotorView.Children.Contains(Billboard)) {
helixViewportMotorView.Children.Add(Billboard);
}
}
}
}

public GeometryModel3D WorseCrank
{
get => worseCrank;
private set
{
if (Equals(worseCrank, value)) {
return;
}

worseCrank = value;
}
}

public GeometryModel3D BestCrank
{
get => bestCrank;
private set
{
if (Equals(bestCrank, value)) {
return;
}

bestCrank = value;
}
}

public RotaryActuatorView(Model3DGroup view, RotaryActuatorConfig motor, HelixViewport3D helixViewportMotorView)
{
View = view;
Motor = motor;
this.helixViewportMotorView = helixViewportMotorView;

motorGroup = new Model3DGroup();
// The motor body mesh is loaded from an OBJ resource, drawn in dark gray at 0.8 opacity.
Model3D motorResource = RenderingHelpers.LoadBodyFromRessourceObj(new DiffuseMaterial(new SolidColorBrush(Colors.DarkGray)
{
Opacity = 0.8
}), Ressources.Help.MotorBody);

Model3DGroup modelAdapted = new Model3DGroup();
// The group applies its children in order: scale by 10, turn -90° about Y, then shift by
// (0,-50,-50). MotorBody then moves the result to X = -10, where the shaft starts.
Transform3DGroup scaleTransformation = new Transform3DGroup();
scaleTransformation.Children.Add(new ScaleTransform3D(10, 10, 10));
scaleTransformation.Children.Add(new
RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), -90)));
scaleTransformation.Children.Add(new TranslateTransform3D(0, -50, -50));
modelAdapted.Transform = scaleTransformation;
modelAdapted.Children.Add(motorResource);

MotorBody = new Model3DGroup();
MotorBody.Children.Add(modelAdapted);
MotorBody.Transform = new TranslateTransform3D(-10, 0, 0);

Shaft = RenderingHelpers.CreateCylinderModel(Colors.Red, new Point3D(-10, 0, 0), new Point3D(10, 0, 0), 20, 36);

// Both balls are built at the origin and positioned only through the transforms set in
// UpdateJoints.
BallJoint = RenderingHelpers.CreateBallModel(Colors.BlueViolet, new Point3D(0, 0, 0), 15, 32);
TopBallJoint = RenderingHelpers.CreateBallModel(Colors.BlueViolet, new Point3D(0, 0, 0), 15, 32);

// Both calls reach UpdateJoints, which sets BallJoint.Transform. The balls must therefore already
// exist, or these calls would throw.
UpdateCrank();

UpdateCrankRotation();

View.Children.Add(BallJoint);
View.Children.Add(TopBallJoint);

motorGroup.Children.Add(MotorBody);
motorGroup.Children.Add(Shaft);

motorGroup.Children.Add(WorseCrankGroup);

motorGroup.Children.Add(BestCrankGroup);
 
motorGroup.Children.Add(CrankGroup);

// Note the pairing: tiltRotation is bound to MotorRotation about Z, and rotation is bound to
// MotorTiltRotation about Y. The group applies the Y rotation first, and the bindings keep both
// angles live without events.
AxisAngleRotation3D tiltRotation = new AxisAngleRotation3D(new Vector3D(0, 0, 1), 0);
tiltRotation.Bind(AxisAngleRotation3D.AngleProperty, motor, nameof(motor.MotorRotation));

AxisAngleRotation3D rotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
rotation.Bind(AxisAngleRotation3D.AngleProperty, motor, nameof(motor.MotorTiltRotation));
Transform3DGroup rotTrans = new Transform3DGroup();
rotTrans.Children.Add(new RotateTransform3D(rotation));
rotTrans.Children.Add(new RotateTransform3D(tiltRotation));
motorGroup.Transform = rotTrans;

// The rotations sit on motorGroup and the translation on the root, so GetAbsolutePosition composes
// the rotations first and then the translation.
GetModel().Children.Add(motorGroup);
// Text motor
Billboard = new BillboardTextVisual3D
{
Text = "Motor " + (motor.Index + 1).ToString(),
Padding = new Thickness(6, 4, 6, 4),
Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0)),
Foreground = Brushes.White,
FontSize = 10,
};

// The weak subscriptions mean the config's events do not keep this view reachable.
WeakEventManager<RotaryActuatorConfig, EventArgs>.AddHandler(
    Motor,
    nameof(RotaryActuatorConfig.MotorPositionChanged),
    (s, e) => SetMotorPosition());
    WeakEventManager<RotaryActuatorConfig, EventArgs>.AddHandler(
        Motor,
        nameof(RotaryActuatorConfig.CrankLengthChanged),
        (s, e) => UpdateCrank());
        WeakEventManager<RotaryActuatorConfig, EventArgs>.AddHandler(
            Motor,
            nameof(RotaryActuatorConfig.CrankRotationChanged),
            (s, e) => UpdateCrankRotation());
            WeakEventManager<RotaryActuatorConfig, EventArgs>.AddHandler(
                Motor,
                nameof(RotaryActuatorConfig.TopLinksChanged),
                (s, e) => UpdateJoints());

                WeakEventManager<RotaryActuatorConfig, EventArgs>.AddHandler(
                    Motor,
                    nameof(RotaryActuatorConfig.RotationErrorChanged),
                    (s, e) => UpdateJoints());
                    // This must run after Billboard is created, because SetMotorPosition sets its
                    // position.
                    SetMotorPosition();

                    UpdateCrankRotation();

                    // The label goes into the separate motor viewport, while the model goes into
                    // the shared view.
                    helixViewportMotorView.Children.Add(Billboard);
                    view.Children.Add(GetModel());
                }

                private void UpdateCrankRotation()
                {
                    // AxisAngleRotation3D angles are in degrees, so the config angles are used as
                    // degrees about the shaft's X axis.
                    CrankGroup.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), Motor.GetActualAngle()));
                    WorseCrankGroup.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), Motor.GetWorseAngle()));
                    BestCrankGroup.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), Motor.GetBestAngle()));
                    UpdateJoints();
                }

                private void UpdateCrank()
                {
                    CrankGroup.Children.Clear();


                    // The box is 10 wide, CrankLength tall along Y and 30 deep. It is shifted up
                    // by half its height, so it starts at the shaft axis; a length of 100 spans Y
                    // 0..100 before rotation.
                    Crank = RenderingHelpers.CreateBox(10, Motor.CrankLength, 30, Brushes.Pink);
                    Crank.Transform = new TranslateTransform3D(0, Crank.Bounds.SizeY / 2, 0);
                    CrankGroup.Children.Add(Crank);
                    // The worse and best groups are emptied here, and nothing is added to them in
                    // this method.
                    WorseCrankGroup.Children.Clear();
                    BestCrankGroup.Children.Clear();
                    UpdateJoints();
                }

                public void UpdateJoints()
                {
                    // Joint positions come straight from the config, not from the scene
                    // transforms.
                    Point3D currentCrankExtremity = Motor.GetCurrentCrankExtremity();
                    BallJoint.Transform = new TranslateTransform3D(currentCrankExtremity.X, currentCrankExtremity.Y, currentCrankExtremity.Z);
                    Point3D currentLinkVector = Motor.TopLinkConfig.CurrentPosition;
                    TopBallJoint.Transform = new TranslateTransform3D(currentLinkVector.X, currentLinkVector.Y, currentLinkVector.Z);

                    // Removing the previous link first keeps exactly one link in View; otherwise
                    // every update would add another.
                    if (link != null) {
                        View.Children.Remove(link);
                    }
                    // In the error state the link is drawn red at size 2 instead of IndianRed at
                    // 10.
                    if (!Motor.RotationError) {
                        link = RenderingHelpers.CreateCylinderModel(Colors.IndianRed, new Point3D(currentCrankExtremity.X, currentCrankExtremity.Y, currentCrankExtremity.Z), new Point3D(currentLinkVector.X, currentLinkVector.Y, currentLinkVector.Z), 10, 12);
                    } else {
                        link = RenderingHelpers.CreateCylinderModel(Colors.Red, new Point3D(currentCrankExtremity.X, currentCrankExtremity.Y, currentCrankExtremity.Z), new Point3D(currentLinkVector.X, currentLinkVector.Y, currentLinkVector.Z), 2, 12);
                    }

                    View.Children.Add(link);
                }

                private void SetMotorPosition()
                {
                    // Only X and Y of MotorPosition are used, so the model always sits at Z = 0.
                    GetModel().Transform = new TranslateTransform3D(new Vector3D(Motor.MotorPosition.X, Motor.MotorPosition.Y, 0));
                    SetBillboardPosition();
                    // The event fires after the transform and label are updated, so handlers see
                    // the new GetAbsolutePosition.
                    MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
                    UpdateJoints();
                }

                private void SetBillboardPosition()
                {
                    // Text position.
                    Point3D additionalMotorTextPosition = new Point3D(-100, 0, 0);
                    Point3D absolutPosition = GetAbsolutePosition(additionalMotorTextPosition);
                    absolutPosition.Z += 70;
                    Billboard.Position = absolutPosition;
                }

                public Point3D GetAbsolutePosition(Point3D motorRelativePosition = default)
                {
                    // The point is first turned by motorGroup's rotations, then translated by the
                    // root transform.
                    return GetModel().Transform.Transform(motorGroup.Transform.Transform(motorRelativePosition));
                }

                public IEnumerable<Point3D> GetFloorPoints()
                {
                    // The two floor points are at X = -20, Y = ±50 in the motor's frame, mapped
                    // into scene coordinates.
                    yield return GetAbsolutePosition(new Point3D(-20, 50, 0));
                    yield return GetAbsolutePosition(new Point3D(-20, -50, 0));
                }
            }
        }
