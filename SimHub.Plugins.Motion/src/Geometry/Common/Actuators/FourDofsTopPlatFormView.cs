/*
 * Builds and animates the 3D view of a four-DOF rig's upper platform: a frame of gray cylinders, a
 * translucent seat mesh loaded from an embedded OBJ resource, and an optional center-of-rotation
 * ball. Two nested groups share the work: the outer wrapper only lifts everything to actuator 3's
 * neutral height, and the inner group carries the platform rotation. Seat-offset and
 * motor-position events rebuild the frame and then reposition it, while center-of-rotation and
 * simulation events only refresh transforms. The seat group is created once and re-added after
 * every rebuild.
 */
using SimHub.Plugins.Motion.Geometry.Common.FourDofs;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using HelixToolkit.Wpf;
using System.IO;
using System.Linq;
using Transform3D = System.Windows.Media.Media3D.Transform3D;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    public class FourDofsTopPlatFormView
    {
        private IFourDofsettings Geometry;
        private Model3DGroup view;
        private HelixViewport3D helixViewportMotorView;
        private System.Windows.Media.Media3D.GeometryModel3D L3Plan;
        /// <summary>
        /// Inner group: it holds every platform part and receives the rotation matrix, so the parts
        /// rotate about the wrapper's origin.
        /// </summary>
        private Model3DGroup TopPlatformGroup = new Model3DGroup();
        /// <summary>
        /// Outer group: its only job is the vertical lift. The lift is applied after the inner
        /// rotation because nested transforms compose from the inside out.
        /// </summary>
        private Model3DGroup TopPlatformGroupWrapper = new Model3DGroup();
        public System.Windows.Media.Media3D.GeometryModel3D CORBall { get; private set; }
        public FourDofsTopPlatFormView()
        {
        }

        public FourDofsTopPlatFormView(IFourDofsettings geometry, Model3DGroup view, HelixViewport3D helixViewportMotorView, bool showHitBoxes)
        {
            Geometry = geometry;
            this.view = view;
            this.helixViewportMotorView = helixViewportMotorView;

            TopPlatformGroupWrapper.Children.Add(TopPlatformGroup);
            view.Children.Add(TopPlatformGroupWrapper);


            // The ball is created at the origin and moved later by its own transform, so moving
            // the center of rotation never requires rebuilding it.
            CORBall = RenderingHelpers.CreateBallModel(Colors.Red, new Point3D(0, 0, 0), 40, 32);
            ObjReader modelLoader = new ObjReader(null);


            using (var objStream = new MemoryStream(global::SimHub.Plugins.Motion.Ressources.Help.RaceSeat))
            {
                Model3DGroup objGroup = modelLoader.Read(objStream);
                System.Windows.Media.Media3D.Material mat = new DiffuseMaterial(new SolidColorBrush(Colors.LightBlue) { Opacity = 0.6 });
                // One shared translucent material is set on both faces of every mesh, so the seat
                // also shows when it is seen from behind.
                foreach (var geom in objGroup.Children.OfType<GeometryModel3D>())
                {
                    geom.Material = mat;
                    geom.BackMaterial = mat;
                }
                int scale_pct = 240;
                seatModelGroup = new Model3DGroup();
                var subGroup = new Model3DGroup();

                // Create a transform group: translate first, then rotate, then scale
                var transformGroup = new Transform3DGroup();
                transformGroup.Children.Add(new TranslateTransform3D(-4.44, -0.14, -.5)); // translate first
                transformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D { Axis = new System.Windows.Media.Media3D.Vector3D(0, 0, 1), Angle = -90 }));
                transformGroup.Children.Add(new ScaleTransform3D(scale_pct, scale_pct, scale_pct)); // scale last
                subGroup.Transform = transformGroup;

                subGroup.Children.Add(objGroup);

                seatModelGroup.Children.Add(subGroup);
                TopPlatformGroup.Children.Add(seatModelGroup);
            }


            // Weak subscriptions keep the settings object and the simulation runner from holding
            // this view alive. Events that change shape rebuild the frame, and motion events only
            // move it.
            System.Windows.WeakEventManager<IFourDofsettings, System.EventArgs>.AddHandler(Geometry, "CORUpdated", (s, e) => UpdateTopPlatformPosition());
            System.Windows.WeakEventManager<IFourDofsettings, System.EventArgs>.AddHandler(Geometry, "MotorPositionUpdated", (s, e) => UpdateTopPlatform());
            System.Windows.WeakEventManager<SimHub.Plugins.Motion.Geometry.Common.Simulation.SimulationRunner, System.EventArgs>.AddHandler(Geometry.SimulationRunner, "SimulationUpdated", (s, e) => UpdateTopPlatformPosition());
            System.Windows.WeakEventManager<IFourDofsettings, System.EventArgs>.AddHandler(Geometry, "SeatOffsetUpdated", (s, e) => UpdateTopPlatform());
            // This first build fills the inner group. The transform calls need seatModelGroup,
            // which was assigned above.
            UpdateTopPlatform();
        }

        private bool showDimensions;
        private Model3DGroup seatModelGroup;

        /// <summary>
        /// Only a real change adds or removes the parts, so setting the same value twice leaves the
        /// children untouched.
        /// </summary>
        public bool ShowDimensions { get => showDimensions; set
            {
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
            } }

        internal List<HitBoxView> HitBoxesViews { get; private set; }

        private void AddDimensions()
        {
            // Removing first prevents duplicate children when the parts are already present.
            RemoveDimensions();
            if (L3Plan != null)
            {
                TopPlatformGroup.Children.Add(L3Plan);
            }
            TopPlatformGroup.Children.Add(CORBall);
        }

        private void RemoveDimensions()
        {
            if (L3Plan != null)
            {
                TopPlatformGroup.Children.Remove(L3Plan);
            }
            TopPlatformGroup.Children.Remove(CORBall);
        }

        private void UpdateTopPlatform()
        {
            // The rebuild clears the group's transforms-free content, and the position step then
            // reapplies every transform.
            UpdatePlatformCore();
            UpdateTopPlatformPosition();
        }

        private void UpdateTopPlatformPosition()
        {
            // The lift uses actuator 3's neutral Z. UpdatePlatformCore subtracts the same value,
            // so parts end up at world heights.
            TopPlatformGroupWrapper.Transform = new TranslateTransform3D(0, 0, Geometry.GetActuator(3).TopLinkConfig.NeutralPlatformPosition.Z);
            TopPlatformGroup.Transform = new MatrixTransform3D(RenderingHelpers.ConvertToMatrixTransform3D(Geometry.LastRotationMatrix));
            seatModelGroup.Transform = new TranslateTransform3D(0, Geometry.SeatYOffset, Geometry.SeatZOffset);
            CORBall.Transform = new TranslateTransform3D(Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                 Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(), Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());
        }

        private void UpdatePlatformCore()
        {
            // Clearing also drops the seat group and the ball. Both are re-added below, and the
            // ball returns only if dimensions are shown, so the toggle state survives a rebuild.
            TopPlatformGroup.Children.Clear();
            if (ShowDimensions)
            {
                TopPlatformGroup.Children.Add(CORBall);
            }

            // TopCenter is the midpoint of the floor projections of actuators 3 and 2.
            var TopCenter = RenderingHelpers.Average(Geometry.GetActuator(3).TopLinkConfig.FloorProjection, Geometry.GetActuator(2).TopLinkConfig.FloorProjection);
            // Point3D is a struct, so each assignment copies it and the Offset calls below never
            // change the point they were copied from.
            var BottomCenter = TopCenter;
            BottomCenter.Y += 0;
            var topReference = Geometry.GetActuator(0).TopLinkConfig.NeutralPlatformPosition;

            var pivot = TopCenter;
            pivot.Offset(0, 100, 0);
            var seat = pivot;
            // The seat point is 140 forward of TopCenter in Y and SeatZOffset - 40 above it in Z.
            seat.Offset(0, 40, Geometry.SeatZOffset - 40);

            Model3D TR2PivotModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, BottomCenter, pivot, 20, 32);
            Model3D PivotToSeatModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, pivot, seat, 20, 32);

            // The lateral bar spans 400 in X, centered on the seat point.
            var pivotLateralLeft = seat;
            pivotLateralLeft.Offset(-200, 0, 0);

            var pivotLateralRight = seat;
            pivotLateralRight.Offset(200, 0, 0);

            Model3D PivotLateralModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, pivotLateralLeft, pivotLateralRight, 20, 32);

            // The bar ends are dropped to actuator 0's neutral Y to make the lower cross bar.
            var BL = pivotLateralLeft;
            BL.Y = topReference.Y;
            var BR = pivotLateralRight;
            BR.Y = topReference.Y;

            Model3D PivotLateralLeftModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, pivotLateralLeft, BL, 20, 32);
            Model3D PivotLateralRightModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, pivotLateralRight, BR, 20, 32);
            Model3D LFLModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, BL, BR, 20, 32);

            var dZ = Geometry.GetActuator(3).TopLinkConfig.NeutralPlatformPosition.Z;

            var TL = BL;
            // This offsets the wrapper lift: with actuator 0 Z = 500 and actuator 3 Z = 500, TL.Z
            // is 0 locally and 500 in world space.
            TL.Z = topReference.Z - dZ;
            var TR = BR;
            TR.Z = topReference.Z - dZ;

            var TL2 = TL;
            // The top bar runs between the neutral X positions of actuators 0 and 1 rather than
            // the ±200 lateral span.
            TL2.X = Geometry.GetActuator(0).TopLinkConfig.NeutralPlatformPosition.X;
            var TR2 = TR;
            TR2.X = Geometry.GetActuator(1).TopLinkConfig.NeutralPlatformPosition.X;

            Model3D LeftModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, BL, TL, 20, 32);
            Model3D RightModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, BR, TR, 20, 32);
            Model3D TopModel = RenderingHelpers.CreateCylinderModel(Colors.DarkGray, TL2, TR2, 20, 32);

            TopPlatformGroup.Children.Add(TR2PivotModel);
            TopPlatformGroup.Children.Add(PivotToSeatModel);
            TopPlatformGroup.Children.Add(PivotLateralModel);
            TopPlatformGroup.Children.Add(PivotLateralLeftModel);
            TopPlatformGroup.Children.Add(PivotLateralRightModel);
            TopPlatformGroup.Children.Add(LFLModel);

            TopPlatformGroup.Children.Add(LeftModel);
            TopPlatformGroup.Children.Add(RightModel);
            TopPlatformGroup.Children.Add(TopModel);

            GeometryModel3D sphere = RenderingHelpers.CreateBallModel(Colors.BlueViolet, new Point3D(0, TopCenter.Y, 0), 15, 32);
            TopPlatformGroup.Children.Add(sphere);
            // The seat group keeps its own seat-offset transform, set in
            // UpdateTopPlatformPosition.
            TopPlatformGroup.Children.Add(seatModelGroup);
        }
    }
}
