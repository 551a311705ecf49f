/*
 * Draws a live 3D view of a motion rig's pose with HelixToolkit. A 10 ms timer runs only while the
 * control is loaded. On each tick it reads a SixDofData struct from the shared memory map
 * "Local\\motionRigPose", copies it into Model and passes it to Apply3DModel. Setting Device
 * builds the camera and two model groups: one is moved by the pose (thin reference arrows,
 * optional seat, one center-of-rotation ball) and one is kept at identity (arrows, extra-axis
 * cylinders, a second ball, the floor plane). Apply3DModel adds or removes parts on each tick from
 * the Device settings, so it needs Create3DScene to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using GameReaderCommon;
using HelixToolkit.Wpf;
using log4net.Util;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.MotionCompensation;
using SimHub.Plugins.Motion.Ressources;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Styles;
using SimHub.Plugins;
using TaltaZa;
using TaltaZa.Extensions;
using Material = System.Windows.Media.Media3D.Material;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    /// <summary>
    /// Interaction logic for MC3DView.xaml
    /// </summary>
    public partial class MC3DView : UserControl
    {
        /// <summary>
        /// Gates Timer_Tick. It is set only after deviceChanged has built the camera and scene,
        /// because Apply3DModel dereferences the groups and models that Create3DScene creates.
        /// </summary>
        bool ready = false;

        /// <summary>
        /// Runs at Render priority on the UI thread, so each tick can touch the viewport and Model
        /// directly. It is started and stopped by the Loaded and Unloaded handlers.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(MC3DView), new PropertyMetadata(null, deviceChanged));

        /// <summary>
        /// Kept at the identity transform in Apply3DModel, so its children stay fixed in the view.
        /// </summary>
        Model3DGroup compensatedModelGroup;
        /// <summary>
        /// Receives the pose transform from GetTransformation on each tick, so its children move
        /// with the rig.
        /// </summary>
        Model3DGroup originModelGroup;

        /// <summary>
        /// Cylinder shown only when the Device has a TLSingleAxis extra axis. Its membership in
        /// compensatedModelGroup also serves as the flag that tlAxis2 and tlAxis3 have been added.
        /// </summary>
        Model3D tlRotation;
        /// <summary>
        /// Pair of cylinders shown only for a TLFrontRearAxis and placed at the front actuator
        /// position and at that position minus the actuator spacing.
        /// </summary>
        Model3D dtlRotation;
        Model3D dtlRotation2;

        /// <summary>
        /// Ball in the moving group marking the rotation center, offset by the top surge axes.
        /// </summary>
        Model3D tlCOR;
        /// <summary>
        /// Ball in the fixed group marking the same rotation center without any surge axis offset.
        /// </summary>
        Model3D tlCOROrigin;

        /// <summary>
        /// Rebuilt each time a TLSingleAxis appears, because their length depends on
        /// PivotDistanceFromDriver at that moment.
        /// </summary>
        Model3D tlAxis2;
        Model3D tlAxis3;

        /// <summary>
        /// Seat mesh loaded from an embedded OBJ resource, attached to or detached from
        /// originModelGroup according to the showSeat checkbox.
        /// </summary>
        Model3DGroup seatModelGroup;

        /// <summary>
        /// Floor plane from the previous tick. It is removed and recreated on every Apply3DModel
        /// call while the seat is shown.
        /// </summary>
        GeometryModel3D prevPlan;

        /// <summary>
        /// Remembered so that a later Device change can remove the old scene before adding the new
        /// one.
        /// </summary>
        ModelVisual3D sceneVisual;
        

        public MC3DView()
        {
            InitializeComponent();
            // Model's dependency property defaults to null, and Timer_Tick and Reset write to it,
            // so an instance is created up front.
            this.Model = new SixDofDataModel();
            this.timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render);
            this.timer.Interval = TimeSpan.FromMilliseconds(10); // We don't want to frame rateo be too low for smooth rendering
            this.timer.Tick += this.Timer_Tick;

            this.Loaded += this.MMFMonitor_Loaded;
            this.Unloaded += this.MMFMonitor_Unloaded;
        }

        public Simhub.Plugins.Motion.Settings.MotionDevice Device
        {
            get { return (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        private static void deviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each non-null Device rebuilds the camera and the scene. Note that Create3DScene replaces
            // the previous visual in the viewport on each call.
            if ((d as MC3DView).Device != null)
            {
                (d as MC3DView).ConfigureCamera();
                (d as MC3DView).Create3DScene();
                (d as MC3DView).ready = true;
            }
            else
            {
                (d as MC3DView).ready = false;
            }
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(SixDofDataModel), typeof(MC3DView), new PropertyMetadata(null));

        public SixDofDataModel Model
        {
            get { return (SixDofDataModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Opens and disposes the memory map on every tick. A missing map or any exception from
        /// opening or reading it shows the zero pose and marks Model as disconnected, instead of
        /// stopping the timer.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!ready)
                return;
            try
            {
                using (var mmf = MemoryMappedFileExtensions.TryOpenIfExists("Local\\motionRigPose", MemoryMappedFileRights.ReadWrite, HandleInheritability.None))
                {
                    if (mmf == null)
                    {
                        Reset();
                        return;
                    }
                    // The view covers exactly one SixDofData, read from offset 0 with the struct's
                    // marshalled layout.
                    using (var accessor = mmf.CreateViewAccessor(0, Marshal.SizeOf(typeof(SixDofData))))
                    {
                        accessor.Read(0, out SixDofData fetch);

                        Model.sway = fetch.sway;
                        Model.surge = fetch.surge;
                        Model.heave = fetch.heave;

                        Model.yaw = fetch.yaw;
                        Model.roll = fetch.roll;
                        Model.pitch = fetch.pitch;
                        Model.IsConnected = true;
                        Apply3DModel(fetch);
                    }
                }

            }
            catch
            {
                Reset();
            }
        }
        /// <summary>
        /// Draws a default SixDofData, so every axis is zero and originModelGroup lines up with
        /// compensatedModelGroup.
        /// </summary>
        private void Reset()
        {
            Model.IsConnected = false;
            Apply3DModel(new SixDofData());
        }

        private void MMFMonitor_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void MMFMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void ConfigureCamera()
        {
            // LookDirection is the exact negation of Position, so the camera aims at the scene
            // origin. UpDirection is perpendicular to it: the dot product is about 0.
            helixViewport.Camera = new PerspectiveCamera
            {
                Position = new Point3D(
                5.46027950179113, -12.1718810574438, 10.0769839223923),
                LookDirection = new Vector3D(
                -5.46027950179113, 12.1718810574438, -10.0769839223923),
                UpDirection = new Vector3D(
                -0.246700668638786, 0.549937268683436, 0.797939709881759),
                FieldOfView = 45
            };
        }

        /// <summary>
        /// Rebuilds every scene model from scratch. The cylinders and balls are created once here,
        /// then only attached, detached or moved by Apply3DModel. The seat group is created here
        /// but added to the viewport only through originModelGroup.
        /// </summary>
        private void Create3DScene()
        {
            compensatedModelGroup = new Model3DGroup();
            originModelGroup = new Model3DGroup();

            // Create X, Y, Z axis arrows
            List<Model3D> refArrows = CreateArrows(reference: true, diameter: 0.03);
            // CreateArrows returns X, Y and Z in that order, so indices 0 to 2 take all three
            // axes.
            originModelGroup.Children.Add(refArrows[0]);
            originModelGroup.Children.Add(refArrows[1]);
            originModelGroup.Children.Add(refArrows[2]);

            // Same axes at the default 0.05 diameter with a yellow Y, which sets them apart from
            // the thinner green-Y reference set.
            List<Model3D> arrows = CreateArrows(reference: false);
            compensatedModelGroup.Children.Add(arrows[0]);
            compensatedModelGroup.Children.Add(arrows[1]);
            compensatedModelGroup.Children.Add(arrows[2]);

            tlRotation = CreateCylinderModel(
                color: Colors.Wheat,
                p1: new Point3D(0, 0, -1),
                p2: new Point3D(0, 0, 1),
                diameter: 0.1,
                thetaDiv: 20);

            dtlRotation = CreateCylinderModel(
                color: Colors.Wheat,
                p1: new Point3D(0, 0, 0),
                p2: new Point3D(0, 0, 1),
                diameter: 0.1,
                thetaDiv: 20);

            dtlRotation2 = CreateCylinderModel(
                color: Colors.Wheat,
                p1: new Point3D(0, 0, 0),
                p2: new Point3D(0, 0, 1),
                diameter: 0.1,
                thetaDiv: 20);

            tlCOR = CreateBallModel(
                color: Colors.Wheat,
                center: new Point3D(0, 0, 0),
                diameter: 0.1,
                thetaDiv: 20);

            tlCOROrigin = CreateBallModel(
                color: Colors.Wheat,
                center: new Point3D(0, 0, 0),
                diameter: 0.1,
                thetaDiv: 20);

            var axis = Device.GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<TLSingleAxis>().FirstOrDefault();

            //create the model group
            Model3DGroup modelGroup = new Model3DGroup();
            modelGroup.Children.Add(compensatedModelGroup);
            modelGroup.Children.Add(originModelGroup);
            ModelVisual3D visual = new ModelVisual3D { Content = modelGroup };
            // Without this removal, each Device change would stack another copy of the scene in
            // the viewport.
            if (sceneVisual != null)
            {
                helixViewport.Children.Remove(sceneVisual);
            }
            helixViewport.Children.Add(visual);
            sceneVisual = visual;


            var reader = new ObjReader();
            using (var ms = new MemoryStream(SimHub.Plugins.Motion.Ressources.Help.RaceSeat))
            {
                var model = reader.Read(ms);
                // Matériau plus transparent
                var mat = new DiffuseMaterial(
                    new SolidColorBrush(Colors.LightBlue) { Opacity = 0.4 }
                );
                // Applies one shared 40% opaque light-blue material to both faces of every
                // geometry at the top level of the loaded model, so the seat stays see-through
                // from any side.
                foreach (var geom in model.Children.OfType<GeometryModel3D>())
                {
                    geom.Material = mat;
                    geom.BackMaterial = mat;
                }
                seatModelGroup = new Model3DGroup();
                seatModelGroup.Children.Add(model);
            }

            
        }

        /// <summary>
        /// Builds a flat square of side size, centered on the origin at height z. For example, size
        /// 20 gives corners at ±10 on X and Y. The two triangles share the p0–p2 diagonal.
        /// </summary>
        public static GeometryModel3D CreateSquarePlane(double size, Color color, double opacity = 0.5, double z = 0)
        {
            var meshBuilder = new MeshBuilder();
            var halfSize = size / 2;

            Point3D p0 = new Point3D(-halfSize, -halfSize, z);
            Point3D p1 = new Point3D(halfSize, -halfSize, z);
            Point3D p2 = new Point3D(halfSize, halfSize, z);
            Point3D p3 = new Point3D(-halfSize, halfSize, z);

            meshBuilder.AddTriangle(p0, p1, p2);
            meshBuilder.AddTriangle(p2, p3, p0);

            var material = new SolidColorBrush(color)
            {
                Opacity = opacity
            };
            material.Freeze();

            MaterialHelper.CreateMaterial(material, 100, 255, true);

            // Diffuse material
            var diffuse = new DiffuseMaterial(new SolidColorBrush(color));

            // Simulate gloss with a specular material
            var specular = new SpecularMaterial(
            new SolidColorBrush(Colors.White),
            80); // higher = more reflective (like gloss)

            // Combine them for a shiny, opaque surface
            var shinyMaterial = new MaterialGroup();
            shinyMaterial.Children.Add(diffuse);
            shinyMaterial.Children.Add(specular);


            var model = new GeometryModel3D
            {
                Geometry = meshBuilder.ToMesh(),
                Material = shinyMaterial,
                BackMaterial = shinyMaterial
            };

            return model;
        }

        /// <summary>
        /// Builds a cylinder from p1 to p2 in model space. Callers then place it with a transform
        /// rather than by moving these points.
        /// </summary>
        private Model3D CreateCylinderModel(Color color, Point3D p1, Point3D p2, double diameter, int thetaDiv)
        {
            var mesh = new MeshBuilder();
            mesh.AddCylinder(p1, p2, diameter, thetaDiv);
            Material material = MaterialHelper.CreateMaterial(color);

            var model = new GeometryModel3D
            {
                Geometry = mesh.ToMesh(),
                Material = material
            };
            return model;
        }

        private Model3D CreateBallModel(Color color, Point3D center, double diameter, int thetaDiv)
        {
            var mesh = new MeshBuilder();
            // Add a sphere at the center with the specified diameter
            // The sphere will be created with specified number of divisions
            mesh.AddSphere(center, diameter, thetaDiv, 32);
            Material material = MaterialHelper.CreateMaterial((System.Windows.Media.Color)color);
            var model = new GeometryModel3D
            {
                Geometry = mesh.ToMesh(),
                Material = material
            };
            return model;
        }

        /// <summary>
        /// Order matters: callers take index 0 as X, 1 as Y and 2 as Z. Only the Y color depends on
        /// reference.
        /// </summary>
        private List<Model3D> CreateArrows(bool reference, double diameter = 0.05)
        {
            return new List<Model3D>
            {
                CreateArrowModel(Colors.DarkRed,   new System.Windows.Media.Media3D.Vector3D(1, 0, 0), 1, diameter), // X
                CreateArrowModel(reference ? Colors.DarkGreen : Colors.Yellow, new System.Windows.Media.Media3D.Vector3D(0, 1, 0), 1, diameter), // Y
                CreateArrowModel(Colors.DarkBlue,    new System.Windows.Media.Media3D.Vector3D(0, 0, 1), 1, diameter)  // Z
            };
        }

        /// <summary>
        /// Each arrow starts at the origin and ends at the tip of direction, so a unit vector gives
        /// an arrow of length 1.
        /// </summary>
        private Model3D CreateArrowModel(System.Windows.Media.Color color, System.Windows.Media.Media3D.Vector3D direction, double opacity, double diameter = 0.05)
        {
            var mesh = new MeshBuilder();

            // Add arrow from origin to direction
            // AddArrow(start, end, diameter, headLength, segments)
            mesh.AddArrow(
                new System.Windows.Media.Media3D.Point3D(0, 0, 0),
                new System.Windows.Media.Media3D.Point3D(direction.X, direction.Y, direction.Z),
                diameter,  // tube diameter
                5,  
                18                // number of segments around
            );

            return new GeometryModel3D
            {
                Geometry = mesh.ToMesh(),
                Material = MaterialHelper.CreateMaterial(color, opacity)
            };
        }

        /// <summary>
        /// Re-applies all pose-dependent transforms and adds or removes parts to match the current
        /// Device settings. Repeated calls are expected, so each add is guarded by a Contains
        /// check. Distances from settings and poses are divided by 100 to get scene units.
        /// </summary>
        private void Apply3DModel(SixDofData res)
        {
            if (Device == null) return;

            Transform3DGroup transform = new Transform3DGroup();

            // Transform3DGroup applies its children in order, so the final scale also scales the
            // earlier offset. For example, the -0.5 z shift ends up as -1.2.
            double uiScale = 2.4;
            transform.Children.Add(new TranslateTransform3D(-4.44, -0.14, -0.5));
            transform.Children.Add(new RotateTransform3D { Rotation = new AxisAngleRotation3D { Angle = -90, Axis = new Vector3D(0, 0, 1) } });
            transform.Children.Add(new ScaleTransform3D(uiScale, uiScale, uiScale));

            seatModelGroup.Transform = transform;
            if (showSeat.IsChecked == true)
            {
                if (!originModelGroup.Children.Contains(seatModelGroup))
                {
                    originModelGroup.Children.Add(seatModelGroup);
                }
            }
            else
            {
                if (originModelGroup.Children.Contains(seatModelGroup))
                {
                    originModelGroup.Children.Remove(seatModelGroup);
                }
            }

            // Only the group holding the reference arrows, seat, tlAxis2 and tlCOR follows the rig
            // pose.
            var t = GetTransformation(res, affectsReference: true);
            originModelGroup.Transform = t;

            compensatedModelGroup.Transform = new MatrixTransform3D { Matrix  = Matrix3D.Identity};

            var axis = Device.GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<TLSingleAxis>().FirstOrDefault();
            if (axis != null)
            {
                // First tick with a TLSingleAxis: attach the rotation cylinder and build both
                // pivot-arm cylinders. Both arms run along Y from the origin to the pivot. For
                // example, PivotDistanceFromDriver 150 gives an arm ending at (0, 1.5, 0).
                if (!compensatedModelGroup.Children.Contains(tlRotation))
                {
                    compensatedModelGroup.Children.Add(tlRotation);
                    tlAxis2 = CreateCylinderModel(
                        color: Colors.Wheat,
                        p1: new Point3D(0, 0, 0),
                        p2: new Point3D(0, axis.Settings.PivotDistanceFromDriver / 100.0, 0),
                        diameter: 0.02,
                        thetaDiv: 20);
                    originModelGroup.Children.Add(tlAxis2);

                    tlAxis3 = CreateCylinderModel(
                        color: Colors.Wheat,
                        p1: new Point3D(0, 0, 0),
                        p2: new Point3D(0, axis.Settings.PivotDistanceFromDriver / 100.0, 0),
                        diameter: 0.02,
                        thetaDiv: 20);
                    compensatedModelGroup.Children.Add(tlAxis3);
                }

                // The tlRotation cylinder spans z from -1 to 1 at the origin. This moves it along
                // Y to the pivot distance.
                Transform3DGroup tmr = new Transform3DGroup();
                tmr.Children.Add(new TranslateTransform3D(new Vector3D(0, axis.Settings.PivotDistanceFromDriver / 100.0, 0)));

                tlRotation.Transform = tmr;
            }
            else
            {
                // Removes all three TL-single parts together, because they were added together.
                if (compensatedModelGroup.Children.Contains(tlRotation))
                {
                    compensatedModelGroup.Children.Remove(tlRotation);
                    originModelGroup.Children.Remove(tlAxis2);
                    compensatedModelGroup.Children.Remove(tlAxis3);
                }
            }

            var axis2 = Device.GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<TLFrontRearAxis>().FirstOrDefault();
            if (axis2 != null)
            {
                if(!compensatedModelGroup.Children.Contains(dtlRotation))
                {
                    compensatedModelGroup.Children.Add(dtlRotation);
                }
                if (!compensatedModelGroup.Children.Contains(dtlRotation2))
                {
                    compensatedModelGroup.Children.Add(dtlRotation2);
                }

                // For example, FrontActuatorDistanceFromDriver 120 and ActuatorsDistance 80 put
                // the first cylinder at Y 1.2 and the second at Y 0.4.
                Transform3DGroup tmr = new Transform3DGroup();
                tmr.Children.Add(new TranslateTransform3D(new Vector3D(0, axis2.Settings.FrontActuatorDistanceFromDriver / 100.0, 0)));

                dtlRotation.Transform = tmr;

                tmr = new Transform3DGroup();
                tmr.Children.Add(new TranslateTransform3D(new Vector3D(0, axis2.Settings.FrontActuatorDistanceFromDriver / 100.0 - axis2.Settings.ActuatorsDistance / 100.0, 0)));

                dtlRotation2.Transform = tmr;
            }
            else
            {
                if (compensatedModelGroup.Children.Contains(dtlRotation))
                {
                    compensatedModelGroup.Children.Remove(dtlRotation);
                }
                if (compensatedModelGroup.Children.Contains(dtlRotation2))
                {
                    compensatedModelGroup.Children.Remove(dtlRotation2);
                }
            }

            // A missing geometry result falls back to a default RotationCenter, so the balls are
            // still placed.
            RotationCenter rc = Device.LastGeometryResult?.MotionCompensationRotationCenter ?? new RotationCenter();
            SixDofsMotionCompensationSettings info = Device.GetGeometry(MotionTarget.Primary).MotionCompensationSettings ?? new SixDofsMotionCompensationSettings();
            if (rc != null)
            {

                if (!originModelGroup.Children.Contains(tlCOR))
                {
                    originModelGroup.Children.Add(tlCOR);
                }
                if (!compensatedModelGroup.Children.Contains(tlCOROrigin))
                {
                    compensatedModelGroup.Children.Add(tlCOROrigin);
                }

                // Y subtracts both top surge axes from the center's surge. Z puts the center below
                // the seat by heave plus the seat-to-pivot height. For example, Surge 50, top
                // surge 20, secondary 0, Heave 10 and SeatToPivotHeightMm 30 give (0, 0.3, -0.4).
                Transform3DGroup tmr = new Transform3DGroup();
                tmr.Children.Add(
                    new TranslateTransform3D(new Vector3D(rc.Sway / 100.0, 
                                                          rc.Surge / 100.0 + 1 * (-(Device?.LastGeometryResult?.MotionCompensationTopSurgeAxis ?? 0) / 100.0) + 1 * (-(Device?.LastGeometryResult?.MotionCompensationTopSurgeSecondaryAxis ?? 0) / 100.0),
                                                          -rc.Heave / 100.0 - info.SeatToPivotHeightMm / 100.0)));
                tlCOR.Transform = tmr;

                tmr = new Transform3DGroup();
                // The floor surge terms are multiplied by 0 here, so this ball's Y is just
                // rc.Surge / 100. With the numbers above it sits at (0, 0.5, -0.4).
                tmr.Children.Add(
                    new TranslateTransform3D(new Vector3D(rc.Sway / 100.0,
                                                          rc.Surge / 100.0 - 0 * (Device?.LastGeometryResult?.MotionCompensationFloorSurgeAxis ?? 0) / 100.0 - 0 * (Device?.LastGeometryResult?.MotionCompensationFloorSurgeSecondaryAxis ?? 0) / 100.0,
                                                          -rc.Heave / 100.0 - info.SeatToPivotHeightMm / 100.0)));
                tlCOROrigin.Transform = tmr;

                // A new plane is built on every call, so the previous one must be detached first
                // or planes would pile up in the group.
                if (prevPlan != null)
                {
                    compensatedModelGroup.Children.Remove(prevPlan);
                }
                if (showSeat.IsChecked == true)
                {
                    prevPlan = CreateSquarePlane(20, Colors.DarkOliveGreen, 0.8);
                    compensatedModelGroup.Children.Add(prevPlan);
                    tmr = new Transform3DGroup();
                    // The floor is one step below the rotation center's height by
                    // MotionCompensationFixedDistanceToFloor. For example, Heave 10,
                    // SeatToPivotHeightMm 30 and a floor distance 100 put it at z = -1.4.
                    tmr.Children.Add(
                        new TranslateTransform3D(new Vector3D(0,
                                                              0,
                                                              -rc.Heave / 100.0 - info.SeatToPivotHeightMm/100.0 - (Device?.LastGeometryResult?.MotionCompensationFixedDistanceToFloor ?? 0) / 100.0)));
                    prevPlan.Transform = tmr;
                }
            }
        }

        /// <summary>
        /// Turns a pose into one matrix. The translation is sway, surge and heave divided by 100,
        /// in that order, as X, Y and Z. Roll turns about Y, pitch about X and yaw about Z; the
        /// three are multiplied in the order roll, pitch, yaw. With all angles zero, sway 100,
        /// surge -50 and heave 20 give a pure move of (1, -0.5, 0.2).
        /// </summary>
        private static MatrixTransform3D GetTransformation(SixDofData res, bool affectsReference)
        {
            var trans =  new Vector3D(res.sway / 100f, res.surge / 100f, res.heave / 100f);
            Matrix4x4 rotZ = Matrix4x4.CreateRotationY((float)GeometryUtilities.DegreeToRadian(res.roll));
            Matrix4x4 rotX = Matrix4x4.CreateRotationX((float)GeometryUtilities.DegreeToRadian(res.pitch));
            Matrix4x4 rotY = Matrix4x4.CreateRotationZ((float)GeometryUtilities.DegreeToRadian(res.yaw));

            var matrix = RenderingHelpers.ConvertToMatrixTransform3D(rotZ *  rotX * rotY);
            var transV = new Vector3D();
            var translate = new TranslateTransform3D();
            if (affectsReference)
            {
                
                // Transforming a Vector3D applies only the rotation part, so the offset is turned
                // into the rotated frame before it is appended as a translation after the
                // rotation.
                transV = matrix.Transform(trans);
                Matrix3D currentMatrix = Matrix3D.Identity;

                // Apply local translation
                currentMatrix.Translate(transV);

                // Apply local rotation
                matrix.Append(currentMatrix);

                return new MatrixTransform3D(matrix);
            }
            else
            {
                // This branch builds the opposite direction: the inverse rotation first, then the
                // negated offset, both folded into a single matrix through the group's Value.
                var transd = new Transform3DGroup();
                translate = new TranslateTransform3D(-trans);
                
                var test = new Transform3DGroup();
                test.Children.Add(new MatrixTransform3D(matrix.Inverse()));
                transd.Children.Add(test);
                transd.Children.Add(translate);


  
                return new MatrixTransform3D(transd.Value);
            }
        }
    }
}
