/*
 * Builds and updates the WPF 3D view of a hexapod's top platform: a seat model, three platform
 * bars, support tubes and optional hit boxes, the center-of-rotation ball and dimension markers.
 * The constructor nests TopPlatformGroup inside TopPlatformGroupWrapper so the wrapper carries the
 * fixed height offset and the inner group carries the live rotation. Geometry events lead either
 * to UpdateTopPlatformPosition, which only replaces transforms, or to UpdateTopPlatform, which
 * rebuilds the inner group's children through UpdatePlatformCore and then re-applies those
 * transforms. UpdatePlatformCore must run before UpdateTopPlatformPosition, because the latter
 * reads L3Plan and LastTopPlatformRadius, which the rebuild sets.
 */
using HelixToolkit.Wpf;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static SimHub.Plugins.Motion.Geometry.Common.RenderingHelpers;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    /// <summary>
    /// Keeps one set of scene objects per settings instance and rebuilds them in place, so callers
    /// keep the same groups for the whole life of the view.
    /// </summary>
    public class HexapodTopPlatFormView
    {

        /// <summary>
        /// Sets no geometry, viewport or event handlers, so none of the update paths are ready on
        /// an instance made this way.
        /// </summary>
        public HexapodTopPlatFormView()
        {
        }

        /// <summary>
        /// Red marker for the center of rotation; it stays a child of TopPlatformGroup only while
        /// ShowDimensions is true.
        /// </summary>
        public GeometryModel3D CORBall
        {
            get;
            private set;
        }

        /// <summary>
        /// L3 distance from the latest rebuild, also used to place the L2 billboard 100 units
        /// beyond it.
        /// </summary>
        public double LastTopPlatformRadius { get; private set; }

        /// <summary>
        /// The caller owns view and the viewport; this view adds its wrapper group to view and,
        /// when dimensions are shown, its billboard to the viewport.
        /// </summary>
        public HexapodTopPlatFormView(IHexapodSettings geometry, Model3DGroup view, HelixViewport3D helixViewportMotorView, bool showHitBoxes)
        {
            this.Geometry = geometry;
            this.view = view;
            this.helixViewportMotorView = helixViewportMotorView;
            this.showHitBoxes = showHitBoxes;
            // The inner group goes inside the wrapper, so the wrapper's Z offset applies on top of
            // the inner group's rotation.
            TopPlatformGroupWrapper.Children.Add(TopPlatformGroup);
            view.Children.Add(TopPlatformGroupWrapper);


            this.L2Billboard = RenderingHelpers.CreateDimensionBillBoard("L2");

            // Created once and reused by every rebuild; its position comes from
            // UpdateTopPlatformPosition.
            CORBall = RenderingHelpers.CreateBallModel(Colors.Red, new Point3D(), 40, 32);

            ObjReader reader = new ObjReader();

            // The seat mesh is read from embedded OBJ bytes, and every mesh gets one shared, 60%
            // opaque light-blue material on both faces so the seat can be seen from any side.
            using (MemoryStream s = new MemoryStream(Ressources.Help.RaceSeat))
            {



                Model3DGroup seatModel = reader.Read(s);
                Material mat = new DiffuseMaterial(new SolidColorBrush(Colors.LightBlue) { Opacity = 0.6 });
                foreach (var child in seatModel.Children.OfType<GeometryModel3D>())
                {
                    child.Material = mat;
                    child.BackMaterial = mat;
                }
                this.seatModelGroup = new Model3DGroup();
                Model3DGroup seatModelGroup = new Model3DGroup();

                // A Transform3DGroup applies its children in order, so the raw model is shifted
                // first, then turned -90° about Z, then scaled ×240. The outer seatModelGroup is
                // kept free for the seat offset translation.
                var scaling = 240;
                Transform3DGroup tg = new Transform3DGroup();
                tg.Children.Add(new TranslateTransform3D(-4.44, -0.14, -0.50));
                tg.Children.Add(new RotateTransform3D(new AxisAngleRotation3D() { Angle = -90, Axis = new Vector3D(0, 0, 1) }));
                tg.Children.Add(new ScaleTransform3D(scaling, scaling, scaling));
                seatModelGroup.Transform = tg;
                seatModelGroup.Children.Add(seatModel);

                this.seatModelGroup.Children.Add(seatModelGroup);
                TopPlatformGroup.Children.Add(this.seatModelGroup);
            }

            // Weak handlers keep the settings object from holding this view alive. COR and
            // simulation changes only move things, while motor-position and seat-offset changes
            // rebuild the scene.
            WeakEventManager<IHexapodSettings, EventArgs>.AddHandler(this.Geometry, nameof(Geometry.CORUpdated), (s, e) => UpdateTopPlatformPosition());
            WeakEventManager<IHexapodSettings, EventArgs>.AddHandler(this.Geometry, nameof(Geometry.MotorPositionUpdated), (s, e) => UpdateTopPlatform());
            WeakEventManager<SimulationRunner, EventArgs>.AddHandler(this.Geometry.SimulationRunner, nameof(Geometry.SimulationRunner.SimulationUpdated), (s, e) => UpdateTopPlatformPosition());
            WeakEventManager<IHexapodSettings, EventArgs>.AddHandler(this.Geometry, nameof(Geometry.SeatOffsetUpdated), (s, e) => UpdateTopPlatform());
            // Builds the scene once at construction, without waiting for a first event.
            UpdateTopPlatform();
        }



        private void UpdateTopPlatform()
        {
            var axisAlignmentOnMechanicalArm = this.Geometry.TopMotorToMotorLinksSpacing;
            var axisAlignmentOnTopPlatform = this.Geometry.TopLinksSpacing;

            // The rebuild comes first because the position step reads the L3Plan and
            // LastTopPlatformRadius it produces.
            UpdatePlatformCore();
            UpdateTopPlatformPosition();
        }

        private void UpdateTopPlatformPosition()
        {
            TopPlatformGroupWrapper.Transform = new TranslateTransform3D(0, 0, Geometry.PlatformDefaultZOffset);
            // Rotation goes on the inner group, so children added by a rebuild pick it up without
            // being changed themselves.
            TopPlatformGroup.Transform = new MatrixTransform3D(Geometry.LastRotationMatrix.ConvertToMatrixTransform3D());

            // The billboard lives in the viewport, not in the platform group, so its point (0,
            // radius + 100, 40) is carried by hand through L3Plan's -60° turn, the platform
            // rotation and then the height offset.
            this.L2Billboard.Position = TopPlatformGroupWrapper.Transform.Transform(this.TopPlatformGroup.Transform.Transform(this.L3Plan.Transform.Transform(new Point3D(0, (LastTopPlatformRadius + 100), 40))));
            // The ball sits inside the rotated group, so these right/front/top offsets are in
            // platform coordinates.
            CORBall.Transform = new TranslateTransform3D(
                Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());
        }

        private Model3DGroup TopPlatformGroup = new Model3DGroup();
        private Model3DGroup TopPlatformGroupWrapper = new Model3DGroup();
        private BillboardTextVisual3D L2Billboard;
        private IHexapodSettings Geometry;
        private Model3DGroup view;
        private HelixViewport3D helixViewportMotorView;
        private GeometryModel3D L3Plan;
        private bool showDimensions;
        private Model3DGroup seatModelGroup;
        private bool showHitBoxes;

        private void UpdatePlatformCore()
        {
            var axisAlignmentOnMechanicalArm = this.Geometry.TopMotorToMotorLinksSpacing;
            var axisAlignmentOnTopPlatform = this.Geometry.TopLinksSpacing;
            var triangleFlip = false;
            var addHitboxRotation = 0.0;
            // Swaps so the arm variable holds the smaller spacing. For example, 300 and 100 become
            // arm = 100 and top = 300, with triangleFlip set and the bars turned an extra 60°.
            if (axisAlignmentOnMechanicalArm > axisAlignmentOnTopPlatform)
            {
                axisAlignmentOnTopPlatform = this.Geometry.TopMotorToMotorLinksSpacing;
                axisAlignmentOnMechanicalArm = this.Geometry.TopLinksSpacing;
                triangleFlip = true;
                addHitboxRotation = -60;
            }
            // After the swap the argument is always twice the smaller spacing plus the larger: 100
            // and 300 give 500 in either order.
            var v = RenderingHelpers.ComputeTriangleVertices((axisAlignmentOnMechanicalArm * 2) + (axisAlignmentOnTopPlatform));

            Point3D p = RenderingHelpers.MoveAlongVector(v[0], v[1], axisAlignmentOnMechanicalArm);
            var L2 = p.Y;
            var width = axisAlignmentOnMechanicalArm;
            // Clearing drops the seat, the old L3Plan and CORBall, so each is added back later
            // only under its own condition.
            this.TopPlatformGroup.Children.Clear();

            if (this.ShowDimensions == true)
                this.TopPlatformGroup.Children.Add(CORBall);

            // A new list on every rebuild; it stays empty while hit boxes are hidden, and each hit
            // box gets its own group.
            this.HitBoxesViews = new List<HitBoxView>();
            if (showHitBoxes)
            {
                foreach (var hitBox in this.Geometry.HitBoxes)
                {
                    var view = new Model3DGroup();
                    var viewInfo = hitBox.GetHitBoxView(view);
                    HitBoxesViews.Add(viewInfo);
                    TopPlatformGroup.Children.Add(view);
                }
            }

            var m = new System.Numerics.Vector3(0, (float)L2 - 50, 0);

            var p1 = RenderingHelpers.CreateXCenteredBox(width, 50, 50, Brushes.AliceBlue, m);
            // The three bars sit 120° apart at -60°, -180° and -300°. With the flip
            // (addHitboxRotation = -60) they move to 0°, -120° and -240°.
            p1.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -60 - addHitboxRotation));
            var p2 = RenderingHelpers.CreateXCenteredBox(width, 50, 50, Brushes.AliceBlue, m);
            p2.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -180 - addHitboxRotation));
            var p3 = RenderingHelpers.CreateXCenteredBox(width, 50, 50, Brushes.AliceBlue, m);
            p3.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -300 - addHitboxRotation));


            // L3 is computed from the unswapped settings, so its triangle can differ from the one
            // used for the bars.
            v = RenderingHelpers.ComputeTriangleVertices(this.Geometry.TopMotorToMotorLinksSpacing * 2 + (this.Geometry.TopLinksSpacing));
            Point3D p2b = RenderingHelpers.MoveAlongVector(v[0], v[1], this.Geometry.TopMotorToMotorLinksSpacing);
            var L3 = p2b.Y;
            this.L3Plan = RenderingHelpers.CreateRectanglePlane(new Point3D(-this.Geometry.TopMotorToMotorLinksSpacing / 2, L3, 0), new Point3D(this.Geometry.TopMotorToMotorLinksSpacing / 2, L3 + 100, 0), Colors.Orange, 0.5);
            this.L3Plan.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -60));
            // A new L3Plan is made on every rebuild; RemoveDimensions can only remove the current
            // one.
            this.LastTopPlatformRadius = L3;

            this.TopPlatformGroup.Children.Add(p1);
            this.TopPlatformGroup.Children.Add(p2);
            this.TopPlatformGroup.Children.Add(p3);
            var actuatorCount = this.Geometry.GetActuatorCount();
            // With no actuators the method stops here, so the tubes, L3 plane and seat are not
            // added back to the cleared group.
            if (actuatorCount == 0)
                return;
            // Pairs actuators (0,1), (2,3) and (4,5). With triangleFlip the pairs become (1,2),
            // (3,4) and (5,0 after modulo 6), matching the bars' extra rotation.
            for (int actuatorIndex = 0; actuatorIndex < 3; actuatorIndex++)
            {
                int offset = 0;
                if (triangleFlip)
                {
                    offset = 1;
                }
                var effectiveIndex1 = ((offset + (actuatorIndex * 2)) % actuatorCount);
                var actuator0 = this.Geometry.GetActuator(effectiveIndex1);
                var effectiveIndex2 = ((1 + offset + (actuatorIndex * 2)) % actuatorCount);
                var actuator1 = this.Geometry.GetActuator(effectiveIndex2);
                var center_tube_a = RenderingHelpers.GetCenterPoint(actuator0.TopLinkConfig.FloorProjection, actuator1.TopLinkConfig.FloorProjection);
                // Each tube starts 40 units from the pair's midpoint toward the origin and rises
                // to a point 100 units in, lifted by SeatZOffset - 20. A second tube then runs
                // level from there to the Z axis.
                var tube_dir = RenderingHelpers.MoveAlongVector(center_tube_a, new Point3D(), 100);
                tube_dir.Z += Geometry.SeatZOffset - 20;
                var tube_base = RenderingHelpers.MoveAlongVector(center_tube_a, new Point3D(), 40);
                this.TopPlatformGroup.Children.Add(CreateCylinderModel(Colors.DarkGray, tube_base, tube_dir, 20, 32));
                this.TopPlatformGroup.Children.Add(CreateCylinderModel(Colors.DarkGray, tube_dir, new Point3D(0, 0, tube_dir.Z), 20, 32));
            }

            // Uses actuators 5 and 0 directly, not modulo actuatorCount. The seat support runs
            // from 500 units toward their midpoint to the seat point (0, SeatYOffset, SeatZOffset
            // - 20).
            var center_tube_b = RenderingHelpers.GetCenterPoint(this.Geometry.GetActuator(5).TopLinkConfig.FloorProjection, this.Geometry.GetActuator(0).TopLinkConfig.FloorProjection);
            var tube_dir_2 = RenderingHelpers.MoveAlongVector(new Point3D(0, 0, 0), center_tube_b, 500);
            tube_dir_2.Z += Geometry.SeatZOffset - 150;
            center_tube_b.Z += Geometry.SeatZOffset;
            tube_dir_2.Y += Geometry.SeatYOffset;

            this.TopPlatformGroup.Children.Add(CreateCylinderModel(Colors.DarkGray, tube_dir_2, new Point3D(0, Geometry.SeatYOffset, Geometry.SeatZOffset - 20), 20, 32));

            // Point3D is a struct, so these are copies that give a crossbar 300 units wide along
            // X, centered on the support's far end.
            Point3D tube_dir_2_l = tube_dir_2;
            tube_dir_2_l.X -= 150;
            Point3D tube_dir_2_r = tube_dir_2;
            tube_dir_2_r.X += 150;
            this.TopPlatformGroup.Children.Add(CreateCylinderModel(Colors.DarkGray, tube_dir_2_l, tube_dir_2_r, 20, 32));

            // The offset goes on the outer seat group, leaving the inner OBJ alignment transform
            // untouched.
            this.seatModelGroup.Transform = new TranslateTransform3D(0, Geometry.SeatYOffset, Geometry.SeatZOffset);
            if (this.ShowDimensions == true)
                this.TopPlatformGroup.Children.Add(this.L3Plan);
            this.TopPlatformGroup.Children.Add(this.seatModelGroup);
        }

        public bool ShowDimensions
        {
            get
            {
                return showDimensions;
            }
            set
            {
                // Acts only on a real change, so setting the same value twice never adds or
                // removes anything.
                if (showDimensions != value)
                {
                    showDimensions = value;
                    if (showDimensions)
                    {
                        AddDimensions();
                    }
                    else
                    {
                        RemoveDimensions();
                    }
                }
            }
        }

        internal List<HitBoxView> HitBoxesViews { get; private set; }

        private void AddDimensions()
        {
            // Removing first keeps the billboard, L3Plan and CORBall from being added twice when a
            // rebuild has already put CORBall back.
            RemoveDimensions();
            // Added to the viewport itself, so clearing TopPlatformGroup on a rebuild leaves the
            // billboard in place.
            helixViewportMotorView.Children.Insert(0, this.L2Billboard);
            if (this.L3Plan != null)
            {
                TopPlatformGroup.Children.Add(this.L3Plan);
            }
            TopPlatformGroup.Children.Add(this.CORBall);
        }
        private void RemoveDimensions()
        {
            helixViewportMotorView.Children.Remove(this.L2Billboard);
            if (this.L3Plan != null)
            {
                TopPlatformGroup.Children.Remove(this.L3Plan);
            }
            TopPlatformGroup.Children.Remove(CORBall);


        }

        /// <summary>
        /// Hit-box visibility is applied only through a full rebuild, which also replaces
        /// HitBoxesViews.
        /// </summary>
        internal void ShowHitBox()
        {
            this.showHitBoxes = true;
            UpdateTopPlatform();
        }

        internal void HideHitBox()
        {
            showHitBoxes = false;
            UpdateTopPlatform();
        }
    }
}
