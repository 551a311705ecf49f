/*
 * Draws one linear actuator in a WPF 3D scene and keeps the drawing in step with its
 * configuration. The constructor builds the joint balls, the hitbox group and a text label, adds
 * them to the shared view and viewport, and subscribes through WeakEventManager to the config's
 * change events. A position change moves the model group and label, raises MotorPositionUpdated,
 * then rebuilds the cylinders, joints and hitbox. Extension, size, top-link and rotation-error
 * changes rebuild only the cylinders and joints, and hitbox results redraw only the hitbox group.
 */
using HelixToolkit.Wpf;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear
{
    public class LinearActuatorView : IActuatorView, INotifyPropertyChanged
    {
        /// <summary>
        /// link, link2 and link3 hold the cylinders currently in View, so UpdateJoints can remove
        /// the old ones before it adds new ones.
        /// </summary>
        private Model3D link;
        /// <summary>
        /// Returned by GetModel and translated by the motor's X and Y only; it holds motorGroup.
        /// </summary>
        private Model3DGroup model3DGroup = new Model3DGroup();
        private Model3DGroup MotorBody;
        private Model3DGroup obbLink;
        private GeometryModel3D BallJoint;
        private GeometryModel3D TopBallJoint;
        /// <summary>
        /// Replaced with new ball models each time UpdateHitBox draws a result, so references kept
        /// from earlier calls no longer match what is shown.
        /// </summary>
        public GeometryModel3D ActuatorHitPoint;
        public GeometryModel3D ObbHitPoint;
        private Model3DGroup View;
        private readonly HelixViewport3D helixViewportMotorView;
        private Model3DGroup motorGroup;
        private bool labelVisibility = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public Model3DGroup OBBLink
        {
            get => obbLink;
            private set
            {
                if (Equals(obbLink, value))
                {
                    return;
                }

                obbLink = value;
                this.OnPropertyChanged(nameof(OBBLink));
            }
        }
        public LinearActuatorConfig Motor { get; }
        /// <summary>
        /// Starts false, so the hitbox group stays empty until the flag is turned on.
        /// </summary>
        bool hitboxVisibility;

        public IEnumerable<Point3D> GetFloorPoints()
        {
            // Yields one point, 50 units past the motor base on the line from the origin through
            // it; for MotorPosition (300,400,0), length 500, the point lies 550 away at
            // (330,440,0).
            yield return new Point3D().MoveAlongVector(Motor.MotorPosition, Motor.MotorPosition.ToVector3().Length() + 50);
        }

        BillboardTextVisual3D Billboard;

        public IActuator GetMotor()
        {
            return Motor;
        }

        public Model3DGroup GetModel()
        {
            return model3DGroup;
        }

        public Point3D GetSizeStart()
        {
            return Motor.MotorPosition;
        }

        Model3D link2;
        Model3D link3;
        public LinearActuatorView(Model3DGroup view, LinearActuatorConfig motor, HelixViewport3D helixViewportMotorView)
        {
            View = view;
            Motor = motor;
            this.helixViewportMotorView = helixViewportMotorView;
            motorGroup = new Model3DGroup();
            OBBLink = new Model3DGroup();
            // Both balls are made at the origin and moved later by transforms in UpdateJoints.
            // They go straight into View rather than the model group, so they use world
            // coordinates, including Z.
            BallJoint = RenderingHelpers.CreateBallModel(Colors.BlueViolet, new Point3D(0, 0, 0), 15, 32);
            TopBallJoint = RenderingHelpers.CreateBallModel(Colors.BlueViolet, new Point3D(0, 0, 0), 15, 32);
            View.Children.Add(OBBLink);
            View.Children.Add(BallJoint);
            View.Children.Add(TopBallJoint);
            GetModel().Children.Add(motorGroup);

            Billboard = new BillboardTextVisual3D
            {
                Text = "Motor " + (motor.Index + 1).ToString(),
                Padding = new Thickness(6, 4, 6, 4),
                Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0)),
                Foreground = Brushes.White,
                FontSize = 10.0
            };

            // Each handler calls back into this view; only a position change runs the full
            // SetMotorPosition chain.
            WeakEventManager<LinearActuatorConfig, EventArgs>.AddHandler(Motor, nameof(Motor.MotorPositionChanged), (s, e) =>
            {
                SetMotorPosition();
            });
            WeakEventManager<LinearActuatorConfig, EventArgs>.AddHandler(Motor, nameof(Motor.ActuatorExtensionChanged), (s, e) =>
            {
                UpdateJoints();
            });
            WeakEventManager<LinearActuatorConfig, EventArgs>.AddHandler(Motor, nameof(Motor.ActuatorSizeChanged), (s, e) =>
            {
                UpdateJoints();
            });
            WeakEventManager<LinearActuatorConfig, EventArgs>.AddHandler(Motor, nameof(Motor.TopLinksChanged), (s, e) =>
            {
                UpdateJoints();
            });

            WeakEventManager<LinearActuatorConfig, EventArgs>.AddHandler(Motor, nameof(Motor.RotationErrorChanged), (s, e) =>
            {
                UpdateJoints();
            });
            WeakEventManager<LinearActuatorConfig, EventArgs>.AddHandler(Motor, nameof(Motor.HitBoxResultUpdated), (s, e) =>
            {
                UpdateHitBox();
            });

            // Draws everything once before the label and model group are added to the scene.
            SetMotorPosition();

            helixViewportMotorView.Children.Add(Billboard);

            view.Children.Add(GetModel());

        }

        public bool HitboxVisibility
        {
            get { return hitboxVisibility; }
            set
            {
                if (hitboxVisibility == value)
                {
                    return;
                }

                hitboxVisibility = value;
                // Redraws, or clears, the hitbox before listeners are told of the change.
                UpdateHitBox();
                this.OnPropertyChanged(nameof(HitboxVisibility));
            }
        }
        public bool LabelVisibility
        {
            get => labelVisibility;
            set
            {
                if (labelVisibility != value)
                {
                    labelVisibility = value;
                    this.OnPropertyChanged(nameof(LabelVisibility));
                    if (!labelVisibility)
                    {
                        // Hiding removes the label from the viewport. Showing it again checks
                        // Contains first, so repeated toggles never add it twice.
                        helixViewportMotorView.Children.Remove(Billboard);
                    }
                    else
                    {
                        if (!helixViewportMotorView.Children.Contains(Billboard))
                        {
                            helixViewportMotorView.Children.Add(Billboard);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised by SetMotorPosition after the model group and label have moved, but before joints
        /// and hitbox are rebuilt.
        /// </summary>
        public event EventHandler MotorPositionUpdated;

        public void UpdateHitBox()
        {
            // With no distance result, or with the hitbox hidden, the group is only cleared.
            if (Motor.DistanceToHitBox != null && HitboxVisibility)
            {
                OBBLink.Children.Clear();
                var c = Colors.ForestGreen;
                // A signed distance of 0 or below, such as -2, makes both hit-point balls red; a
                // distance of 5 keeps them green.
                if (Motor.DistanceToHitBox.SignedDistance <= 0)
                {
                    c = Colors.Red;
                }
                // Connects the nearest point on the actuator segment to the nearest point on the
                // box with a cylinder of radius 3.
                OBBLink.Children.Add(RenderingHelpers.CreateCylinderModel(Colors.ForestGreen,
                    Motor.DistanceToHitBox.WorldPointOnSegment.ToPoint3D(),
                    Motor.DistanceToHitBox.WorldPointOnOBB.ToPoint3D(),
                    3));

                ActuatorHitPoint = RenderingHelpers.CreateBallModel(c, new Point3D(0, 0, 0),
                    10, 32);
                ObbHitPoint = RenderingHelpers.CreateBallModel(c, new Point3D(0, 0, 0),
                    10, 32);

                ActuatorHitPoint.Transform = new TranslateTransform3D(Motor.DistanceToHitBox.WorldPointOnSegment.X,
                    Motor.DistanceToHitBox.WorldPointOnSegment.Y, Motor.DistanceToHitBox.WorldPointOnSegment.Z);

                OBBLink.Children.Add(ActuatorHitPoint);

                ObbHitPoint.Transform = new TranslateTransform3D(Motor.DistanceToHitBox.WorldPointOnOBB.X,
                    Motor.DistanceToHitBox.WorldPointOnOBB.Y, Motor.DistanceToHitBox.WorldPointOnOBB.Z);

                OBBLink.Children.Add(ObbHitPoint);
            }
            else
            {
                OBBLink.Children.Clear();
            }
        }
        public void UpdateJoints()
        {
            var basePoint = Motor.MotorPosition;
            // The base ball sits at the full MotorPosition and the top ball at the top link's
            // current position.
            BallJoint.Transform = new TranslateTransform3D(basePoint.X, basePoint.Y, basePoint.Z);

            var top = Motor.TopLinkConfig.CurrentPosition;

            TopBallJoint.Transform = new TranslateTransform3D(top.X, top.Y, top.Z);


            // Old cylinders are removed first, so repeated updates do not pile up copies in View.
            if (link != null)
            {
                View.Children.Remove(link);
            }
            if (link2 != null)
            {
                View.Children.Remove(link2);
            }

            if (link3 != null)
            {
                View.Children.Remove(link3);
            }

            // p1 ends a 40-unit sleeve at the base. The rod starts at centered length minus half
            // the stroke minus 20; with length 600 and stroke 200, that is 480 units from the base
            // toward the top.
            Point3D p1 = basePoint.MoveAlongVector(top, 40);
            Point3D rodGrip = basePoint.MoveAlongVector(top, Motor.ActuatorCenteredLength - (Motor.ActuatorTotalStroke / 2) - 20);

            link3 = RenderingHelpers.CreateCylinderModel(Color.FromRgb(168, 168, 168),  basePoint, p1, 20, 6);
            // An invalid actuator draws its body and rod in red instead of the usual colors.
            if (!Motor.IsInvalid)
            {
                link = RenderingHelpers.CreateCylinderModel(Colors.IndianRed, p1, rodGrip, Motor.ActuatorDiameter / 2, 6);
                link2 = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, rodGrip, top, 10, 6);
            } else
            {
                link = RenderingHelpers.CreateCylinderModel(Colors.Red, p1, rodGrip, Motor.ActuatorDiameter / 2, 6);
                link2 = RenderingHelpers.CreateCylinderModel(Colors.Red, rodGrip, top, 10, 6);
            }


            View.Children.Add(link3);
            View.Children.Add(link);
            View.Children.Add(link2);

        }
        private void SetMotorPosition()
        {
            // Z is fixed at 0, so the model group moves only across the floor plane, while the
            // joints and cylinders follow the full position.
            GetModel().Transform = new TranslateTransform3D(new Vector3D(Motor.MotorPosition.X, Motor.MotorPosition.Y, 0));
            SetBillboardPosition();
            MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
            UpdateJoints();
            UpdateHitBox();
        }
        private void SetBillboardPosition()
        {
            // The label sits 100 units along negative X in motor coordinates and 70 above. With
            // motorGroup untransformed and the motor at (300,400,50), it lands at (200,400,70).
            var overlayPosition = new Point3D(-100, 0, 0);
            var animationPosition = GetAbsolutePosition(overlayPosition);
            animationPosition.Z += 70;

            Billboard.Position = animationPosition;
        }

        /// <summary>
        /// motorGroup's transform is applied first, then the outer translation. The default
        /// argument is the origin, so calling with no point gives the motor group's origin in world
        /// space.
        /// </summary>
        public Point3D GetAbsolutePosition(Point3D motorRelativePosition = default)
        {
            return GetModel().Transform.Transform(motorGroup.Transform.Transform(motorRelativePosition));
        }

        /// <summary>
        /// Raised by the OBBLink, HitboxVisibility and LabelVisibility setters, and only when a
        /// value actually changes.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
