/*
 * Builds and maintains the 3D model of a three-DoF rotary top platform inside a Helix viewport.
 * The model has three bars, handles leading up to a seat, a seat mesh loaded from an embedded OBJ
 * resource, optional hit boxes, and dimension aids: an L2 billboard, an L3 plane and a
 * centre-of-rotation ball. The constructor wires the groups into the view, loads the seat,
 * subscribes to geometry and simulation events, then builds once. Motor and seat changes rebuild
 * every child through UpdateTopPlatform. Centre-of-rotation and simulation updates only reapply
 * transforms through UpdateTopPlatformPosition.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.Common.ThreeDofsRotarys;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using System.Windows;
using System.IO;
using System.Numerics;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    public class ThreeDofsRotaryTopPlatFormView
    {
        /// <summary>
        /// This lives in the viewport's children rather than the platform group, so it does not
        /// follow the platform's transforms and its position is computed by hand in
        /// UpdateTopPlatformPosition.
        /// </summary>
        private BillboardTextVisual3D L2Billboard;
        private IThreeDofsRotarySettings Geometry;
        private Model3DGroup view;
        private HelixViewport3D helixViewportMotorView;
        /// <summary>
        /// Recreated on every rebuild and null until the first one, which is why AddDimensions and
        /// RemoveDimensions check it.
        /// </summary>
        GeometryModel3D L3Plan;

        /// <summary>
        /// Set to the Y of a point lying TopMotorToMotorLinksSpacing along the first triangle edge;
        /// the L2 billboard is placed 100 beyond it.
        /// </summary>
        public double LastTopPlatformRadius { get; private set; }

        /// <summary>
        /// Holds every platform part and receives the rotation matrix. The wrapper contains it and
        /// receives only the Z offset, so the platform is rotated before it is lifted.
        /// </summary>
        Model3DGroup TopPlatformGroup = new Model3DGroup();
        Model3DGroup TopPlatformGroupWrapper = new Model3DGroup();
        private bool showDimensions;
        private Model3DGroup seatModelGroup;
        private bool showHitBoxes;

        /// <summary>
        /// The rebuild must come first, because the positioning step reads the new L3Plan and
        /// LastTopPlatformRadius.
        /// </summary>
        private void UpdateTopPlatform()
        {
            _ = Geometry.TopMotorToMotorLinksSpacing;
            _ = Geometry.TopLinksSpacing;
            UpdatePlatformCore();
            UpdateTopPlatformPosition();
        }

        /// <summary>
        /// Reapplies transforms without rebuilding anything, and needs L3Plan to exist. The
        /// billboard point (0, radius + 100, 40) is mapped through the plane's rotation, then the
        /// platform rotation, then the Z offset, so the billboard follows the plane although it is
        /// not a child of these groups.
        /// </summary>
        private void UpdateTopPlatformPosition()
        {
            TopPlatformGroupWrapper.Transform = new TranslateTransform3D(0, 0, Geometry.PlatformDefaultZOffset);
            TopPlatformGroup.Transform = new MatrixTransform3D(Geometry.LastRotationMatrix.ConvertToMatrixTransform3D());
            L2Billboard.Position = TopPlatformGroupWrapper.Transform.Transform(TopPlatformGroup.Transform.Transform(L3Plan.Transform.Transform(new Point3D(0,LastTopPlatformRadius + 100,40))));

            // Right, front and top offsets map to X, Y and Z. The ball is inside TopPlatformGroup
            // when shown, so the platform rotation applies to it as well.
            CORBall.Transform = new TranslateTransform3D(Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(), Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(), Geometry.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());
        }
        /// <summary>
        /// The smaller spacing always becomes the bar length. If TopMotorToMotorLinksSpacing is
        /// larger, the two values are swapped, actuator pairing shifts by one, and the bars turn by
        /// a further 60 degrees. For example, spacings of 300 and 100 become an axis of 100 and a
        /// triangle of 300, with the bars at 0, -120 and -240 degrees.
        /// </summary>
        private void UpdatePlatformCore()
        {
            var linkSpacingAxis = Geometry.TopMotorToMotorLinksSpacing;
            var linkSpacingTriangle = Geometry.TopLinksSpacing;

            bool invert = false;
            double offsetAngle = 0;
            if (linkSpacingAxis > linkSpacingTriangle)
            {
                linkSpacingTriangle = Geometry.TopMotorToMotorLinksSpacing;
                linkSpacingAxis = Geometry.TopLinksSpacing;
                invert = true;
                offsetAngle = -60;
            }
            // The triangle side is twice the axis spacing plus the triangle spacing, e.g. 100 and
            // 300 give 500. The Y of the point lying the axis spacing along the first edge sets
            // how far out the bars sit.
            var points= RenderingHelpers.ComputeTriangleVertices(linkSpacingAxis * 2 + linkSpacingTriangle);


            var L3point = RenderingHelpers.MoveAlongVector(points[0], points[1], linkSpacingAxis);
            var L3 = L3point.Y;
            var Offset = linkSpacingAxis;
            // Clearing also removes the seat group, the ball and L3Plan, which are added back
            // further down. HitBoxesViews is replaced each time, so earlier views are dropped.
            TopPlatformGroup.Children.Clear();
            if (ShowDimensions) {
                TopPlatformGroup.Children.Add(CORBall);
            }
            HitBoxesViews = new List<HitBoxView>();

            if (showHitBoxes)
            {
                foreach(var hitBox in Geometry.HitBoxes)
                {
                    var group = new Model3DGroup();
                    var hitBoxView = hitBox.GetHitBoxView(group);
                    HitBoxesViews.Add(hitBoxView);
                    TopPlatformGroup.Children.Add(group);
                }
            }
            

            // Each bar is an X-centred box, Offset long and 50 by 50, set 50 inside L3. The three
            // copies are turned 120 degrees apart about Z.
            var top = new Vector3(0, (float)L3 - 50, 0);
            var bar = RenderingHelpers.CreateXCenteredBox(Offset, 50, 50, Brushes.AliceBlue,top);
            bar.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -60 - offsetAngle));

            var bar2 = RenderingHelpers.CreateXCenteredBox(Offset, 50, 50, Brushes.AliceBlue, top);
            bar2.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -180 - offsetAngle));

            var bar3 = RenderingHelpers.CreateXCenteredBox(Offset, 50, 50, Brushes.AliceBlue, top);
            bar3.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -300 - offsetAngle));



            // This uses the unswapped spacings, so the plane and LastTopPlatformRadius follow
            // TopMotorToMotorLinksSpacing even when the bars were swapped.
            points = RenderingHelpers.ComputeTriangleVertices(Geometry.TopMotorToMotorLinksSpacing * 2 + Geometry.TopLinksSpacing);

            var L3point2 = RenderingHelpers.MoveAlongVector(points[0], points[1], Geometry.TopMotorToMotorLinksSpacing);
            var L32 = L3point2.Y;

            L3Plan = RenderingHelpers.CreateRectanglePlane(new Point3D(-Geometry.TopMotorToMotorLinksSpacing / 2, L32, 0), new Point3D(Geometry.TopMotorToMotorLinksSpacing / 2, L32+100, 0), Colors.Orange,0.5);
            L3Plan.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -60));
            LastTopPlatformRadius = L32;

            TopPlatformGroup.Children.Add(bar);
            TopPlatformGroup.Children.Add(bar2);
            TopPlatformGroup.Children.Add(bar3);

            // With no actuators the rebuild ends after the bars, so the cleared seat group and
            // L3Plan are not added back.
            if (Geometry.GetActuatorCount() == 0) {
                return;
            }

            // Bar i joins actuators 2i and 2i+1, shifted by one when swapped. The modulo wraps the
            // index: with six actuators and the swap, i = 2 pairs actuators 5 and 0.
            for (int i = 0; i < 3; i++)
            {
                var offset = 0;
                if(invert)
                    offset = 1;
                
                var center = RenderingHelpers.GetCenterPoint(Geometry.GetActuator((i * 2 + offset) % Geometry.GetActuatorCount()).TopLinkConfig.FloorProjection
                    , Geometry.GetActuator((1 + i * 2 + offset) % Geometry.GetActuatorCount()).TopLinkConfig.FloorProjection );

                var centerHandle = center;
                // pHeight is the origin. Both handle ends come from MoveAlongVector between the
                // pair's midpoint and the origin, at 100 and 40. The upper end is then raised by
                // SeatZOffset - 20, and a second cylinder runs from it across to the Z axis at the
                // same height.
                var pHeight = new Point3D();

                var centerHandleUp = RenderingHelpers.MoveAlongVector(centerHandle, pHeight, 100);
                centerHandleUp.Z += Geometry.SeatZOffset-20;

                var centerHandleLow = center;

                pHeight = new Point3D();
                centerHandle = RenderingHelpers.MoveAlongVector(centerHandleLow, pHeight, 40);


                TopPlatformGroup.Children.Add(RenderingHelpers.CreateCylinderModel(Colors.DarkGray, centerHandle, centerHandleUp, 20, 32));
                TopPlatformGroup.Children.Add(RenderingHelpers.CreateCylinderModel(Colors.DarkGray, centerHandleUp, new Point3D(0, 0, centerHandleUp.Z), 20, 32));
            }

            // Unlike the loop above, these indices are fixed at 5 and 0 with no modulo, so an
            // actuator must exist at index 5.
            var seat = RenderingHelpers.GetCenterPoint(Geometry.GetActuator(5).TopLinkConfig.FloorProjection
                    , Geometry.GetActuator(0).TopLinkConfig.FloorProjection);

            var centerHandle2 = new Point3D(0, 0, 0);
            var seatCenterHandleUp = RenderingHelpers.MoveAlongVector(centerHandle2, seat, 500);

            seatCenterHandleUp.Z += Geometry.SeatZOffset-150;
            seat.Z += Geometry.SeatZOffset;

            seatCenterHandleUp.Y += Geometry.SeatYOffset;

            // The vertical post runs from the raised handle point down to the seat position. The
            // crossbar below spans 150 on each side in X.
            TopPlatformGroup.Children.Add(RenderingHelpers.CreateCylinderModel(Colors.DarkGray, seatCenterHandleUp, new Point3D(0, Geometry.SeatYOffset, Geometry.SeatZOffset - 20), 20, 32));

            
            var seatCenterHandleLeft = seatCenterHandleUp;
            seatCenterHandleLeft.X -= 150;

            var seatCenterHandleRight = seatCenterHandleUp;
            seatCenterHandleRight.X += 150;

            TopPlatformGroup.Children.Add(RenderingHelpers.CreateCylinderModel(Colors.DarkGray, seatCenterHandleLeft, seatCenterHandleRight, 20, 32));

            // The seat group sits inside TopPlatformGroup, so after this offset it also rotates
            // and lifts with the platform.
            seatModelGroup.Transform = new TranslateTransform3D(0, Geometry.SeatYOffset, Geometry.SeatZOffset);


            // Shown state is restored here after the clear; later toggles go through AddDimensions
            // and RemoveDimensions.
            if (ShowDimensions)
                TopPlatformGroup.Children.Add(L3Plan);
            TopPlatformGroup.Children.Add(seatModelGroup);
        }

        public GeometryModel3D CORBall { get; private set; }

        /// <summary>
        /// This leaves Geometry and the view fields unset, and builds no model.
        /// </summary>
        public ThreeDofsRotaryTopPlatFormView() { }
        public ThreeDofsRotaryTopPlatFormView(IThreeDofsRotarySettings geometry, Model3DGroup view, HelixViewport3D helixViewportMotorView, bool showHitBoxes)
        {
            Geometry = geometry;
            this.view = view;
            this.helixViewportMotorView = helixViewportMotorView;
            this.showHitBoxes = showHitBoxes;
            TopPlatformGroupWrapper.Children.Add(TopPlatformGroup);
            view.Children.Add(TopPlatformGroupWrapper);
            L2Billboard = RenderingHelpers.CreateDimensionBillBoard("L2");
            CORBall = RenderingHelpers.CreateBallModel(Colors.Red, new Point3D(), 40, 32);


            // The seat comes from an embedded OBJ byte resource. Every mesh gets the same
            // translucent light-blue material on both faces.
            var reader = new ObjReader();
            using (var stream = new MemoryStream(Ressources.Help.RaceSeat)) {

                var element = reader.Read(stream);
                var material = new DiffuseMaterial {
                    Brush = new SolidColorBrush(Colors.LightBlue) {
                        Opacity = 0.6
                    }
                };

                foreach (var mesh in element.Children.OfType<GeometryModel3D>()) {
                    mesh.Material = material;
                    mesh.BackMaterial = material;
                }

                seatModelGroup = new Model3DGroup();
                var ScaleAndPosition = new Model3DGroup();
                var size = 240;
                var tg2 = new Transform3DGroup();

                // A Transform3DGroup applies its children in order: the mesh is offset in its own
                // units, turned -90 degrees about Z, then scaled by 240.
                tg2.Children.Add(new TranslateTransform3D(-4.44, -0.14, -0.5));
                tg2.Children.Add(new RotateTransform3D(new AxisAngleRotation3D { Angle = -90, Axis = new Vector3D(0, 0, 1) }));
                tg2.Children.Add(new ScaleTransform3D(size, size, size));

                ScaleAndPosition.Transform = tg2;
                ScaleAndPosition.Children.Add(element);

                seatModelGroup.Children.Add(ScaleAndPosition);
                // The final UpdateTopPlatform clears this and adds the seat back during the
                // rebuild.
                TopPlatformGroup.Children.Add(seatModelGroup);
            }

            // Subscribes by event name through WeakEventManager, so the geometry and the runner do
            // not keep this view alive. The names must match events on the source types.
            WeakEventManager<IThreeDofsRotarySettings, EventArgs>.AddHandler(Geometry, "CORUpdated", (s, e) =>
            {
                UpdateTopPlatformPosition();
            });
            WeakEventManager<IThreeDofsRotarySettings, EventArgs>.AddHandler(Geometry, "MotorPositionUpdated", (s, e) =>
            {
                UpdateTopPlatform();
            });

            WeakEventManager<SimulationRunner, EventArgs>.AddHandler(Geometry.SimulationRunner, "SimulationUpdated", (s, e) =>
            {
                UpdateTopPlatformPosition();
            });



            WeakEventManager<IThreeDofsRotarySettings, EventArgs>.AddHandler(Geometry, "SeatOffsetUpdated", (s, e) =>
            {
                UpdateTopPlatform();
            });
            // The first full build; before it, L3Plan is null and HitBoxesViews is unset.
            UpdateTopPlatform();
        }
   
        /// <summary>
        /// The setter acts only on an actual change, so setting the same value twice adds nothing
        /// twice.
        /// </summary>
        public bool ShowDimensions
        {
            get => showDimensions;
            set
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
            }
        }

        internal List<HitBoxView> HitBoxesViews { get; private set; }

        /// <summary>
        /// It removes first so that repeated calls cannot add duplicates. The billboard goes in at
        /// viewport index 0.
        /// </summary>
        private void AddDimensions()
        {
            RemoveDimensions();
            helixViewportMotorView.Children.Insert(0, L2Billboard);
            if (L3Plan != null)
            {
                TopPlatformGroup.Children.Add(L3Plan);
            }
            TopPlatformGroup.Children.Add(CORBall);
        }
        private void RemoveDimensions()
        {
            helixViewportMotorView.Children.Remove(L2Billboard);
            if (L3Plan != null)
            {
                TopPlatformGroup.Children.Remove(L3Plan);
            }

            TopPlatformGroup.Children.Remove(CORBall);
        }

        /// <summary>
        /// Hit-box views are created only in the rebuild, so both toggles redo the whole platform.
        /// </summary>
        internal void ShowHitBox()
        {
            showHitBoxes = true;
            UpdateTopPlatform();
        }

        internal void HideHitBox()
        {
            showHitBoxes = false;
            UpdateTopPlatform();
        }
    }
}
