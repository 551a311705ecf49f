/*
 * Draws a four-actuator motion rig in a HelixToolkit viewport: a direction arrow, one view per
 * actuator, a translucent floor slab, the top platform view, and orange dimension lines with gray
 * extension legs and text labels. Setting Geometry rebuilds the whole scene through UpdateView.
 * UpdateView then subscribes weakly to the geometry's MotorPositionUpdated event, which redraws
 * the floor and base labels, and to its simulation runner's SimulationUpdated event, which redraws
 * the top-link labels and the rear arm. ShowDimensions only attaches or detaches the already built
 * visuals. The label code indexes actuator views 0 to 3, so the geometry needs at least four
 * actuators.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common.FourDofs
{
    /// <summary>
    /// Interaction logic for FourDofsViewer.xaml
    /// </summary>
    public partial class FourDofsViewer : UserControl
    {
        /// <summary>
        /// Any change rebuilds the scene; setting null leaves the previous scene on screen because
        /// UpdateView returns early.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(IFourDofsettings), typeof(FourDofsViewer), new PropertyMetadata(null, delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FourDofsViewer).UpdateView();
        }));
        /// <summary>
        /// Toggling attaches or detaches the dimension visuals; it does nothing while Geometry is
        /// null.
        /// </summary>
        public static readonly DependencyProperty ShowDimensionsProperty = DependencyProperty.Register("ShowDimensions", typeof(bool), typeof(FourDofsViewer), new PropertyMetadata(false, (DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as FourDofsViewer).UpdateDimensionsVisibility()));

        /// <summary>
        /// No change callback is registered, so this class never reacts when the value changes.
        /// </summary>
        public static readonly DependencyProperty ShowViewCubeProperty = DependencyProperty.Register("ShowViewCube", typeof(bool), typeof(FourDofsViewer), new PropertyMetadata(true));

        public IFourDofsettings Geometry
        {
            get { return (IFourDofsettings)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public bool ShowDimensions
        {
            get { return (bool)GetValue(ShowDimensionsProperty); }
            set { SetValue(ShowDimensionsProperty, value); }
        }

        public bool ShowViewCube
        {
            get { return (bool)GetValue(ShowViewCubeProperty); }
            set { SetValue(ShowViewCubeProperty, value); }
        }

        /// <summary>
        /// Each orange line measures one distance and its billboard shows the name; the gray T2_1,
        /// T2_2, T3_1 and T3_2 lines are legs joining the measured points to the offset T2 and T3
        /// lines. UpdateView creates new instances on every rebuild.
        /// </summary>
        private BillboardTextVisual3D B1Billboard;
        private LinesVisual3D B3linesVisual3D;

        public LinesVisual3D T3_1_linesVisual3D { get; private set; }
        public LinesVisual3D T2_1_linesVisual3D { get; private set; }
        public LinesVisual3D T2_2_linesVisual3D { get; private set; }
        public LinesVisual3D T3_2_linesVisual3D { get; private set; }

        private LinesVisual3D T1linesVisual3D;
        private LinesVisual3D T2linesVisual3D;
        public LinesVisual3D T3linesVisual3D { get; private set; }
        public LinesVisual3D B2linesVisual3D { get; private set; }
        public BillboardTextVisual3D B2Billboard { get; private set; }
        private BillboardTextVisual3D B3Billboard;
        private Model3D directionArrow;
        private BillboardTextVisual3D T1Billboard;
        public BillboardTextVisual3D T2Billboard { get; private set; }

        public BillboardTextVisual3D T3Billboard { get; private set; }
        private LinesVisual3D B1linesVisual3D;
        private Model3DGroup view;
        private GeometryModel3D floor;
        private FourDofsTopPlatFormView topPlatform;
        /// <summary>
        /// Held so that each simulation update can remove the previous cylinder before adding a new
        /// one.
        /// </summary>
        private Model3D lastrearArm;
        /// <summary>
        /// Holds one view per actuator, in actuator index order, because the label methods address
        /// actuators by index 0 to 3.
        /// </summary>
        private readonly List<IActuatorView> rotaryMotorViews = new List<IActuatorView>();

        public FourDofsViewer()
        {
            InitializeComponent();
            // LookDirection is the exact negation of Position, so the camera starts aimed at the
            // origin.
            helixViewportMotorView.Camera = new PerspectiveCamera
            {
                Position = new Point3D(5.46027950179113, -12.1718810574438, 10.0769839223923),
                LookDirection = new Vector3D(-5.46027950179113, 12.1718810574438,-10.0769839223923),
                UpDirection = new Vector3D(-0.246700668638786, 0.549937268683436, 0.797939709881759),
                FieldOfView = 45
            };
            view = new Model3DGroup();
            ModelVisual3D modelVisual3D = new ModelVisual3D
            {
                Content = view
            };
            helixViewportMotorView.Children.Add(modelVisual3D);
            helixViewportMotorView.RotateGesture = new MouseGesture(MouseAction.LeftClick);
            helixViewportMotorView.PanGesture = new MouseGesture(MouseAction.RightClick);
            helixViewportMotorView.PanGesture2 = new MouseGesture(MouseAction.MiddleClick);
        }

        /// <summary>
        /// Rebuilds from scratch: clears old visuals, creates actuator views, creates the dimension
        /// visuals, computes floor and base labels, subscribes to updates, then builds the platform
        /// and applies ShowDimensions.
        /// </summary>
        private void UpdateView()
        {
            if (Geometry == null)
            {
                return;
            }

            rotaryMotorViews.Clear();
            // B1linesVisual3D is null only before the first build, when there is nothing to
            // detach.
            if (B1linesVisual3D != null)
            {
                RemoveDimensions();
            }
            view.Children.Clear();
            // Billboards are viewport children, not members of the view group, so clearing the
            // group leaves them; this removes every billboard in the viewport.
            helixViewportMotorView.Children.RemoveAll(i => i is BillboardTextVisual3D);

            // The arrow is 400 long along +Y and shifted by -200, so it runs from y = -200 to y =
            // 200 and is centred on the origin.
            directionArrow = RenderingHelpers.CreateArrowModel(Colors.Red, new Vector3D(0, 400, 0), 5, 30);
            directionArrow.Transform = new TranslateTransform3D(0, -200, 0);
            view.Children.Add(directionArrow);

            for (int i = 0; i < Geometry.GetActuatorCount(); i++)
            {
                IActuator motor = Geometry.GetActuator(i);
                // Each actuator adds its own visuals to the view group and viewport and returns
                // the view that later supplies positions and floor points.
                rotaryMotorViews.Add(motor.CreateView(view, helixViewportMotorView, false, false));
            }

            // The line visuals start with no points; the label methods fill them.
            B1linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Orange,
                Thickness = 2
            };
            B3linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Orange,
                Thickness = 2
            };
            T1linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Orange,
                Thickness = 2
            };
            T2_1_linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Gray,
                Thickness = 2
            };
            T2_2_linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Gray,
                Thickness = 2
            };
            T2linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Orange,
                Thickness = 2
            };
            T3_1_linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Gray,
                Thickness = 2
            };
            T3_2_linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Gray,
                Thickness = 2
            };
            T3linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Orange,
                Thickness = 2
            };
            B2linesVisual3D = new LinesVisual3D
            {
                Color = Colors.Orange,
                Thickness = 2
            };

            B2Billboard = RenderingHelpers.CreateDimensionBillBoard("B2");
            B1Billboard = RenderingHelpers.CreateDimensionBillBoard("B1");
            B3Billboard = RenderingHelpers.CreateDimensionBillBoard("B3");

            T1Billboard = RenderingHelpers.CreateDimensionBillBoard("T1");
            T2Billboard = RenderingHelpers.CreateDimensionBillBoard("T2");
            T3Billboard = RenderingHelpers.CreateDimensionBillBoard("T3");

            // The T1 and T3 lines stay empty until the first SimulationUpdated event runs
            // UpdateTopLinksDimensionsLabels.
            UpdateFloor();
            UpdateMotorToMotorSizeLabels();
            WeakEventManager<IFourDofsettings, EventArgs>.AddHandler(Geometry, "MotorPositionUpdated", delegate
            {
                if (Geometry != null)
                {
                    UpdateFloor();
                    UpdateMotorToMotorSizeLabels();
                }
            });

            // This subscription uses the runner held by the current Geometry.
            WeakEventManager<Simulation.SimulationRunner, EventArgs>.AddHandler(Geometry.SimulationRunner, "SimulationUpdated", delegate
            {
                if (Geometry != null)
                {
                    UpdateTopLinksDimensionsLabels(false);
                }
            });

            // Built after the actuator views so it draws into the same group and viewport.
            topPlatform = new FourDofsTopPlatFormView(Geometry, view, helixViewportMotorView, false);
            // Must run after topPlatform is assigned, because it sets the platform's
            // ShowDimensions.
            UpdateDimensionsVisibility();
        }

        /// <summary>
        /// B2 spans actuators 2 and 3 and B1 spans actuators 0 and 1. For B3, actuator 0's point
        /// takes actuator 3's X, so the line ignores the X offset; with actuator 0 at (100, 300, 0)
        /// and actuator 3 at (-100, -300, 0), p1 becomes (-100, 300, 0) and the line is 600 long.
        /// Point3D is a struct, so editing p1 leaves the actuator untouched. T2 gets the same
        /// points here, but UpdateTopLinksDimensionsLabels overwrites them on each simulation
        /// update.
        /// </summary>
        private void UpdateMotorToMotorSizeLabels()
        {
            UpdateSizeLabelPosition(rotaryMotorViews[2], rotaryMotorViews[3], B2linesVisual3D, B2Billboard);
            UpdateSizeLabelPosition(rotaryMotorViews[0], rotaryMotorViews[1], B1linesVisual3D, B1Billboard);
            var p1 = rotaryMotorViews[0].GetAbsolutePosition();
            var p2 = rotaryMotorViews[3].GetAbsolutePosition();
            p1.X= p2.X;
            UpdateSizeLabelPosition(p1, p2, B3linesVisual3D, B3Billboard);

            p1 = rotaryMotorViews[0].GetAbsolutePosition();
            p2 = rotaryMotorViews[3].GetAbsolutePosition();
            p1.X = p2.X;
            UpdateSizeLabelPosition(p1, p2, T2linesVisual3D, T2Billboard);
        }

        /// <summary>
        /// Actuator labels are hidden whichever way ShowDimensions is set.
        /// </summary>
        private void UpdateDimensionsVisibility()
        {
            if (Geometry == null)
            {
                return;
            }

            // UpdateView adds the direction arrow, and this branch re-adds or removes it, so the
            // arrow only shows while ShowDimensions is true.
            if (ShowDimensions)
            {
                AddDimensions();
            }
            else
            {
                RemoveDimensions();
            }

            foreach (IActuatorView motor in rotaryMotorViews)
            {
                motor.LabelVisibility = false;
            }

            topPlatform.ShowDimensions = ShowDimensions;
        }

        private void AddDimensions()
        {
            // Detaching first keeps a repeated call from adding the same visuals twice.
            RemoveDimensions();
            helixViewportMotorView.Children.Add(B2linesVisual3D);
            helixViewportMotorView.Children.Add(B1linesVisual3D);
            helixViewportMotorView.Children.Add(B3linesVisual3D);
            helixViewportMotorView.Children.Add(T1linesVisual3D);
            helixViewportMotorView.Children.Add(T2linesVisual3D);
            helixViewportMotorView.Children.Add(T2_1_linesVisual3D);
            helixViewportMotorView.Children.Add(T2_2_linesVisual3D);
            helixViewportMotorView.Children.Add(T3linesVisual3D);
            helixViewportMotorView.Children.Add(T3_1_linesVisual3D);
            helixViewportMotorView.Children.Add(T3_2_linesVisual3D);
            helixViewportMotorView.Children.Insert(0, B1Billboard);
            helixViewportMotorView.Children.Insert(0, B3Billboard);
            helixViewportMotorView.Children.Insert(0, B2Billboard);
            helixViewportMotorView.Children.Insert(0, T1Billboard);
            helixViewportMotorView.Children.Insert(0, T2Billboard);
            helixViewportMotorView.Children.Insert(0, T3Billboard);
            view.Children.Add(directionArrow);
        }

        /// <summary>
        /// Visuals that are not currently attached are skipped.
        /// </summary>
        private void RemoveDimensions()
        {
            helixViewportMotorView.Children.Remove(B2linesVisual3D);
            helixViewportMotorView.Children.Remove(B1linesVisual3D);
            helixViewportMotorView.Children.Remove(B3linesVisual3D);
            helixViewportMotorView.Children.Remove(T1linesVisual3D);
            helixViewportMotorView.Children.Remove(T2linesVisual3D);
            helixViewportMotorView.Children.Remove(T2_1_linesVisual3D);
            helixViewportMotorView.Children.Remove(T2_2_linesVisual3D);
            helixViewportMotorView.Children.Remove(T3linesVisual3D);
            helixViewportMotorView.Children.Remove(T3_1_linesVisual3D);
            helixViewportMotorView.Children.Remove(T3_2_linesVisual3D);
            helixViewportMotorView.Children.Remove(B1Billboard);
            helixViewportMotorView.Children.Remove(B2Billboard);
            helixViewportMotorView.Children.Remove(B3Billboard);
            helixViewportMotorView.Children.Remove(T1Billboard);
            helixViewportMotorView.Children.Remove(T2Billboard);
            helixViewportMotorView.Children.Remove(T3Billboard);
            view.Children.Remove(directionArrow);
        }

        /// <summary>
        /// Concatenates every actuator's floor points into one polygon and extrudes it 20 units
        /// downward, then lifts the slab to the geometry's FloorOffset. The previous slab is
        /// removed first so rebuilds do not stack slabs.
        /// </summary>
        private void UpdateFloor()
        {
            List<Point3D> points = new List<Point3D>();
            if (floor != null)
            {
                view.Children.Remove(floor);
            }

            foreach (IActuatorView motor in rotaryMotorViews)
            {
                points.AddAll(motor.GetFloorPoints());
            }

            double floorThickness = 20;
            MeshGeometry3D floorGeom = RenderingHelpers.ExtrudePolygon(points, -floorThickness);
            MaterialGroup floorMaterial = new MaterialGroup();
            // Dark gray at 0.8 opacity; it is also the back material, so the slab looks the same
            // from below.
            floorMaterial.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(40, 40, 40)) { Opacity = 0.8 }));
            floorMaterial.Children.Add(new SpecularMaterial(Brushes.White, 80));
            GeometryModel3D floorModel = new GeometryModel3D
            {
                Geometry = floorGeom,
                Material = floorMaterial,
                BackMaterial = floorMaterial
            };
            floorModel.Transform = new TranslateTransform3D(0, 0, Geometry.FloorOffset);
            view.Children.Add(floorModel);
            floor = floorModel;
        }

        /// <summary>
        /// T1 and T2 use neutral top-link positions passed through
        /// Geometry.TransformAbsolutePoint3D. T3 and the rear arm use current positions as they
        /// are.
        /// </summary>
        private void UpdateTopLinksDimensionsLabels(bool reversed)
        {
            // Top connection rods distances (orange)
            T1linesVisual3D.Points.Clear();

            // Both ends are raised 100 so the T1 line floats above the platform, and its label
            // sits another 80 above the midpoint.
            Point3D base0 = rotaryMotorViews[0].GetMotor().TopLinkConfig.NeutralPlatformPosition;
            base0.Z += 100;
            Point3D base1 = rotaryMotorViews[1].GetMotor().TopLinkConfig.NeutralPlatformPosition;
            base1.Z += 100;
            T1linesVisual3D.Points.Add(Geometry.TransformAbsolutePoint3D(base0));
            T1linesVisual3D.Points.Add(Geometry.TransformAbsolutePoint3D(base1));

            Point3D t1Position = RenderingHelpers.GetCenterPoint(T1linesVisual3D.Points[0], T1linesVisual3D.Points[1]);
            t1Position.Z += 80;
            T1Billboard.Position = t1Position;

            // The T2 line is 300 above actuator 3's top point, between actuator 3 and the midpoint
            // of actuators 0 and 1 in Y, at actuator 0's X. With actuator 0 and actuator 1 both at
            // Y = 400 and actuator 3 at Y = -400, T2 measures 800 before the transform. The gray
            // legs join it to the real top points.
            Point3D f1Point = rotaryMotorViews[3].GetMotor().TopLinkConfig.NeutralPlatformPosition;
            f1Point.Z += 300;
            Point3D f2Point = rotaryMotorViews[0].GetMotor().TopLinkConfig.NeutralPlatformPosition;
            f2Point.Z = f1Point.Z;
            f2Point.Y = (rotaryMotorViews[0].GetMotor().TopLinkConfig.NeutralPlatformPosition.Y + rotaryMotorViews[1].GetMotor().TopLinkConfig.NeutralPlatformPosition.Y) / 2;
            f1Point.X = f2Point.X;
            f1Point = Geometry.TransformAbsolutePoint3D(f1Point);
            f2Point = Geometry.TransformAbsolutePoint3D(f2Point);

            T2_1_linesVisual3D.Points.Clear();
            T2_1_linesVisual3D.Points.Add(Geometry.TransformAbsolutePoint3D(rotaryMotorViews[3].GetMotor().TopLinkConfig.NeutralPlatformPosition));
            T2_1_linesVisual3D.Points.Add(f1Point);

            T2linesVisual3D.Points.Clear();
            T2linesVisual3D.Points.Add(f1Point);
            T2linesVisual3D.Points.Add(f2Point);

            T2_2_linesVisual3D.Points.Clear();
            T2_2_linesVisual3D.Points.Add(f2Point);
            T2_2_linesVisual3D.Points.Add(Geometry.TransformAbsolutePoint3D(rotaryMotorViews[0].GetMotor().TopLinkConfig.NeutralPlatformPosition));

            Point3D t2Position = RenderingHelpers.GetCenterPoint(T2linesVisual3D.Points[0], T2linesVisual3D.Points[1]);
            t2Position.Z += 75;
            T2Billboard.Position = t2Position;

            // T3 is offset 200 in -Y at a Y shared by both ends, so it shows the X and Z
            // separation between the current top points of actuators 3 and 2.
            f1Point = rotaryMotorViews[3].GetMotor().TopLinkConfig.CurrentPosition;
            f1Point.Y -= 200;
            f2Point = rotaryMotorViews[2].GetMotor().TopLinkConfig.CurrentPosition;
            f2Point.Y = f1Point.Y;

            T3_1_linesVisual3D.Points.Clear();
            T3_1_linesVisual3D.Points.Add(rotaryMotorViews[3].GetMotor().TopLinkConfig.CurrentPosition);
            T3_1_linesVisual3D.Points.Add(f1Point);

            T3linesVisual3D.Points.Clear();
            T3linesVisual3D.Points.Add(f1Point);
            T3linesVisual3D.Points.Add(f2Point);

            T3_2_linesVisual3D.Points.Clear();
            T3_2_linesVisual3D.Points.Add(f2Point);
            T3_2_linesVisual3D.Points.Add(rotaryMotorViews[2].GetMotor().TopLinkConfig.CurrentPosition);

            Point3D t3Position = RenderingHelpers.GetCenterPoint(T3linesVisual3D.Points[0], T3linesVisual3D.Points[1]);
            t3Position.Z += 75;
            T3Billboard.Position = t3Position;

            // A radius-10 cylinder between the current top points of actuators 2 and 3 is rebuilt
            // on every simulation update.
            Model3D rearArm = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, rotaryMotorViews[2].GetMotor().TopLinkConfig.CurrentPosition, rotaryMotorViews[3].GetMotor().TopLinkConfig.CurrentPosition, 10);
            if (lastrearArm != null)
            {
                view.Children.Remove(lastrearArm);
            }

            view.Children.Add(rearArm);
            lastrearArm = rearArm;
        }

        private static void UpdateSizeLabelPosition(IActuatorView m1, IActuatorView m2, LinesVisual3D line, BillboardTextVisual3D label)
        {
            var p1 = m1.GetAbsolutePosition();
            var p2 = m2.GetAbsolutePosition();
            UpdateSizeLabelPosition(p1, p2, line, label);
        }

        /// <summary>
        /// Draws a straight line from p1 to p2 and puts the label 80 above its midpoint.
        /// </summary>
        private static void UpdateSizeLabelPosition(Point3D p1, Point3D p2, LinesVisual3D line, BillboardTextVisual3D label)
        {
            line.Points.Clear();
            line.Points.Add(p1);
            line.Points.Add(p2);
            Point3D b1Position = RenderingHelpers.GetCenterPoint(p1, p2);
            b1Position.Z += 80;
            label.Position = b1Position;
        }

        /// <summary>
        /// Saves the current viewport rendering to a PNG file the user chooses; cancelling the
        /// dialog saves nothing.
        /// </summary>
        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = "vp.png", DefaultExt = ".png", Filter = "PNG image|*.png" };
            if (dialog.ShowDialog() == true)
            {
                Viewport3DHelper.SaveBitmap(helixViewportMotorView.Viewport, dialog.FileName);
            }
        }
    }
}
