/*
 * Draws a hexapod in a HelixToolkit 3D viewport and keeps the drawing in step with the settings
 * bound to Geometry. Setting Geometry rebuilds the scene: one view per actuator, a floor slab
 * under their floor points, a direction arrow, a top-platform view, and dimension lines with text
 * labels. Two weak event subscriptions then refresh parts of the scene. Motor position changes
 * redraw the floor and the motor-to-motor dimensions, and simulation updates move the top-link
 * dimensions. ShowDimensions and ShowHitBoxes only toggle items that already exist, so they rely
 * on the actuator and platform views made by the last rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using TaltaZa.Extensions;
using Colors = System.Windows.Media.Colors;
using PerspectiveCamera = System.Windows.Media.Media3D.PerspectiveCamera;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace SimHub.Plugins.Motion.Geometry.Common.Hexapods
{
    public partial class HexapodViewer : UserControl
    {
        /// <summary>
        /// Assigning a new settings object rebuilds the scene through UpdateView; assigning null
        /// leaves the current scene as it is, because UpdateView returns early.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
            "Geometry",
            typeof(IHexapodSettings),
            typeof(HexapodViewer),
            new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var viewer = d as HexapodViewer;
                viewer.UpdateView();
            }));

        public IHexapodSettings Geometry
        {
            get => (IHexapodSettings) GetValue(GeometryProperty);
            set => SetValue(GeometryProperty, value);
        }

        /// <summary>
        /// Toggling this adds or removes the dimension lines, labels and direction arrow, and
        /// passes the flag to every actuator view and the top platform.
        /// </summary>
        public static readonly DependencyProperty ShowDimensionsProperty = DependencyProperty.Register(
            "ShowDimensions",
            typeof(bool),
            typeof(HexapodViewer),
            new PropertyMetadata(false, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var viewer = d as HexapodViewer;
                viewer.UpdateDimensionsVisibility();
            }));

        public bool ShowDimensions
        {
            get => (bool) GetValue(ShowDimensionsProperty);
            set => SetValue(ShowDimensionsProperty, value);
        }


        /// <summary>
        /// Has no change callback, so nothing in this class reacts when the value changes.
        /// </summary>
        public static readonly DependencyProperty ShowViewCubeProperty = DependencyProperty.Register(
            "ShowViewCube",
            typeof(bool),
            typeof(HexapodViewer),
            new PropertyMetadata(true));

        public bool ShowViewCube
        {
            get => (bool) GetValue(ShowViewCubeProperty);
            set => SetValue(ShowViewCubeProperty, value);
        }


        /// <summary>
        /// Toggling this shows or hides the hit boxes of the top platform and of every actuator
        /// view without rebuilding the scene.
        /// </summary>
        public static readonly DependencyProperty ShowHitBoxesProperty = DependencyProperty.Register(
            "ShowHitBoxes",
            typeof(bool),
            typeof(HexapodViewer),
            new PropertyMetadata(false, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var viewer = d as HexapodViewer;
                viewer.UpdateHitVoxVisiblility();
            }));

        public bool ShowHitBoxes
        {
            get => (bool) GetValue(ShowHitBoxesProperty);
            set => SetValue(ShowHitBoxesProperty, value);
        }

        /// <summary>
        /// Dimension visuals are recreated on every rebuild. The L1 line goes with the L3 label,
        /// the L2 line with the L4 label, and the L4 line with the L1 label. The L5 line and the L5
        /// label go together.
        /// </summary>
        private BillboardTextVisual3D NewL3Billboard;
        private LinesVisual3D L2linesVisual3D;
        private LinesVisual3D L4linesVisual3D;
        private LinesVisual3D L5linesVisual3D;
        private BillboardTextVisual3D NewL4Billboard;
        private BillboardTextVisual3D NewL1BillBoard;
        private BillboardTextVisual3D NewL5Billboard;
        private LinesVisual3D L1linesVisual3D;

        /// <summary>
        /// Root model group, created once and cleared on each rebuild; it is the group passed to
        /// each actuator and platform view when they are created.
        /// </summary>
        private Model3DGroup view;
        /// <summary>
        /// Kept so the next UpdateFloor can remove the previous slab before adding a new one.
        /// </summary>
        private GeometryModel3D floor;
        /// <summary>
        /// Added and removed together with the dimension visuals, so it stays in the scene only
        /// while ShowDimensions is on.
        /// </summary>
        private Model3D directionArrow;

        /// <summary>
        /// Holds one view per actuator, in Geometry order. The label code reads indices 0 to 2 and
        /// 5, so the top-link update needs at least six entries.
        /// </summary>
        private readonly List<IActuatorView> rotaryMotorViews = new List<IActuatorView>();
        private HexapodTopPlatFormView topPlatform;

        public HexapodViewer()
        {
            InitializeComponent();

            // The look direction is the exact negation of the position, so the camera starts aimed
            // at the origin.
            helixViewportMotorView.Camera = new PerspectiveCamera
            {
                Position = new Point3D(5.46027950179113, -12.1718810574438, 10.0769839223923),
                LookDirection = new Vector3D(-5.46027950179113, 12.1718810574438, -10.0769839223923),
                UpDirection = new Vector3D(-0.246700668638786, 0.549937268683436, 0.797939709881759),
                FieldOfView = 45
            };

            // A single container visual wraps the model group, so later changes to view show up
            // without touching the viewport children again.
            view = new Model3DGroup();
            var container = new ModelVisual3D { Content = view };
            helixViewportMotorView.Children.Add(container);

            // Left drag rotates; right drag and middle drag both pan.
            helixViewportMotorView.RotateGesture = new MouseGesture(MouseAction.LeftClick);
            helixViewportMotorView.PanGesture = new MouseGesture(MouseAction.RightClick);
            helixViewportMotorView.PanGesture2 = new MouseGesture(MouseAction.MiddleClick);
        }

        /// <summary>
        /// Tears down the previous scene and builds a new one from Geometry. The order matters: the
        /// floor and the L1 and L2 lines read the actuator views. The closing
        /// UpdateDimensionsVisibility call then decides whether the arrow and dimension visuals
        /// stay.
        /// </summary>
        private void UpdateView()
        {
            if (Geometry == null)
            {
                // no update needed
                return;
            }

            rotaryMotorViews.Clear();

            // A non-null line means a previous rebuild made dimension visuals. They are taken out
            // of the viewport before their fields are replaced; otherwise the old instances would
            // stay on screen with no reference left to remove them.
            if (L1linesVisual3D != null)
            {
                RemoveDimensions();
            }

            view.Children.Clear();
            // Also clears billboard labels that the viewport still holds from the previous build.
            helixViewportMotorView.Children.RemoveAll(i => i is BillboardTextVisual3D);
            directionArrow = Motion.Geometry.Common.RenderingHelpers.CreateArrowModel(Colors.Red, new Vector3D(0, 400, 0), 5,
                30.0);
            // The offset is half of the 400-unit length given along Y.
            directionArrow.Transform = new TranslateTransform3D(0, -200, 0);
            view.Children.Add(directionArrow);


            // Each actuator builds its own view into the shared group and viewport, receiving the
            // current dimension and hit-box flags.
            for (var i = 0; i < Geometry.GetActuatorCount(); i++)
            {
                var motor = Geometry.GetActuator(i);
                rotaryMotorViews.Add(motor.CreateView(view, helixViewportMotorView, ShowDimensions, ShowHitBoxes));
            }


            // The new dimension visuals are created here but not added yet;
            // UpdateDimensionsVisibility adds them when ShowDimensions is on.
            L1linesVisual3D = new LinesVisual3D {Color = Colors.Orange};
            L2linesVisual3D = new LinesVisual3D {Color = Colors.Orange};
            L4linesVisual3D = new LinesVisual3D {Color = Colors.Orange};
            L5linesVisual3D = new LinesVisual3D {Color = Colors.Orange};
            NewL3Billboard = Motion.Geometry.Common.RenderingHelpers.CreateDimensionBillBoard("L3");
            NewL4Billboard = Motion.Geometry.Common.RenderingHelpers.CreateDimensionBillBoard("L4");
            NewL1BillBoard = Motion.Geometry.Common.RenderingHelpers.CreateDimensionBillBoard("L1");
            NewL5Billboard = Motion.Geometry.Common.RenderingHelpers.CreateDimensionBillBoard("L5");
            // Needs the actuator views filled above, since the floor polygon and the L1 and L2
            // lines come from them.
            UpdateFloor();
            UpdateMotorToMotorSizeLabels();

            // The weak subscription leaves the settings object without a strong reference to this
            // control. Each rebuild adds new handlers for the new Geometry.
            WeakEventManager<IHexapodSettings, EventArgs>.AddHandler(Geometry, nameof(Geometry.MotorPositionUpdated),
                (s, e) =>
                {
                    if (Geometry != null)
                    {
                        UpdateFloor();
                        UpdateMotorToMotorSizeLabels();
                    }
                });

            // The L4 and L5 lines get points only here, so they stay empty until the simulation
            // runner raises its first update.
            WeakEventManager<SimulationRunner, EventArgs>.AddHandler(Geometry.SimulationRunner, nameof(Geometry.SimulationRunner.SimulationUpdated), (s, e) =>
            {
                if (Geometry != null)
                {
                    UpdateTopLinksDimensionsLabels(false);
                }
            });
            // Created after the event wiring and before the visibility pass, which sets its
            // ShowDimensions flag.
            topPlatform = new HexapodTopPlatFormView(Geometry, view, helixViewportMotorView, ShowHitBoxes);
            UpdateDimensionsVisibility();
        }


        /// <summary>
        /// The L1 line joins actuators 0 and 1 and carries the L3 label; the L2 line joins
        /// actuators 1 and 2 and carries the L4 label.
        /// </summary>
        private void UpdateMotorToMotorSizeLabels()
        {
            UpdateSizeLabelPosition(rotaryMotorViews[0],rotaryMotorViews[1], L1linesVisual3D, NewL3Billboard);
            UpdateSizeLabelPosition(rotaryMotorViews[1], rotaryMotorViews[2], L2linesVisual3D, NewL4Billboard);
        }

        /// <summary>
        /// Returns early when no Geometry is set, for instance before the first rebuild, when
        /// topPlatform is still null.
        /// </summary>
        private void UpdateHitVoxVisiblility()
        {
            if (Geometry == null)
            {
                return;
            }

            if (ShowHitBoxes)
            {
                topPlatform.ShowHitBox();
            }
            else
            {
                topPlatform.HideHitBox();
            }

            foreach (var m in rotaryMotorViews)
            {
                m.HitboxVisibility = ShowHitBoxes;
            }
        }


        /// <summary>
        /// Runs on its own flag change and at the end of each rebuild.
        /// </summary>
        private void UpdateDimensionsVisibility()
        {
            if (Geometry == null)
            {
                return;
            }

            if (ShowDimensions)
            {
                AddDimensions();
            }
            else
            {
                RemoveDimensions();
            }

            foreach (var m in rotaryMotorViews)
            {
                m.LabelVisibility = ShowDimensions;
            }

            topPlatform.ShowDimensions = ShowDimensions;
        }

        /// <summary>
        /// Removing first means repeated calls do not add the same visuals twice.
        /// </summary>
        private void AddDimensions()
        {
            RemoveDimensions();
            helixViewportMotorView.Children.Add(L1linesVisual3D);
            helixViewportMotorView.Children.Add(L2linesVisual3D);
            helixViewportMotorView.Children.Add(L4linesVisual3D);
            helixViewportMotorView.Children.Add(L5linesVisual3D);
            // The labels are inserted at the front of the viewport children, while the lines are
            // appended at the end.
            helixViewportMotorView.Children.Insert(0, NewL3Billboard);
            helixViewportMotorView.Children.Insert(0, NewL4Billboard);
            helixViewportMotorView.Children.Insert(0, NewL1BillBoard);
            helixViewportMotorView.Children.Insert(0, NewL5Billboard);
            view.Children.Add(directionArrow);
        }

        /// <summary>
        /// Remove returns false for an item the collection does not hold, so this can run whether
        /// or not the visuals were added.
        /// </summary>
        private void RemoveDimensions()
        {
            helixViewportMotorView.Children.Remove(L1linesVisual3D);
            helixViewportMotorView.Children.Remove(L2linesVisual3D);
            helixViewportMotorView.Children.Remove(L4linesVisual3D);
            helixViewportMotorView.Children.Remove(L5linesVisual3D);
            helixViewportMotorView.Children.Remove(NewL3Billboard);
            helixViewportMotorView.Children.Remove(NewL4Billboard);
            helixViewportMotorView.Children.Remove(NewL1BillBoard);
            helixViewportMotorView.Children.Remove(NewL5Billboard);
            view.Children.Remove(directionArrow);
        }

        /// <summary>
        /// Rebuilds the floor slab from the floor points of every actuator view. It passes -20 as
        /// the extrusion height and lifts the result by Geometry.FloorOffset along Z.
        /// </summary>
        private void UpdateFloor()
        {
            var points = new List<Point3D>();
            if (this.floor != null)
            {
                view.Children.Remove(this.floor);
            }

            foreach (var m in rotaryMotorViews)
            {
                points.AddAll(m.GetFloorPoints());
            }

            var floorHeight = 20;
            var geometry = Motion.Geometry.Common.RenderingHelpers.ExtrudePolygon(points, -floorHeight);

            var group = new MaterialGroup();
            // Dark grey at 0.8 opacity with a white specular highlight. The same material group is
            // used for both faces, so the slab renders from above and below.
            group.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(40, 40, 40)) { Opacity = 0.8 }));
            group.Children.Add(new SpecularMaterial(Brushes.White, 80));
            var floor = new GeometryModel3D
            {
                Geometry = geometry,
                Material = group,
                BackMaterial = group
            };

            floor.Transform = new TranslateTransform3D(0, 0, Geometry.FloorOffset);
            view.Children.Add(floor);
            this.floor = floor;

        }

        /// <summary>
        /// Sets the L4 line between the top links of actuators 5 and 0, or 4 and 5 when reversed.
        /// Sets the L5 line along actuator 5 from its size start to its top link, and puts the L1
        /// label above the L4 line. Only false is passed within this class.
        /// </summary>
        private void UpdateTopLinksDimensionsLabels(bool reversed)
        {
            L4linesVisual3D.Points.Clear();
            if (!reversed)
            {

                L4linesVisual3D.Points.Add(rotaryMotorViews[5].GetMotor().TopLinkConfig.CurrentPosition);
                L4linesVisual3D.Points.Add(rotaryMotorViews[0].GetMotor().TopLinkConfig.CurrentPosition);
            }
            else
            {
                L4linesVisual3D.Points.Add(rotaryMotorViews[4].GetMotor().TopLinkConfig.CurrentPosition);
                L4linesVisual3D.Points.Add(rotaryMotorViews[5].GetMotor().TopLinkConfig.CurrentPosition);

            }
            var position = Motion.Geometry.Common.RenderingHelpers.GetCenterPoint(rotaryMotorViews[5].GetSizeStart(), rotaryMotorViews[5].GetMotor().TopLinkConfig.CurrentPosition);
            // The label sits 75 units toward -X from the midpoint, beyond the L5 line, which is
            // drawn 40 units toward -X.
            position.X -= 75;
            NewL5Billboard.Position = position;

            // Point3D is a value type, so shifting s and e moves only these copies and not the
            // actuator's own positions.
            var s = rotaryMotorViews[5].GetSizeStart();
            var e = rotaryMotorViews[5].GetMotor().TopLinkConfig.CurrentPosition;
            s.X -= 40;
            e.X -= 40;
            L5linesVisual3D.Points.Clear();
            L5linesVisual3D.Points.Add(s);
            L5linesVisual3D.Points.Add(e);

            // The two points just added make indices 0 and 1 valid here.
            var mid = Motion.Geometry.Common.RenderingHelpers.GetCenterPoint(L4linesVisual3D.Points[0], L4linesVisual3D.Points[1]);
            mid.Z += 40;
            NewL1BillBoard.Position = mid;
        }

        /// <summary>
        /// Draws a line between the absolute positions of two actuators and places the label 40
        /// units in Z above the point GetCenterPoint returns for them.
        /// </summary>
        private static void UpdateSizeLabelPosition(IActuatorView m1, IActuatorView m2, LinesVisual3D line, BillboardTextVisual3D label)
        {
            var s = m1.GetAbsolutePosition();
            var e = m2.GetAbsolutePosition();
            line.Points.Clear();
            line.Points.Add(s);
            line.Points.Add(e);
            var mid = Motion.Geometry.Common.RenderingHelpers.GetCenterPoint(s, e);
            mid.Z += 40;
            label.Position = mid;
        }

        /// <summary>
        /// Saves the current viewport as a PNG file chosen through a save dialog. ShowDialog
        /// returns a nullable bool, so comparing with true skips both cancel and null.
        /// </summary>
        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = "vp.png", DefaultExt = ".png", Filter = "PNG image|*.png" };
            if (dialog.ShowDialog() == true)
            {
                helixViewportMotorView.Viewport.SaveBitmap(dialog.FileName);
            }
        }
    }
}
