/*
 * Shows the seat of a seat-mover rig in WPF 3D: a translucent seat model inside a group that a
 * wrapper raises by the platform height, plus a center-of-rotation ball and an L3 billboard for
 * dimensions. Motor-position and seat-offset events only re-translate the seat. Simulation updates
 * set the wrapper height, the platform rotation and the ball height. The constructor runs only the
 * seat step, so the rotation and height are first applied on the first SimulationUpdated event.
 */
using HelixToolkit.Wpf;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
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
    public class SeatMoverTopPlatFormView
    {

        public SeatMoverTopPlatFormView()
        {
        }

        public GeometryModel3D CORBall
        {
            get;
            private set;
        }

        public double LastTopPlatformRadius { get; private set; }

        /// <summary>
        /// The caller owns view and the viewport; this view adds its wrapper to view and, when
        /// dimensions are shown, its billboard to the viewport.
        /// </summary>
        public SeatMoverTopPlatFormView(ISeatMoverSettings geometry, Model3DGroup view, HelixViewport3D helixViewportMotorView)
        {
            this.Geometry = geometry;
            this.view = view;
            this.helixViewportMotorView = helixViewportMotorView;
            TopPlatformGroupWrapper.Children.Add(TopPlatformGroup);
            view.Children.Add(TopPlatformGroupWrapper);


            this.L3Billboard = RenderingHelpers.CreateDimensionBillBoard("L3");

            // Created once and never added to the platform group here; it appears only through
            // AddDimensions.
            CORBall = RenderingHelpers.CreateBallModel(Colors.BlueViolet, new Point3D(), 30, 32);

            ObjReader reader = new ObjReader();

            // The seat mesh comes from embedded OBJ bytes and gets one shared, 60% opaque material
            // on both faces.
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

                // Children apply in order: shift, then -90° about Z, then ×240. The outer group
                // stays free for seat offsets.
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

            // Weak handlers keep the settings object from holding this view alive after the
            // viewport drops it.
            WeakEventManager<ISeatMoverSettings, EventArgs>.AddHandler(this.Geometry, nameof(Geometry.MotorPositionUpdated), (s, e) => UpdateTopPlatform());
            WeakEventManager<ISeatMoverSettings, EventArgs>.AddHandler(this.Geometry, nameof(Geometry.SimulationUpdated), (s, e) => UpdateTopPlatformPosition());
            WeakEventManager<ISeatMoverSettings, EventArgs>.AddHandler(this.Geometry, nameof(Geometry.SeatOffsetUpdated), (s, e) => UpdateTopPlatform());
            UpdateTopPlatform();
        }



        private void UpdateTopPlatform()
        {
            // A rebuild here only re-places the seat; the group's children are never cleared.
            UpdatePlatformCore();
        }

        private void UpdateTopPlatformPosition()
        {
            TopPlatformGroupWrapper.Transform = new TranslateTransform3D(0, 0, Geometry.PlatformDefaultZOffset);
            TopPlatformGroup.Transform = new MatrixTransform3D(Geometry.LastRotationMatrix.ConvertToMatrixTransform3D());

            // The ball stays on the Z axis at the pivot-to-link height, inside the rotated group.
            CORBall.Transform = new TranslateTransform3D(0, 0, this.Geometry.PivotToLinkZOffset);
        }

        private Model3DGroup TopPlatformGroup = new Model3DGroup();
        private Model3DGroup TopPlatformGroupWrapper = new Model3DGroup();
        private BillboardTextVisual3D L3Billboard;
        private ISeatMoverSettings Geometry;
        private Model3DGroup view;
        private HelixViewport3D helixViewportMotorView;
        private GeometryModel3D L3Plan;
        private bool showDimensions;
        private Model3DGroup seatModelGroup;

        private void UpdatePlatformCore()
        {
            // Replaces the outer seat group's transform, leaving the OBJ alignment inside it
            // untouched.
            this.seatModelGroup.Transform = new TranslateTransform3D(0, Geometry.SeatYOffset, Geometry.SeatZOffset);
        }

        public bool ShowDimensions
        {
            get
            {
                return showDimensions;
            }
            set
            {
                // Acts only on a real change, so repeated sets of the same value change nothing.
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
        private void AddDimensions()
        {
            // Removing first keeps a second call from adding the billboard or ball twice; L3Plan
            // is added only when it is not null.
            RemoveDimensions();
            helixViewportMotorView.Children.Insert(0, this.L3Billboard);
            if (this.L3Plan != null)
            {
                TopPlatformGroup.Children.Add(this.L3Plan);
            }
            TopPlatformGroup.Children.Add(this.CORBall);
        }
        private void RemoveDimensions()
        {
            helixViewportMotorView.Children.Remove(this.L3Billboard);
            if (this.L3Plan != null)
            {
                TopPlatformGroup.Children.Remove(this.L3Plan);
            }
            TopPlatformGroup.Children.Remove(CORBall);


        }
    }
}
