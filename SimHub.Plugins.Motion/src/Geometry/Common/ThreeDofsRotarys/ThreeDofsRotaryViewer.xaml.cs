/*
 * Draws a rotary actuator rig in a Helix 3D viewport from an IThreeDofsRotarySettings geometry.
 * Setting Geometry rebuilds the scene: one view per actuator inside a shared Model3DGroup, plus a
 * direction arrow, a floor slab under the actuators' floor points, and orange dimension lines with
 * text billboards. Two weak event subscriptions keep it current. Motor moves refresh the floor and
 * the motor-to-motor lines, and each simulation step moves the top-link lines and labels.
 * ShowDimensions and ShowHitBoxes add, remove or hide extras without a rebuild.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TaltaZa.Extensions;


namespace SimHub.Plugins.Motion.Geometry.Common.ThreeDofsRotarys
{
    /// <summary>
    /// Interaction logic for ThreeDofsRotaryViewer.xaml
    /// </summary>
    public partial class ThreeDofsRotaryViewer : UserControl
    {
        #region DependencyProperty

        public IThreeDofsRotarySettings Geometry
        {
            get { return (IThreeDofsRotarySettings)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        /// <summary>
        /// Every assignment of a new Geometry triggers a full UpdateView rebuild; a null value
        /// returns early and leaves the old scene in place.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
                DependencyProperty.Register("Geometry", typeof(IThreeDofsRotarySettings), typeof(ThreeDofsRotaryViewer), new PropertyMetadata(null, (d, e) =>
                {
                    (d as ThreeDofsRotaryViewer).UpdateView();
                }));

        public bool ShowDimensions
        {
            get { return (bool)GetValue(ShowDimensionsProperty); }
            set { SetValue(ShowDimensionsProperty, value); }
        }

        /// <summary>
        /// Toggling adds or removes the dimension visuals and shows or hides each actuator's
        /// labels; it does not rebuild the scene.
        /// </summary>
        public static readonly DependencyProperty ShowDimensionsProperty =
                DependencyProperty.Register("ShowDimensions", typeof(bool), typeof(ThreeDofsRotaryViewer), new PropertyMetadata(false, (d, e) =>
                {
                    (d as ThreeDofsRotaryViewer).UpdateDimensionsVisibility();
                }));

        public bool ShowViewCube
        {
            get { return (bool)GetValue(ShowViewCubeProperty); }
            set { SetValue(ShowViewCubeProperty, value); }
        }

        /// <summary>
        /// No change callback is registered, so nothing in this class reacts to this value.
        /// </summary>
        public static readonly DependencyProperty ShowViewCubeProperty =
                DependencyProperty.Register("ShowViewCube", typeof(bool), typeof(ThreeDofsRotaryViewer), new PropertyMetadata(true));

        public bool ShowHitBoxes
        {
            get { return (bool)GetValue(ShowHitBoxesProperty); }
            set { SetValue(ShowHitBoxesProperty, value); }
        }

        public static readonly DependencyProperty ShowHitBoxesProperty =
                DependencyProperty.Register("ShowHitBoxes", typeof(bool), typeof(ThreeDofsRotaryViewer), new PropertyMetadata(false, (d, e) =>
                {
                    (d as ThreeDofsRotaryViewer).UpdateHitVoxVisiblility();
                }));

        #endregion
        #region privateFields

        /// <summary>
        /// Filled in actuator index order by UpdateView; the label methods pick views by list
        /// position, so that order must be kept.
        /// </summary>
        private List<Actuators.IActuatorView> rotaryMotorViews = new List<Actuators.IActuatorView>();

        private BillboardTextVisual3D NewL3Billboard;
        private LinesVisual3D L2linesVisual3D;
        private LinesVisual3D L4linesVisual3D;
        private LinesVisual3D L5linesVisual3D;
        private BillboardTextVisual3D NewL4Billboard;
        private BillboardTextVisual3D NewL1BillBoard;
        private BillboardTextVisual3D NewL5Billboard;
        private LinesVisual3D L1linesVisual3D;
        /// <summary>
        /// Root group for the rig models; it is wrapped once in a ModelVisual3D in the constructor
        /// and then only has its children replaced.
        /// </summary>
        private Model3DGroup view;
        private GeometryModel3D floor = null;
        private Model3D directionArrow = null;
        #endregion

        public ThreeDofsRotaryViewer()
        {
            InitializeComponent();

            // LookDirection is exactly the negated Position, so the camera starts aimed at the
            // world origin.
            helixViewportMotorView.Camera = new PerspectiveCamera
            {
                Position = new Point3D(5.46027950179113, -12.1718810574438, 10.0769839223923),
                LookDirection = new Vector3D(-5.46027950179113, 12.1718810574438, -10.0769839223923),
                UpDirection = new Vector3D(-0.246700668638786, 0.549937268683436, 0.797939709881759),
                FieldOfView = 45
            };

            view = new Model3DGroup();

            // Display the main visual3d.
            var mainVisual3D = new ModelVisual3D { Content = view };
            helixViewportMotorView.Children.Add(mainVisual3D);

            // Left-drag rotates, and either right- or middle-drag pans.
            helixViewportMotorView.RotateGesture = new MouseGesture(MouseAction.LeftClick);
            helixViewportMotorView.PanGesture = new MouseGesture(MouseAction.RightClick);
            helixViewportMotorView.PanGesture2 = new MouseGesture(MouseAction.MiddleClick);
        }

        #region Private methodes

        /// <summary>
        /// Rebuilds the whole scene from Geometry. The steps must run in this order: clear the old
        /// views, add the arrow and the actuator views, create fresh line and billboard objects,
        /// then place them from the views. UpdateDimensionsVisibility runs last so the new objects
        /// end up attached or removed to match ShowDimensions.
        /// </summary>
        private void UpdateView()
        {
            if (Geometry == null) return;

            rotaryMotorViews.Clear();
            view.Children.Clear();

            // Dimension billboards and lines are added straight to the viewport rather than to the view
            // group, so they have to be cleared here or they would pile up on each rebuild.
            helixViewportMotorView.Children.RemoveAll(i => i is BillboardTextVisual3D || i == L1linesVisual3D || i == L2linesVisual3D || i == L4linesVisual3D || i == L5linesVisual3D); //Removing BillBoards and dimension lines


            //Direction Arrown
            directionArrow = RenderingHelpers.CreateArrowModel(Colors.Red, new Vector3D(0, 400, 0), 5, 30);
            // The arrow points 400 along +Y; shifting it back 200, half that length, centres it on
            // the origin when the arrow model starts at the origin.
            directionArrow.Transform = new TranslateTransform3D(0, -200, 0);
            view.Children.Add(directionArrow);


            for (int i = 0; i < Geometry.GetActuatorCount(); i++)
            {
                var motor = Geometry.GetActuator(i);

                // Each actuator builds its own models into the shared group and viewport, using
                // the current dimension and hitbox flags.
                rotaryMotorViews.Add(motor.CreateView(view, helixViewportMotorView, ShowDimensions, ShowHitBoxes));
            }

            L1linesVisual3D = new LinesVisual3D { Color = Colors.Orange };
            L2linesVisual3D = new LinesVisual3D { Color = Colors.Orange };
            L4linesVisual3D = new LinesVisual3D { Color = Colors.Orange };
            L5linesVisual3D = new LinesVisual3D { Color = Colors.Orange };

            NewL3Billboard = RenderingHelpers.CreateDimensionBillBoard("L3");
            NewL4Billboard = RenderingHelpers.CreateDimensionBillBoard("L4");
            NewL1BillBoard = RenderingHelpers.CreateDimensionBillBoard("L1");
            NewL5Billboard = RenderingHelpers.CreateDimensionBillBoard("L5");


            UpdateFloor();
            UpdateMotorToMotorSizeLabels();
            // A weak subscription lets the geometry object fire events without keeping this
            // control alive. The handler checks Geometry again because it may since have been set
            // to null.
            WeakEventManager<IThreeDofsRotarySettings, EventArgs>.AddHandler(Geometry, nameof(Geometry.MotorPositionUpdated), (s, e) =>
            {
                if (Geometry == null) return;

                UpdateFloor();
                UpdateMotorToMotorSizeLabels();
            });

            WeakEventManager<Simulation.SimulationRunner, EventArgs>.AddHandler(Geometry.SimulationRunner, nameof(Geometry.SimulationRunner.SimulationUpdated), (s, e) =>
            {
                if (Geometry == null) return;

                UpdateTopLinksDimensionsLabels(false);
            });

            UpdateDimensionsVisibility();
        }

        /// <summary>
        /// Needs at least three actuator views. L1 joins the views at index 0 and 1 and is labelled
        /// L3; L2 joins index 1 and 2 and is labelled L4.
        /// </summary>
        private void UpdateMotorToMotorSizeLabels()
        {
            UpdateSizeLabelPosition(rotaryMotorViews[0], rotaryMotorViews[1], L1linesVisual3D, NewL3Billboard);
            UpdateSizeLabelPosition(rotaryMotorViews[1], rotaryMotorViews[2], L2linesVisual3D, NewL4Billboard);
        }
        private void UpdateHitVoxVisiblility()
        {
            if (Geometry == null) return;

            foreach (var m in rotaryMotorViews)
            {
                m.HitboxVisibility = ShowHitBoxes;
            }
        }
        /// <summary>
        /// Switches the viewport-level dimension visuals and every actuator's own labels together.
        /// The direction arrow is also added or removed here, so it shows only while dimensions are
        /// shown.
        /// </summary>
        private void UpdateDimensionsVisibility()
        {
            if (Geometry == null) return;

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

        }
        /// <summary>
        /// Removing first makes this idempotent, so calling it twice never adds the same visual to
        /// the viewport twice.
        /// </summary>
        private void AddDimensions()
        {
            RemoveDimensions();

            helixViewportMotorView.Children.Add(L1linesVisual3D);
            helixViewportMotorView.Children.Add(L2linesVisual3D);

            helixViewportMotorView.Children.Add(L4linesVisual3D);
            helixViewportMotorView.Children.Add(L5linesVisual3D);

            helixViewportMotorView.Children.Insert(0, NewL3Billboard);
            helixViewportMotorView.Children.Insert(0, NewL4Billboard);

            helixViewportMotorView.Children.Insert(0, NewL1BillBoard);
            helixViewportMotorView.Children.Insert(0, NewL5Billboard);

            view.Children.Add(directionArrow);
        }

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
        /// Replaces the previous floor model, if any, so only one floor is ever in the group. The
        /// outline joins the floor points of every actuator view in list order. It is extruded by
        /// -20, given a semi-transparent dark grey diffuse material with a white specular highlight
        /// on both faces, and moved to Geometry.FloorOffset on Z.
        /// </summary>
        private void UpdateFloor()
        {
            List<Point3D> points = new List<Point3D>();
            if (this.floor != null)
            {
                view.Children.Remove(this.floor);
            }

            foreach (var m in rotaryMotorViews)
            {
                points.AddAll(m.GetFloorPoints());
            }
            double extrudeThickness = 20;
            MeshGeometry3D mesh = RenderingHelpers.ExtrudePolygon(points, -extrudeThickness);

            var mg = new MaterialGroup();
            mg.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(40, 40, 40)) { Opacity = .8 }));
            mg.Children.Add(new SpecularMaterial(Brushes.White, 80));

            var floor = new GeometryModel3D
            {
                Geometry = mesh,
                Material = mg,
                BackMaterial = mg,
                Transform = new TranslateTransform3D(0, 0, Geometry.FloorOffset)
            };


            view.Children.Add(floor);

            this.floor = floor;
        }
        /// <summary>
        /// Recomputes the top-link dimensions from the current top-link positions; the simulation
        /// update handler always calls it with reversed set to false. The L4 line joins two
        /// top-link points, and the L1 billboard sits above its midpoint. The L5 line runs from
        /// view 5's size start to its top link, drawn 40 to the left in X, with the L5 billboard 75
        /// to the left of their centre.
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

            //left side
            Point3D left_side_label_position = RenderingHelpers.GetCenterPoint(rotaryMotorViews[5].GetSizeStart(), rotaryMotorViews[5].GetMotor().TopLinkConfig.CurrentPosition);

            // The label is pushed further left (75) than the line (40) so the text sits beside the
            // line instead of on it.
            left_side_label_position.X -= 75;
            NewL5Billboard.Position = left_side_label_position;


            Point3D left_side_motor_position = rotaryMotorViews[5].GetSizeStart();
            Point3D left_side_toppoint_position = rotaryMotorViews[5].GetMotor().TopLinkConfig.CurrentPosition;
            left_side_motor_position.X -= 40;
            left_side_toppoint_position.X -= 40;

            L5linesVisual3D.Points.Clear();

            L5linesVisual3D.Points.Add(left_side_motor_position);
            L5linesVisual3D.Points.Add(left_side_toppoint_position);


            Point3D point = RenderingHelpers.GetCenterPoint(L4linesVisual3D.Points[0], L4linesVisual3D.Points[1]);
            point.Z += 40;

            NewL1BillBoard.Position = point;
        }

        /// <summary>
        /// Draws a line between two actuators' absolute positions. It then places the label at the
        /// centre point of the two, lifted 40 on Z so it floats above the line.
        /// </summary>
        private static void UpdateSizeLabelPosition(Actuators.IActuatorView m1, Actuators.IActuatorView m2, LinesVisual3D line, BillboardTextVisual3D label)
        {
            var p1 = m1.GetAbsolutePosition();
            var p2 = m2.GetAbsolutePosition();

            line.Points.Clear();
            line.Points.Add(p1);
            line.Points.Add(p2);

            var labelp = RenderingHelpers.GetCenterPoint(p1, p2);
            labelp.Z += 40;
            label.Position = labelp;
        }
        #endregion
    }
}
