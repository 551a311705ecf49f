/*
 * Draws a live 3D view of a motion rig's pose, polling a shared-memory block for six-axis data and
 * applying it to a WPF/Helix scene. Setting Device builds the camera and scene and arms the view;
 * a 10 ms render-priority timer, running only while the control is loaded, reads the pose, copies
 * it into Model and calls Apply3DModel. Apply3DModel moves the origin group by the pose while the
 * compensated group stays at identity, and adds or removes extra-axis, rotation-centre, seat and
 * floor markers to match the device's primary geometry. A missing block or any read failure drops
 * back to a zero pose and marks the model disconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

using GameReaderCommon;
using HelixToolkit.Wpf;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using Simhub.Plugins.Motion.Settings;

using TaltaZa.Extensions;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;


namespace SimHub.Plugins.Motion.MotionCompensation
{
    /// <summary>
    /// Interaction logic for MC3DView.xaml
    /// </summary>
    public partial class MC3DView : UserControl
    {
        /// <summary>
        /// Gate for Timer_Tick: true only after deviceChanged has built the scene for a non-null
        /// Device, so ticks never touch scene groups that are still null.
        /// </summary>
        bool ready;
        /// <summary>
        /// Changing Device rebuilds the whole scene through deviceChanged; clearing it disarms the
        /// timer's work without stopping the timer itself.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(
            "Device",
            typeof(MotionDevice),
            typeof(MC3DView),
            new PropertyMetadata(null, deviceChanged)
        );

        public MotionDevice Device
        {
            get => (MotionDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }

        /// <summary>
        /// Order matters here: the camera and scene must exist before ready is set, because the
        /// next timer tick uses the scene groups right away.
        /// </summary>
        static void deviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as MC3DView).Device != null)
            {
                (d as MC3DView).ConfigureCamera();
                (d as MC3DView).Create3DScene();
                (d as MC3DView).ready = true;
            }
            else
                (d as MC3DView).ready = false;
        }

        /// <summary>
        /// Registered without a change callback; the view only writes into whatever model instance
        /// is current.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model",
            typeof(SixDofDataModel),
            typeof(MC3DView),
            new PropertyMetadata(null, null)
        );

        public SixDofDataModel Model
        {
            get => (SixDofDataModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Created in the constructor, started on Loaded and stopped on Unloaded, so polling
        /// happens only while the control is in the visual tree.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Holds the parts drawn at the fixed reference pose; its transform is reset to identity on
        /// every frame.
        /// </summary>
        Model3DGroup compensatedModelGroup;
        /// <summary>
        /// Holds the parts that follow the rig pose; its transform is replaced with the pose matrix
        /// on every frame.
        /// </summary>
        Model3DGroup originModelGroup;
        private Model3D tlRotation;
        private Model3D dtlRotation;
        private Model3D dtlRotation2;

        /// <summary>
        /// tlCOR is placed in the moving origin group and tlCOROrigin in the fixed compensated
        /// group, so the two balls split apart as the pose changes.
        /// </summary>
        private Model3D tlCOR;
        private Model3D tlCOROrigin;
        private Model3D dedicatedPitchCOR;
        private Model3D dedicatedPitchCOROrigin;
        private Model3D dedicatedRollCOR;
        private Model3D dedicatedRollCOROrigin;
        /// <summary>
        /// Thin rods from the origin to the single-axis pivot, created once when that axis first
        /// appears; their length keeps the pivot distance read at that moment.
        /// </summary>
        private Model3D tlAxis2;
        private Model3D tlAxis3;

        Model3DGroup seatModelGroup;

        /// <summary>
        /// Floor plane from the previous frame, removed before a new one is built so that only one
        /// plane is shown at a time.
        /// </summary>
        GeometryModel3D prevPlan;

        /// <summary>
        /// Kept so a rebuilt scene can remove the old visual from the viewport instead of stacking
        /// a second copy.
        /// </summary>
        ModelVisual3D sceneVisual;


        public MC3DView()
        {
            InitializeComponent();
            // Gives the control its own model instance, so Timer_Tick and Reset can write pose
            // fields before any binding supplies one.
            Model = new SixDofDataModel();
            // Render priority and a 10 ms interval ask for up to about 100 pose reads per second,
            // each one handled on the UI thread.
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += Timer_Tick;

            Loaded += MMFMonitor_Loaded;
            Unloaded += MMFMonitor_Unloaded;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!ready)
                return;
            try
            {
                // The mapped block is reopened on every tick, so a producer that starts or stops
                // later is picked up without any extra setup.
                using (var mmf = MemoryMappedFileExtensions.TryOpenIfExists("Local\\motionRigPose"))
                {
                    if (mmf == null)
                    {
                        Reset();
                        return;
                    }

                    // The view covers exactly one SixDofData struct at offset 0, so the producer
                    // must write that same layout at the start of the block.
                    using (var accessor = mmf.CreateViewAccessor(0, Marshal.SizeOf<SixDofData>()))
                    {
                        accessor.Read(0, out SixDofData data);
                        Model.sway = data.sway;
                        Model.surge = data.surge;
                        Model.heave = data.heave;
                        Model.yaw = data.yaw;
                        Model.roll = data.roll;
                        Model.pitch = data.pitch;
                        Model.IsConnected = true;
                        // The pose reaches Apply3DModel in raw units; scaling into scene units
                        // happens inside GetTransformation.
                        Apply3DModel(data);
                    }
                }
            }
            catch
            {
                // Any failure while opening or reading is treated the same way as a missing block:
                // the view shows the zero pose and reports disconnected.
                Reset();
            }
        }

        private void Reset()
        {
            Model.IsConnected = false;
            // A default struct has all six axes at zero, so the origin group snaps back onto the
            // compensated reference.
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
            // LookDirection is exactly the negation of Position, so the camera aims at the scene
            // origin where both axis triads start.
            helixViewport.Camera = new PerspectiveCamera
            {
                Position = new Point3D(5.46027950179113, -12.1718810574438, 10.0769839223923),
                LookDirection = new Vector3D(-5.46027950179113, 12.1718810574438, -10.0769839223923),
                UpDirection = new Vector3D(-0.246700668638786, 0.549937268683436, 0.797939709881759),
                FieldOfView = 45
            };
        }

        /// <summary>
        /// Called again whenever Device changes; it makes new marker objects, so the Contains
        /// checks in Apply3DModel start from empty groups.
        /// </summary>
        private void Create3DScene()
        {
            compensatedModelGroup = new Model3DGroup();
            originModelGroup = new Model3DGroup();

            // Reference arrows are thinner (0.03) with a green Y axis; the compensated arrows
            // below are thicker (0.05) with a yellow Y axis, so the two triads can be told apart
            // when they overlap.
            var axis = CreateArrows(true, 0.03);

            originModelGroup.Children.Add(axis[0]);
            originModelGroup.Children.Add(axis[1]);
            originModelGroup.Children.Add(axis[2]);
            var axis2 = CreateArrows(false, 0.05);
            compensatedModelGroup.Children.Add(axis2[0]);
            compensatedModelGroup.Children.Add(axis2[1]);
            compensatedModelGroup.Children.Add(axis2[2]);

            // tlRotation spans z from -1 to 1 around its centre; the two front/rear cylinders run
            // from 0 up to 1, and Apply3DModel later shifts each one along Y.
            tlRotation = CreateCylinderModel(Colors.Wheat, new Point3D(0, 0, -1), new Point3D(0, 0, 1), 0.1, 20);
            dtlRotation = CreateCylinderModel(Colors.Wheat, new Point3D(0, 0, 0), new Point3D(0, 0, 1), 0.1, 20);
            dtlRotation2 = CreateCylinderModel(Colors.Wheat, new Point3D(0, 0, 0), new Point3D(0, 0, 1), 0.1, 20);
            tlCOR = CreateBallModel(Colors.Wheat, new Point3D(0, 0, 0), 0.1, 20);
            tlCOROrigin = CreateBallModel(Colors.Wheat, new Point3D(0, 0, 0), 0.1, 20);

            dedicatedPitchCOR = CreateBallModel(Colors.Orange, new Point3D(0, 0, 0), 0.12, 20);
            dedicatedPitchCOROrigin = CreateBallModel(Colors.Orange, new Point3D(0, 0, 0), 0.08, 20);
            dedicatedRollCOR = CreateBallModel(Colors.MediumPurple, new Point3D(0, 0, 0), 0.12, 20);
            dedicatedRollCOROrigin = CreateBallModel(Colors.MediumPurple, new Point3D(0, 0, 0), 0.08, 20);

            Model3DGroup a = new Model3DGroup();

            a.Children.Add(compensatedModelGroup);
            a.Children.Add(originModelGroup);

            var m1Visual = new ModelVisual3D()
            {
                Content = a
            };
            if (sceneVisual != null)
                helixViewport.Children.Remove(sceneVisual);
            sceneVisual = m1Visual;
            helixViewport.Children.Add(m1Visual);

            // The seat mesh is read from an embedded OBJ resource and kept apart from both groups;
            // Apply3DModel attaches it to the origin group only while showSeat is checked.
            var readSeat = new ObjReader();
            using (var stream = new MemoryStream(Ressources.Help.RaceSeat))
            {
                var seat = readSeat.Read(stream);
                // A single translucent light-blue material is set on both faces of every part so
                // the seat reads as a see-through shell.
                var mat = new DiffuseMaterial(new SolidColorBrush(Colors.LightBlue) { Opacity = 0.4 });
                foreach (var seatGeo in seat.Children.OfType<GeometryModel3D>())
                {
                    seatGeo.Material = mat;
                    seatGeo.BackMaterial = mat;
                }

                seatModelGroup = new Model3DGroup();

                seatModelGroup.Children.Add(seat);
            }
        }

        /// <summary>
        /// Builds a square of side size centred on the origin at height z from two triangles; size
        /// 20 gives corners at (±10, ±10, z).
        /// </summary>
        public static GeometryModel3D CreateSquarePlane(double size, Color color, double opacity = 0.5, double z = 0)
        {
            var meshBuilder = new MeshBuilder();

            // Punkte des Quadrats im 3D-Raum
            var p1 = new Point3D(-size / 2, -size / 2, z);
            var p2 = new Point3D(size / 2, -size / 2, z);
            var p3 = new Point3D(size / 2, size / 2, z);
            var p4 = new Point3D(-size / 2, size / 2, z);

            // Zwei Dreiecke zusammensetzen
            meshBuilder.AddTriangle(p1, p2, p3);
            meshBuilder.AddTriangle(p3, p4, p1);

            var sb = new SolidColorBrush(color) { Opacity = opacity };
            // Freezing the brush makes it read-only, so it can be shared by the front and back
            // faces of the plane.
            sb.Freeze();
            MaterialHelper.CreateMaterial(sb);
            var transparentMat = new MaterialGroup();
            transparentMat.Children.Add(new DiffuseMaterial(sb));
            transparentMat.Children.Add(new SpecularMaterial(Brushes.White, 80));
            return new GeometryModel3D
            {
                Geometry = meshBuilder.ToMesh(),
                Material = transparentMat,
                BackMaterial = transparentMat,
            };
        }

        private Model3D CreateCylinderModel(Color color, Point3D p1, Point3D p2, double diameter, int thetaDiv)
        {
            var meshBuilder = new MeshBuilder();
            // The diameter argument is passed to AddCylinder unchanged, so 0.1 gives a rod 0.1
            // units across.
            meshBuilder.AddCylinder(p1, p2, diameter, thetaDiv);
            var material = MaterialHelper.CreateMaterial(color);
            return new GeometryModel3D { Geometry = meshBuilder.ToMesh(false), Material = material };
        }

        private Model3D CreateBallModel(Color color, Point3D center, double diameter, int thetaDiv)
        {
            var meshBuilder = new MeshBuilder();
            // AddSphere takes a radius, so the diameter is halved: 0.12 gives a ball of radius
            // 0.06.
            meshBuilder.AddSphere(center, diameter / 2, thetaDiv);
            var material = MaterialHelper.CreateMaterial(color);
            return new GeometryModel3D { Geometry = meshBuilder.ToMesh(false), Material = material };
        }
        /// <summary>
        /// Returns the X, Y and Z arrows in that order; callers rely on indices 0 to 2.
        /// </summary>
        private List<Model3D> CreateArrows(bool reference, double diameter = 0.05)
        {
            return new List<Model3D>
            {
                CreateArrowModel(Colors.DarkRed, new Vector3D(1, 0, 0), 1, diameter),
                CreateArrowModel(reference ? Colors.DarkGreen : Colors.Yellow, new Vector3D(0, 1, 0), 1, diameter),
                CreateArrowModel(Colors.DarkBlue, new Vector3D(0, 0, 1), 1, diameter),
            };
        }


        private Model3D CreateArrowModel(Color color, Vector3D direction, double opacity, double diameter = 0.05)
        {
            var meshBuilder = new MeshBuilder();
            // Each arrow runs from the origin to the unit direction, with a head length setting of
            // 5 and 18 divisions around its shaft.
            meshBuilder.AddArrow(new Point3D(0, 0, 0), new Point3D(direction.X, direction.Y, direction.Z), diameter, 5, 18);
            return new GeometryModel3D { Geometry = meshBuilder.ToMesh(false), Material = MaterialHelper.CreateMaterial(color, opacity) };
        }

        /// <summary>
        /// Runs on every tick, so every add below is guarded with Contains to keep a part from
        /// being inserted twice into the same group.
        /// </summary>
        private void Apply3DModel(SixDofData res)
        {
            if (Device == null)
                return;

            // Transform3DGroup applies its children in order: the seat is shifted first, then
            // turned -90° about Z, then scaled by 2.4 about the origin.
            Transform3DGroup seatTransform = new Transform3DGroup();
            double scale = 2.4;
            seatTransform.Children.Add(new TranslateTransform3D(-4.44, -0.14, -0.5));
            seatTransform.Children.Add(new RotateTransform3D(
                    new AxisAngleRotation3D
                    {
                        Angle = -90,
                        Axis = new Vector3D(0, 0, 1)
                    }
                ));
            seatTransform.Children.Add(new ScaleTransform3D(scale, scale, scale));
            seatModelGroup.Transform = seatTransform;

            if (showSeat.IsChecked == true)
            {
                if (!originModelGroup.Children.Contains(seatModelGroup))
                    originModelGroup.Children.Add(seatModelGroup);
            }
            else
            {
                if (originModelGroup.Children.Contains(seatModelGroup))
                    originModelGroup.Children.Remove(seatModelGroup);
            }

            // Only the origin group moves with the pose; the compensated group is pinned to
            // identity, so the arrows show the rig's offset from the fixed frame.
            MatrixTransform3D refTrf = GetTransformation(res, true);
            originModelGroup.Transform = refTrf;
            compensatedModelGroup.Transform = new MatrixTransform3D();



            // Only the first single-axis traction-loss entry of the primary geometry is used; a
            // missing geometry or axis list gives null and takes the removal branch.
            var tlAxis = this.Device.GetGeometry(Models.MotionTarget.Primary)?.ExtraAxis?.OfType<TLSingleAxis>().FirstOrDefault();

            if (tlAxis != null)
            {
                // Presence of tlRotation stands for all three single-axis parts, so the two rods
                // are created and added only in the same step.
                if (!compensatedModelGroup.Children.Contains(tlRotation))
                {
                    compensatedModelGroup.Children.Add(tlRotation);

                    // Distances from settings are divided by 100 to get scene units, e.g. a pivot
                    // distance of 150 becomes a rod reaching y = 1.5.
                    tlAxis2 = CreateCylinderModel(Colors.Wheat, new Point3D(0, 0, 0), new Point3D(0, tlAxis.Settings.PivotDistanceFromDriver / 100, 0), 0.02, 20);
                    originModelGroup.Children.Add(tlAxis2);

                    tlAxis3 = CreateCylinderModel(Colors.Wheat, new Point3D(0, 0, 0), new Point3D(0, tlAxis.Settings.PivotDistanceFromDriver / 100, 0), 0.02, 20);
                    compensatedModelGroup.Children.Add(tlAxis3);
                }

                var tlRotationTrf = new Transform3DGroup();
                tlRotationTrf.Children.Add(new TranslateTransform3D(new Vector3D(0, tlAxis.Settings.PivotDistanceFromDriver / 100, 0)));
                tlRotation.Transform = tlRotationTrf;
            }
            else
            {
                if (compensatedModelGroup.Children.Contains(tlRotation))
                {
                    compensatedModelGroup.Children.Remove(tlRotation);
                    originModelGroup.Children.Remove(tlAxis2);
                    compensatedModelGroup.Children.Remove(tlAxis3);
                }
            }

            var dtlAxis = this.Device.GetGeometry(Models.MotionTarget.Primary)?.ExtraAxis?.OfType<TLFrontRearAxis>().FirstOrDefault();
            if (dtlAxis != null)
            {
                if (!compensatedModelGroup.Children.Contains(dtlRotation))
                    compensatedModelGroup.Children.Add(dtlRotation);
                if (!compensatedModelGroup.Children.Contains(dtlRotation2))
                    compensatedModelGroup.Children.Add(dtlRotation2);

                var dtlRotationTrf = new Transform3DGroup();
                dtlRotationTrf.Children.Add(new TranslateTransform3D(new Vector3D(0, dtlAxis.Settings.FrontActuatorDistanceFromDriver / 100, 0)));
                dtlRotation.Transform = dtlRotationTrf;
                dtlRotationTrf = new Transform3DGroup();
                // The rear cylinder sits one actuator spacing behind the front one: front 800 and
                // spacing 600 give y = 8 and y = 2.
                dtlRotationTrf.Children.Add(new TranslateTransform3D(new Vector3D(0, dtlAxis.Settings.FrontActuatorDistanceFromDriver / 100 - (dtlAxis.Settings.ActuatorsDistance / 100), 0)));
                dtlRotation2.Transform = dtlRotationTrf;
            }
            else
            {
                if (compensatedModelGroup.Children.Contains(dtlRotation))
                    compensatedModelGroup.Children.Remove(dtlRotation);
                if (compensatedModelGroup.Children.Contains(dtlRotation2))
                    compensatedModelGroup.Children.Remove(dtlRotation2);
            }

            // Falls back to a new RotationCenter when the device has no geometry result yet, so
            // the rotation-centre markers are still placed.
            RotationCenter cor = this.Device.LastGeometryResult?.MotionCompensationRotationCenter ?? new RotationCenter();
            SixDofsMotionCompensationSettings mc = this.Device.GetGeometry(Models.MotionTarget.Primary).MotionCompensationSettings ?? new SixDofsMotionCompensationSettings();

            if (cor != null)
            {
                if (!originModelGroup.Children.Contains(tlCOR))
                    originModelGroup.Children.Add(tlCOR);
                if (!compensatedModelGroup.Children.Contains(tlCOROrigin))
                    compensatedModelGroup.Children.Add(tlCOROrigin);
                var corTrf = new Transform3DGroup();
                // The surge-axis terms use (-1 * value) ?? 0, so a missing result adds nothing; Z
                // is the negative heave minus the seat-to-pivot height, e.g. heave 0 and height
                // 500 give z = -5.
                corTrf.Children.Add(new TranslateTransform3D(new Vector3D(cor.Sway / 100, cor.Surge / 100 + (-1 * Device?.LastGeometryResult?.MotionCompensationTopSurgeAxis ?? 0) / 100 + (-1 * Device?.LastGeometryResult?.MotionCompensationTopSurgeSecondaryAxis ?? 0) / 100, -(cor.Heave / 100) - (mc.SeatToPivotHeightMm / 100))));
                tlCOR.Transform = corTrf;

                var cor2Trf = new Transform3DGroup();
                // Both floor-surge terms are multiplied by zero, so this marker's Y is just
                // cor.Surge / 100.
                cor2Trf.Children.Add(new TranslateTransform3D(new Vector3D(cor.Sway / 100,
                                                                               cor.Surge / 100 - (0 * Device?.LastGeometryResult?.MotionCompensationFloorSurgeAxis ?? 0) / 100 - (0 * Device?.LastGeometryResult?.MotionCompensationFloorSurgeSecondaryAxis ?? 0) / 100,
                    -(cor.Heave / 100) - (mc.SeatToPivotHeightMm / 100))));
                tlCOROrigin.Transform = cor2Trf;
                // A new plane object is built on each frame while the seat is shown, so the old
                // one must come out of the group first or planes would pile up.
                if (prevPlan != null)
                    compensatedModelGroup.Children.Remove(prevPlan);
                if (showSeat.IsChecked == true)
                {
                    prevPlan = CreateSquarePlane(20, Colors.DarkOliveGreen, 0.8);
                    compensatedModelGroup.Children.Add(prevPlan);
                    var planTrf = new Transform3DGroup();
                    // The plane sits below the rotation centre by the fixed floor distance as
                    // well: heave 0, height 500 and floor distance 300 put it at z = -8.
                    planTrf.Children.Add(new TranslateTransform3D(new Vector3D(0, 0, -(cor.Heave / 100) - (mc.SeatToPivotHeightMm / 100) - (Device?.LastGeometryResult?.MotionCompensationFixedDistanceToFloor ?? 0) / 100)));
                    prevPlan.Transform = planTrf;
                }
            }

            // The type test keeps only entries whose exact type is PitchAxis, leaving out any
            // subclass; the roll lookup below accepts RollAxis or any subclass.
            var dedicatedPitchAxis = this.Device.GetGeometry(Models.MotionTarget.Primary)?.ExtraAxis?.OfType<PitchAxis>().FirstOrDefault(i => i.GetType() == typeof(PitchAxis));
            var dedicatedRollAxis = this.Device.GetGeometry(Models.MotionTarget.Primary)?.ExtraAxis?.OfType<RollAxis>().FirstOrDefault();

            UpdateDedicatedAxisCor(dedicatedPitchCOR, dedicatedPitchCOROrigin, dedicatedPitchAxis?.Settings);
            UpdateDedicatedAxisCor(dedicatedRollCOR, dedicatedRollCOROrigin, dedicatedRollAxis?.Settings);
        }

        /// <summary>
        /// Null settings mean the axis is absent, so both markers are removed and nothing is moved;
        /// otherwise both are added if missing and placed at the pivot offset.
        /// </summary>
        private void UpdateDedicatedAxisCor(Model3D compensatedModel, Model3D originModel, PitchRollAxisSettings settings)
        {
            if (settings == null)
            {
                if (compensatedModelGroup.Children.Contains(compensatedModel))
                    compensatedModelGroup.Children.Remove(compensatedModel);
                if (originModelGroup.Children.Contains(originModel))
                    originModelGroup.Children.Remove(originModel);
                return;
            }

            if (!compensatedModelGroup.Children.Contains(compensatedModel))
                compensatedModelGroup.Children.Add(compensatedModel);
            if (!originModelGroup.Children.Contains(originModel))
                originModelGroup.Children.Add(originModel);

            var transform = new Transform3DGroup();
            transform.Children.Add(new TranslateTransform3D(new Vector3D(
                settings.SeatToPivotLateralOffsetMm / 100,
                settings.SeatToPivotForwardOffsetMm / 100,
                settings.SeatToPivotVerticalOffsetMm / 100)));

            // Both markers get the same local offset, but the origin one then also moves with its
            // group's pose, so any gap between them is caused only by the pose.
            compensatedModel.Transform = transform;
            originModel.Transform = transform;
        }

        /// <summary>
        /// Builds the pose matrix: sway, surge and heave divided by 100 become X, Y and Z, roll
        /// turns about Y, pitch about X and yaw about Z.
        /// </summary>
        private static MatrixTransform3D GetTransformation(SixDofData res, bool affectsReference)
        {
            var translation = new Vector3D(res.sway / 100, res.surge / 100, res.heave / 100);
            var rollMatrix = Matrix4x4.CreateRotationY((float)GeometryUtilities.DegreeToRadian(res.roll));
            var pitchMatrix = Matrix4x4.CreateRotationX((float)GeometryUtilities.DegreeToRadian(res.pitch));
            var yawMatrix = Matrix4x4.CreateRotationZ((float)GeometryUtilities.DegreeToRadian(res.yaw));
            // With System.Numerics row vectors, this product applies roll first, then pitch, then
            // yaw.
            var rollPitchYawMatrix = (rollMatrix * pitchMatrix * yawMatrix).ConvertToMatrixTransform3D();

            if (affectsReference)
            {
                // Transforming a Vector3D leaves out the translation part, so only the rotation
                // acts on the offset: yaw 90 with sway 100 turns (1,0,0) into (0,1,0).
                var rotatedTranslation = rollPitchYawMatrix.Transform(translation);
                var outTranslation = Matrix3D.Identity;
                outTranslation.Translate(rotatedTranslation);
                // Appending the rotated offset maps each point p to R·p + R·t, the same as moving
                // by t and then rotating.
                rollPitchYawMatrix.Append(outTranslation);
                return new MatrixTransform3D(rollPitchYawMatrix);
            }

            else
            {
                var refTransform = new Transform3DGroup();
                var inverseTranslate = new TranslateTransform3D(-translation);

                var inverseRotate = new Transform3DGroup();
                // Matrix3D is a struct, so this assignment copies it and Invert leaves
                // rollPitchYawMatrix unchanged; a pure rotation matrix can always be inverted.
                var inverseMatrix = rollPitchYawMatrix;
                inverseMatrix.Invert();
                inverseRotate.Children.Add(new MatrixTransform3D(inverseMatrix));

                // Children run in order, so each point is first un-rotated and then moved by -t,
                // giving R⁻¹·p - t.
                refTransform.Children.Add(inverseRotate);
                refTransform.Children.Add(inverseTranslate);

                return new MatrixTransform3D(refTransform.Value);
            }


        }

    }
}
