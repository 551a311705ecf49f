/*
 * Holds the settings and the pose simulation for a six-actuator hexapod platform.
 * AssignPositionsCore places each actuator's bottom mount on the edge of a floor triangle and its
 * top link on the edge of an inverted triangle. It takes the neutral platform height from the
 * first actuator and records a neutral-pose baseline for singularity angles and hit-box distances.
 * RunSimulation turns a six-axis input into one transform, and Simulate applies that transform to
 * every top link, lets the subclass solve each actuator, and then rescores singularities and hit
 * boxes. EnsureBounds probes every axis on cloned geometries in parallel and caches the reachable
 * low and high inputs until ResetBounds clears them. Setting a spacing or changing an actuator's
 * rotation runs the layout again, either at once or debounced onto the dispatcher when UseAsync is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Diagnostics;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.Geometry.Compensation;
using SimHub.Plugins.Motion.Geometry.Filters;
using SimHub.Plugins.Motion.Geometry.Solver;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common.Hexapods
{
    public abstract class HexapodSettingsBase<TActuator>: GeometrySettingsBase, ISimulationGeometry, ILinearSpeedLimit, ISpeedLimitSettings, IGeometrySettings, INotifyPropertyChanged, IAngularSpeedLimit, IHexapodSettings, IActuatorSafetyRange where TActuator : IActuator
    {
        /// <summary>
        /// Quiet period for the debouncer: a burst of layout requests closer together than this
        /// runs AssignPositionsCore only once.
        /// </summary>
        private static readonly TimeSpan AssignPositionDebounceDelay = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Used only when UseAsync is true, so a run of property changes (for example dragging a
        /// slider) gives a single layout pass.
        /// </summary>
        private readonly ThrottleDebounceDispatcher _assignPositionDebouncer = new ThrottleDebounceDispatcher();

        private double actuatorsSpikeFilterDegreesPerSecond = 50;
        private double actuatorsLinearSpeedLimitMmPerSecond = 500;
        private double actuatorSafetyRangePercent = 20;
        private double actuatorSafetyRangePredictionPercent = 5;
        private bool runScaler = true;
        private double singularityLimit = 10;
        private bool configurationError;
        private string? configurationErrorMessage;
        private double motorsSpacing = 650;
        private double motorToMotorLinksSpacing = 320;
        private double topMotorToMotorLinksSpacing = 35;
        private double topLinksSpacing = 770;
        /// <summary>
        /// Starts true so that AssignPositions returns early until CreateOrAllocateMotors has
        /// filled the collection and cleared the flag.
        /// </summary>
        private bool isLoading = true;
        private bool useAsync;
        private bool simulationError;
        /// <summary>
        /// Height of the neutral top link above its floor projection, taken from the first
        /// actuator; Simulate and EvaluateHitBoxes use it to move the pivot plane to platform
        /// height.
        /// </summary>
        private double platformDefaultZOffset;
        private double seatZOffset = -150;
        private double seatYOffset;
        private SixDofInput? lastAcceptedInput;

        /// <summary>
        /// Compares with exact double equality, so setting the same value again (such as 650 on
        /// MotorsSpacing) neither runs onChanged nor raises PropertyChanged; onChanged runs before
        /// notification so listeners see the relaid-out geometry when layout is synchronous.
        /// </summary>
        private void SetProperty(ref double field, double value, string propertyName, Action? onChanged = null)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            onChanged?.Invoke();
            RaisePropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Same change guard for any type, using its default equality comparer, with no change
        /// callback.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(this, propertyName);
        }

        public double ActuatorsSpikeFilterDegreesPerSecond { get => this.actuatorsSpikeFilterDegreesPerSecond; set => this.SetProperty(ref this.actuatorsSpikeFilterDegreesPerSecond, value, nameof(ActuatorsSpikeFilterDegreesPerSecond)); }

        public double ActuatorsLinearSpeedLimitMmPerSecond { get => this.actuatorsLinearSpeedLimitMmPerSecond; set => this.SetProperty(ref this.actuatorsLinearSpeedLimitMmPerSecond, value, nameof(ActuatorsLinearSpeedLimitMmPerSecond)); }

        public double ActuatorSafetyRangePercent { get => this.actuatorSafetyRangePercent; set => this.SetProperty(ref this.actuatorSafetyRangePercent, value, nameof(ActuatorSafetyRangePercent)); }

        public double ActuatorSafetyRangePredictionPercent { get => this.actuatorSafetyRangePredictionPercent; set => this.SetProperty(ref this.actuatorSafetyRangePredictionPercent, value, nameof(ActuatorSafetyRangePredictionPercent)); }

        /// <summary>
        /// Also serves as the lock object in AssignPositionsCore, so layout and code locking on the
        /// runner cannot interleave.
        /// </summary>
        [JsonIgnore] public SimulationRunner SimulationRunner { get; } = new SimulationRunner();

        /// <summary>
        /// EnsureBounds treats a scale below 1 from a runner as the point where a probed input is
        /// no longer reachable.
        /// </summary>
        [JsonIgnore] public double LastScale => this.SimulationRunner.LastScale;

        [JsonIgnore] public bool RunScaler { get => this.runScaler; set => this.SetProperty(ref this.runScaler, value, nameof(RunScaler)); }

        [JsonIgnore] public SixDofInput SixDofInput { get; } = new SixDofInput();

        /// <summary>
        /// Its PropertyChanged is hooked in the constructor to raise CORUpdated and drop the cached
        /// bounds.
        /// </summary>
        public CenterOfRotationOffsetBase CenterOfRotationOffset { get; } = new CenterOfRotationOffsetBase();

        public override void InitDefaults()
        {
        }

        /// <summary>
        /// Runs the shared runner against this geometry with the live SixDofInput; Evaluate passes
        /// true for the last argument with its own runners instead.
        /// </summary>
        public void RunSimulation(ITimeData? timeData = null)
        {
            this.SimulationRunner.RunSimulation(this, this.SixDofInput, timeData, false);
        }

        /// <summary>
        /// Largest absolute usage across all actuators, so usages of -80 and 60 give 80; returns 0
        /// when there are no actuators.
        /// </summary>
        public double GetMotorsUsage()
        {
            double result = 0;

            for (int i=0;i< this.Motors.Count; i++)
            {
                double current = Math.Abs(this.Motors[i].GetUsagePercent());
                if (current > result)
                {
                    result = current;
                }
            }

            return result;
        }

        /// <summary>
        /// For each ActuatorBase that has both a neutral and a current hit-box distance, scores the
        /// current signed distance with Offset against the neutral distance less 0.1 and zero;
        /// keeps the highest score, and Simulate treats 1 or more as an invalid pose. Returns 0 if
        /// no actuator qualifies.
        /// </summary>
        public double GetHitBoxScore()
        {
            double result = 0;

            for (int i = 0; i < this.Motors.Count; i++)
            {
                if (this.Motors[i] is not ActuatorBase actuator)
                {
                    continue;
                }
                if(actuator.InitialDistanceToHitBox == null || actuator.DistanceToHitBox ==null )
                {
                    continue;
                }
                double current = (actuator.InitialDistanceToHitBox.SignedDistance - 0.1).Offset(0, actuator.DistanceToHitBox.SignedDistance,false);
                if (current > result)
                {
                    result = current;
                }
            }

            return result;
        }

        /// <summary>
        /// Like GetHitBoxScore, but scores the absolute current singularity angle against the
        /// absolute neutral angle less 0.1 and SingularityLimit; every ActuatorBase is scored
        /// because the angles are plain doubles.
        /// </summary>
        public double GetSingularityScore()
        {
            double result = 0;

            for (int i = 0; i < this.Motors.Count; i++)
            {
                if (this.Motors[i] is not ActuatorBase actuator)
                {
                    continue;
                }
                double current = (Math.Abs(actuator.InitialSingularityAngle) - 0.1).Offset(this.SingularityLimit,
                    Math.Abs(actuator.SingularityAngle),false);
                if (current > result)
                {
                    result = current;
                }
            }

            return result;
        }

        /// <summary>
        /// Reference value for GetSingularityScore, on the same degree scale that
        /// EvaluateSingularities writes into SingularityAngle.
        /// </summary>
        public double SingularityLimit { get => this.singularityLimit; set => this.SetProperty(ref this.singularityLimit, value, nameof(SingularityLimit)); }

        /// <summary>
        /// Builds the platform transform for one input and returns true when the pose is invalid.
        /// Yaw turns about Z, pitch about X with its sign flipped, and roll about Y, and all angles
        /// are converted from degrees.
        /// </summary>
        public bool RunSimulation(SixDofInput input)
        {
            DMatrix4x4 rotZ = DMatrix4x4.CreateRotationZ(input.Yaw.DegreeToRadian());
            DMatrix4x4 rotX = DMatrix4x4.CreateRotationX((-input.Pitch).DegreeToRadian());
            DMatrix4x4 rotY = DMatrix4x4.CreateRotationY(input.Roll.DegreeToRadian());

            DMatrix4x4 userRot = rotX * rotY * rotZ;

            DMatrix4x4 centerToOrigin = DMatrix4x4.CreateTranslation(
                CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(), 
                CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(), 
                CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            DMatrix4x4 originToCenter = DMatrix4x4.CreateTranslation(
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(), 
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(), 
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            DMatrix4x4 translation = DMatrix4x4.CreateTranslation(input.Sway, input.Surge, input.Heave);

            HapticsPose hapticsPose = input.GetHapticsPose();
            // The haptic heave is rotated by the user rotation first, so it pushes along the
            // tilted platform's up axis instead of world Z.
            DMatrix4x4 hapticsPitchHeave = DMatrix4x4.CreateTranslation(DVector3.Transform(new DVector3(0, 0, hapticsPose.Heave), userRot));

            // Only pitch and roll are taken from the haptic pose; it adds no yaw.
            DMatrix4x4 rotateHapticsX = DMatrix4x4.CreateRotationX((-hapticsPose.Pitch).DegreeToRadian());
            DMatrix4x4 rotateHapticsY = DMatrix4x4.CreateRotationY(hapticsPose.Roll.DegreeToRadian());

            DMatrix4x4 hapticsRot = rotateHapticsX * rotateHapticsY;
            
            // The two centre-of-rotation translations wrap the motion, so rotations pivot about
            // the configured centre of rotation instead of the origin; the translation and
            // rotation sit between them.
            DMatrix4x4 finalMatrix = 
                originToCenter * //Go back to Origin (From COR Movement)
                translation * //Offsets from 6DOF
                userRot *
                hapticsPitchHeave *
                hapticsRot *
                centerToOrigin; //Extra COR computations

            return Simulate(finalMatrix);
        }

        /// <summary>
        /// Called through MotorsEx to fill each empty slot up to six actuators, with the slot index
        /// as argument.
        /// </summary>
        protected abstract TActuator CreateDefaultActuator(int actuatorIndex);

        /// <summary>
        /// Stores the matrix for TryPromoteResultsFrom, moves and solves each actuator, then
        /// rescores the whole platform; true means some actuator is invalid or a score has reached
        /// 1.
        /// </summary>
        private bool Simulate(DMatrix4x4 finalMatrix)
        {
            this.LastRotationMatrix = finalMatrix;

            bool result = false;

            for (int i = 0; i < this.Motors.Count; i++)
            {
                TActuator motor = this.Motors[i];

                // Always starts from the neutral position, so successive poses do not build on
                // each other.
                DVector3 pos = motor.TopLinkConfig.NeutralPlatformPosition.ToDVector3();

                // Brings the platform plane to Z = 0 before transforming and lifts it back
                // afterwards, so rotation pivots at platform height: with an offset of 400, a
                // point at Z 400 is rotated at 0 and returned to about 400.
                pos.Z -= (float)this.PlatformDefaultZOffset;

                pos = DVector3.Transform(pos, finalMatrix);

                pos.Z += (float)this.PlatformDefaultZOffset;

                // The subclass solves the actuator for this target; its IsInvalid flag is then
                // read.
                this.SolveAndUpdateMotorForPosition(motor, pos);

                result = result || motor.IsInvalid;
            }

            // Runs after every actuator has been solved, because both evaluations read all six
            // actuators together.
            this.EvaluateSingularities();

            this.EvaluateHitBoxes(finalMatrix);

            result = result || this.GetHitBoxScore() >= 1;
            result = result || this.GetSingularityScore() >= 1;

            return result;
        }

        /// <summary>
        /// Called by AssignPositionsCore for every actuator before its mount and top link are
        /// placed.
        /// </summary>
        protected abstract void AssignActuatorsCommonValues(TActuator motor);

        protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);

        /// <summary>
        /// Returning null means no valid neutral pose exists; AssignPositionsCore then puts the
        /// first actuator at the default point and raises ConfigurationError.
        /// </summary>
        protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

        /// <summary>
        /// Replays another geometry's last transform on this one. A different type or a different
        /// actuator count returns false without simulating, which is the same value Simulate
        /// returns for a valid pose.
        /// </summary>
        public bool TryPromoteResultsFrom(ISimulationGeometry other)
        {
            if(other is not HexapodSettingsBase<TActuator> typedOther)
            {
                return false;
            }

            if(typedOther.Motors.Count != this.Motors.Count)
            {
                return false;
            }

            return this.Simulate(typedOther.LastRotationMatrix);
        }

        public event EventHandler? MotorPositionUpdated;

        /// <summary>
        /// Set on each layout pass by AssignPositionsCore: first from whether a neutral pose was
        /// found, then from hit boxes at neutral.
        /// </summary>
        [JsonIgnore] public bool ConfigurationError { get => this.configurationError; protected set => this.SetProperty(ref this.configurationError, value, nameof(ConfigurationError)); }

        [JsonIgnore] public string? ConfigurationErrorMessage { get => this.configurationErrorMessage; protected set => this.SetProperty(ref this.configurationErrorMessage, value, nameof(ConfigurationErrorMessage)); }

        /// <summary>
        /// Reading either bound runs EnsureBounds, so the first read after a reset blocks until
        /// every axis has been probed.
        /// </summary>
        [JsonIgnore]
        public SixDofInput? SixDofInputLowBound
        {
            get
            {
                this.EnsureBounds();
                return this.sixDofInputLowBound;
            }
            private set
            {
                this.sixDofInputLowBound = value;
                RaisePropertyChanged(this, nameof(SixDofInputLowBound));
            }
        }

        [JsonIgnore]
        public SixDofInput? SixDofInputHighBound
        {
            get
            {
                this.EnsureBounds();
                return this.sixDofInputHighBound;
            }
            private set
            {
                this.sixDofInputHighBound = value;
                RaisePropertyChanged(this, nameof(SixDofInputHighBound));
            }
        }

        /// <summary>
        /// Returns at once when both bounds are cached. Otherwise it starts one task per axis. Each
        /// task writes only its own axis on two shared new inputs, so the tasks never set the same
        /// property. The fields are assigned only after all tasks finish and no change notification
        /// is raised here.
        /// </summary>
        public void EnsureBounds()
        {
            if(this.sixDofInputLowBound != null && this.sixDofInputHighBound != null)
            {
                return;
            }

            SixDofInput sixDofInputLowBound = new SixDofInput();
            SixDofInput sixDofInputHighBound = new SixDofInput();

            Stopwatch sw = Stopwatch.StartNew();

            // When true, each axis task is waited on before the next one starts, so the probing
            // runs one axis after another.
            bool forceSingleThread = false;

            List<Task> tasks = new List<Task>();

            tasks.Add(Task.Run(() =>
            {
                this.Evaluate(sixDofInputLowBound, sixDofInputHighBound, (x, v) => x.Yaw = v);
            }));
            
            if (forceSingleThread)
            {
                Task.WaitAll(tasks.ToArray());
            }

            tasks.Add(Task.Run(() =>
            {
                this.Evaluate(sixDofInputLowBound, sixDofInputHighBound, (x, v) => x.Heave = v);
            }));

            if (forceSingleThread)
            {
                Task.WaitAll(tasks.ToArray());
            }

            tasks.Add(Task.Run(() =>
            {
                this.Evaluate(sixDofInputLowBound, sixDofInputHighBound, (x, v) => x.Sway = v);
            }));

            if (forceSingleThread)
            {
                Task.WaitAll(tasks.ToArray());
            }

            tasks.Add(Task.Run(() =>
            {
                this.Evaluate(sixDofInputLowBound, sixDofInputHighBound, (x, v) => x.Pitch = v);
            }));

            if (forceSingleThread)
            {
                Task.WaitAll(tasks.ToArray());
            }

            tasks.Add(Task.Run(() =>
            {
                this.Evaluate(sixDofInputLowBound, sixDofInputHighBound, (x, v) => x.Roll = v);
            }));

            if (forceSingleThread)
            {
                Task.WaitAll(tasks.ToArray());
            }

            tasks.Add(Task.Run(() =>
            {
                this.Evaluate(sixDofInputLowBound, sixDofInputHighBound, (x, v) => x.Surge = v);
            }));

            Task.WaitAll(tasks.ToArray());

            sw.Stop();

            this.sixDofInputLowBound = sixDofInputLowBound;
            this.sixDofInputHighBound = sixDofInputHighBound;
        }

        /// <summary>
        /// Probes one axis in both directions at once. Each direction uses its own runner and a
        /// JSON clone of this geometry, so live state and the shared runner stay untouched.
        /// </summary>
        private void Evaluate(SixDofInput sixDofInputLowBound, SixDofInput sixDofInputHighBound, Action<SixDofInput, double> setter)
        {
            Task taskLower = Task.Run(() =>
            {
                SimulationRunner sr = new SimulationRunner();
                ISimulationGeometry? clone = this.JsonCloneSimpleSameType(this.GetType()) as ISimulationGeometry;

                {
                    double v = 0;
                    double step = 0.25;

                    // Steps of 0.25 over at most 4000 iterations limit the search to ±1000.
                    for (int i = 0; i < 4000; i++)
                    {
                        v = v - step;

                        SixDofInput sixDofInputProbe = new SixDofInput();

                        setter(sixDofInputProbe, v);

                        sr.RunSimulation(clone, sixDofInputProbe, null, true);

                        // The bound is written before the scale check, so it ends at the first
                        // step that needed scaling: if the scale first drops below 1 at v = -12.5
                        // (step 50), the low bound is -12.5. If the scale never drops, the bound
                        // is -1000.
                        setter(sixDofInputLowBound, v);

                        if (sr.LastScale < 1)
                        {
                            break;
                        }
                    }
                }
            });

            Task taskUpper = Task.Run(() =>
            {
                SimulationRunner sr2 = new SimulationRunner();
                ISimulationGeometry? clone2 = this.JsonCloneSimpleSameType(this.GetType()) as ISimulationGeometry;

                {
                    double v = 0;
                    double step = 0.25;

                    for (int i = 0; i < 4000; i++)
                    {
                        v = v + step;

                        SixDofInput sixDofInputProbe = new SixDofInput();

                        setter(sixDofInputProbe, v);

                        sr2.RunSimulation(clone2, sixDofInputProbe, null, true);

                        // Mirrors the lower search, giving the first positive step that needed
                        // scaling, or 1000.
                        setter(sixDofInputHighBound, v);

                        if (sr2.LastScale < 1)
                        {
                            break;
                        }
                    }
                }
            });
            Task.WaitAll([taskLower, taskUpper]);
        }

        /// <summary>
        /// Allocates and lays out the actuators before hooking CollectionChanged, then wires
        /// centre-of-rotation changes and the axis limits.
        /// </summary>
        protected HexapodSettingsBase()
        {
            this.CreateOrAllocateMotors();

            this.Motors.CollectionChanged += (s, e) =>
            {
                AssignPositions();
            };
            CenterOfRotationOffset.PropertyChanged += (s, e) =>
            {
                this.OnCORUpdated();
            };

            // Pitch and surge get separate negative and positive limits; roll, yaw, heave and sway
            // each get one limit for both directions.
            this.AxisLimitingSettings = new AxisLimitingSettingsV2(this,
                (MotionAxis.PitchDegrees, LimitDirection.Negative),
                (MotionAxis.PitchDegrees, LimitDirection.Positive),
                (MotionAxis.RollDegrees, LimitDirection.Both),
                (MotionAxis.YawDegrees, LimitDirection.Both),
                (MotionAxis.HeaveMm, LimitDirection.Both),
                (MotionAxis.SwayMm, LimitDirection.Both),
                (MotionAxis.SurgeMm, LimitDirection.Negative),
                (MotionAxis.SurgeMm, LimitDirection.Positive));
        }

        public AxisLimitingSettingsV2 AxisLimitingSettings { get; }

        public event EventHandler? CORUpdated;

        public event EventHandler? SeatOffsetUpdated;

        /// <summary>
        /// Bounds depend on the centre of rotation, so they are dropped and recomputed on the next
        /// read.
        /// </summary>
        private void OnCORUpdated()
        {
            this.CORUpdated?.Invoke(this, EventArgs.Empty);
            this.ResetBounds();
        }

        /// <summary>
        /// Only raises the event; seat offsets do not trigger layout or clear the bounds.
        /// </summary>
        private void OnSeatOffsetUpdated()
        {
            this.SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts the bottom mounts in pairs on the triangle edges: actuators 0 and 1 on edge 0→2, 2
        /// and 3 on 2→1, 4 and 5 on 1→0. An index outside 0–5 leaves the position unchanged.
        /// </summary>
        protected void AssignPosition(TActuator motor, Point3D[] vertices)
        {
            (int p1, int p2)[] lines ={
                //First set (0)
                (0,2), //upper line
                (0,2), //lower line
                //Second set (2)
                (2,1),
                (2,1),
                //Third set (4)
                (1,0),
                (1,0)};

            int lineIdx = motor.Index;

            if (lineIdx < 0 || lineIdx >= lines.Length)
            {
                return;
            }

            (int p1, int p2) = lines[lineIdx];

            // Even indices sit MotorsSpacing from the start vertex and odd ones sit
            // MotorToMotorLinksSpacing further on. With the defaults, 650 and 970 on a 1620 side,
            // which puts each pair at the centre of its edge.
            double translation = MotorsSpacing + (motor.Index % 2) * this.MotorToMotorLinksSpacing;

            motor.MotorPosition = RenderingHelpers.MoveAlongVector(vertices[p1], vertices[p2], translation);
        }

        /// <summary>
        /// Places the top link floor projections on the inverted triangle, two actuators per edge.
        /// The edge order (1→0, 2→1, 0→2) differs from the bottom order, so each pair links a
        /// bottom edge to a different top edge.
        /// </summary>
        protected void AssignTopLinksPosition(TActuator motor, Point3D[] vertices)
        {
            Point3D res = new Point3D();

            (int p1, int p2)[] lines ={
                //First set (0)
                (1,0),
                //Second set (2)
                (2,1),
                //Third set (4)
                (0,2)};

            int lineIdx = motor.Index;

            // There are three edges with two actuators each, so indices 0–5 are accepted.
            if (lineIdx < 0 || lineIdx >= lines.Length*2)
            {
                return;
            }

            // Here the even index gets the extra spacing. With the defaults, even links sit at 805
            // and odd at 770 on a 1575 side, which again centres each pair.
            double translation = this.TopLinksSpacing + ((motor.Index + 1) % 2) * this.TopMotorToMotorLinksSpacing;

            (int p1, int p2) = lines[lineIdx / 2];

            res = RenderingHelpers.MoveAlongVector(vertices[p1], vertices[p2], translation);

            motor.TopLinkConfig.FloorProjection = res;
        }

        /// <summary>
        /// Each spacing setter runs the layout again before raising PropertyChanged.
        /// </summary>
        public double MotorsSpacing { get => this.motorsSpacing; set => this.SetProperty(ref this.motorsSpacing, value, nameof(MotorsSpacing), this.AssignPositions); }

        public double MotorToMotorLinksSpacing { get => this.motorToMotorLinksSpacing; set => this.SetProperty(ref this.motorToMotorLinksSpacing, value, nameof(MotorToMotorLinksSpacing), this.AssignPositions); }

        public double TopMotorToMotorLinksSpacing { get => this.topMotorToMotorLinksSpacing; set => this.SetProperty(ref this.topMotorToMotorLinksSpacing, value, nameof(TopMotorToMotorLinksSpacing), this.AssignPositions); }

        public double TopLinksSpacing { get => this.topLinksSpacing; set => this.SetProperty(ref this.topLinksSpacing, value, nameof(TopLinksSpacing), this.AssignPositions); }

        /// <summary>
        /// Pads the loaded actuators back to six and lays them out, since Deserializing emptied the
        /// collection first.
        /// </summary>
        protected override void Deserialized(StreamingContext context)
        {
            this.CreateOrAllocateMotors();
        }

        /// <summary>
        /// IsLoading suppresses a layout for every actuator SetSize adds; one AssignPositions runs
        /// after the flag is cleared.
        /// </summary>
        private void CreateOrAllocateMotors()
        {
            this.IsLoading = true;
            _ = this.MotorsEx;
            this.IsLoading = false;
            this.AssignPositions();
        }

        /// <summary>
        /// Empties the collection before loading so it holds only the loaded actuators, not those
        /// added to the constructor's defaults.
        /// </summary>
        protected override void Deserializing(StreamingContext context)
        {
            this.Motors.Clear();
        }

        public bool IsLoading { get => this.isLoading; set => this.SetProperty(ref this.isLoading, value, nameof(IsLoading)); }

        /// <summary>
        /// Does nothing while loading or deserializing. With UseAsync set, the debounced run is
        /// marshalled to the application dispatcher, so Application.Current must exist then;
        /// otherwise the layout runs on the calling thread.
        /// </summary>
        protected void AssignPositions()
        {
            if (this.IsDeserializing || this.IsLoading)
            {
                return;
            }

            if (this.UseAsync)
            {
                this._assignPositionDebouncer.Schedule(AssignPositionDebounceDelay, () => Application.Current.Dispatcher.Invoke(this.AssignPositionsCore));
            }
            else
            {
                this.AssignPositionsCore();
            }
        }

        public ObservableCollection<TActuator> Motors { get; } = new ObservableCollection<TActuator>();

        [JsonIgnore] public virtual ObservableCollection<HitBox> HitBoxes { get; } = new ObservableCollection<HitBox>();

        public SimHub.Plugins.Motion.MotionCompensation._6DofData.SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new SixDofsMotionCompensationSettings();

        [JsonIgnore] public bool UseAsync { get => this.useAsync; set => this.SetProperty(ref this.useAsync, value, nameof(UseAsync)); }

        /// <summary>
        /// Renumbers actuators in collection order, places mounts and top links, then derives the
        /// neutral height from the first actuator and applies it to the rest. It also records each
        /// actuator's neutral singularity angle and hit-box distance as the baseline for the
        /// scores.
        /// </summary>
        public void AssignPositionsCore()
        {
            lock (this.SimulationRunner)
            {
                // Triangle side is twice the spacing plus the pair spacing, which matches the
                // offsets AssignPosition uses.
                Point3D[] vertices = RenderingHelpers.ComputeTriangleVertices(this.MotorsSpacing * 2 + this.MotorToMotorLinksSpacing);

                Point3D[] topVertices = RenderingHelpers.ComputeTriangleVerticesBottomUp(this.TopLinksSpacing * 2 + this.TopMotorToMotorLinksSpacing);

                int counter = 0;

                foreach (TActuator motor in this.Motors)
                {
                    motor.IsAutomaticPlacement = true;

                    motor.Index = counter;

                    this.AssignActuatorsCommonValues(motor);

                    AssignPosition(motor, vertices);

                    this.AssignTopLinksPosition(motor, topVertices);

                    counter++;
                }

                if(this.Motors.Any())
                {
                    TActuator firstMotor = this.Motors[0];

                    Point3D? maybeDefaultOffset = this.GetDefaultMotorZOffset(firstMotor);

                    // Without a valid pose the first actuator falls back to the default point, and
                    // the error flag is raised below.
                    firstMotor.TopLinkConfig.NeutralPlatformPosition = maybeDefaultOffset ?? default;
                    firstMotor.TopLinkConfig.CurrentPosition = maybeDefaultOffset ?? default;

                    this.ConfigurationError = maybeDefaultOffset == null;

                    if(this.ConfigurationError)
                    {
                        this.ConfigurationErrorMessage = "Could not compute a valid initial pose.";
                        this.ConfigurationError = true;
                    }

                    // Every other actuator shares this height, so the neutral platform is level at
                    // the first actuator's solved height.
                    double deltaZ = firstMotor.TopLinkConfig.NeutralPlatformPosition.Z - firstMotor.TopLinkConfig.FloorProjection.Z;

                    this.PlatformDefaultZOffset = deltaZ;

                    foreach (TActuator motor in this.Motors.Skip(1))
                    {
                        Point3D newPosition = motor.TopLinkConfig.FloorProjection;

                        newPosition.Z = newPosition.Z + deltaZ;
                        motor.TopLinkConfig.NeutralPlatformPosition = newPosition;
                        motor.TopLinkConfig.CurrentPosition = newPosition;
                    }

                    // Both evaluations need six actuators, because the singularity plane uses
                    // actuators 0, 2 and 4.
                    if (this.Motors.Count == 6)
                    {
                        this.EvaluateSingularities();
                    }

                    if (this.Motors.Count == 6)
                    {
                        this.EvaluateHitBoxes(DMatrix4x4.Identity);
                    }

                    for (int i = 0; i < this.Motors.Count; i++)
                    {
                        ActuatorBase motor = this.Motors[i] as ActuatorBase;
                        motor.InitialSingularityAngle = motor.SingularityAngle;

                        motor.InitialDistanceToHitBox = motor.DistanceToHitBox;

                        // A missing distance counts as 0, which is not inside; a negative signed
                        // distance means the actuator is inside a hit box.
                        bool isInHitBoxNeutral = (motor.InitialDistanceToHitBox?.SignedDistance ?? 0) < 0;

                        // The hit-box check runs only when a neutral pose was found, so the
                        // earlier message is kept.
                        if (!this.ConfigurationError)
                        {
                            this.ConfigurationErrorMessage = "Safety perimeter is hitting one or more actuators in neutral pose.";
                            this.ConfigurationError |= isInHitBoxNeutral;
                        }
                    }
                }

                // The geometry has changed, so the runner's copy and the cached bounds are stale.
                this.SimulationRunner.ClearCopy();

                this.ResetBounds();
            }
            // Raised after the lock is released, so handlers run outside the layout lock.
            this.MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Transforms each enabled hit box into world space with the pose and the platform offset,
        /// then stores on each actuator its smallest signed distance. Null results are skipped;
        /// with none left the distance is null and the signed value 0.
        /// </summary>
        private void EvaluateHitBoxes(DMatrix4x4 transform)
        {
            List<OBB> hitBoxes = new List<OBB>();

            for (int i = 0; i < this.HitBoxes.Count; i++)
            {
                HitBox hitBox = this.HitBoxes[i];

                if (!hitBox.IsEnabled)
                {
                    continue;
                }

                hitBoxes.Add(hitBox.GetWorldSpaceOBB(transform,this.PlatformDefaultZOffset));
            }

            for (int i = 0; i < this.Motors.Count; i++)
            {
                ActuatorBase actuator = this.Motors[i] as ActuatorBase;

                CylinderToOBBResult? minDistance = null;

                for (int h = 0; h < hitBoxes.Count; h++)
                {
                    OBB hitBox = hitBoxes[h];

                    CylinderToOBBResult? result = actuator.GetDistanceToHitBox(hitBox);

                    if (result == null)
                    {
                        continue;
                    }

                    if (minDistance == null || result.SignedDistance < minDistance.SignedDistance)
                    {
                        minDistance = result;
                    }
                }

                actuator.DistanceToHitBox = minDistance;
                actuator.DistanceToHitBoxSigned = minDistance?.SignedDistance ?? 0;
            }
        }

        /// <summary>
        /// Raises change notifications so bound readers fetch again, which makes EnsureBounds probe
        /// anew.
        /// </summary>
        private void ResetBounds()
        {
            this.SimulationRunner.ClearCopy();
            this.sixDofInputLowBound = null;
            this.sixDofInputHighBound = null;
            RaisePropertyChanged(this, nameof(SixDofInputLowBound));
            RaisePropertyChanged(this, nameof(SixDofInputHighBound));
        }

        [JsonIgnore] public bool SimulationError { get => this.simulationError; private set => this.SetProperty(ref this.simulationError, value, nameof(SimulationError)); }

        [JsonIgnore]
        public virtual double FloorOffset => -50;

        [JsonIgnore] public double PlatformDefaultZOffset { get => this.platformDefaultZOffset; private set => this.SetProperty(ref this.platformDefaultZOffset, value, nameof(PlatformDefaultZOffset)); }

        public double SeatZOffset { get => this.seatZOffset; set => this.SetProperty(ref this.seatZOffset, value, nameof(SeatZOffset), this.OnSeatOffsetUpdated); }
        public double SeatYOffset { get => this.seatYOffset; set => this.SetProperty(ref this.seatYOffset, value, nameof(SeatYOffset), this.OnSeatOffsetUpdated); }

        /// <summary>
        /// Identity until the first Simulate, so TryPromoteResultsFrom on a fresh source replays
        /// the neutral pose.
        /// </summary>
        [JsonIgnore] public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;

        /// <summary>
        /// Calls SetSize with six and CreateDefaultActuator, then renumbers. Removing the handler
        /// before adding it keeps one subscription per actuator however often this is read.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TActuator> MotorsEx
        {
            get
            {
                this.Motors.SetSize(6, this.CreateDefaultActuator);

                int idx = 0;

                foreach (TActuator motor in this.Motors)
                {
                    motor.Index = idx++;
                    motor.MotorRotationChanged -= this.Motor_MotorRotationChanged;
                    motor.MotorRotationChanged += this.Motor_MotorRotationChanged;
                }

                return this.Motors;
            }
        }

        /// <summary>
        /// A rotated motor changes the geometry, so the layout runs again through the same loading
        /// and async rules.
        /// </summary>
        private void Motor_MotorRotationChanged(object? sender, EventArgs e)
        {
            this.AssignPositions();
        }

        /// <summary>
        /// No range check: an index outside the collection throws from the indexer.
        /// </summary>
        public IActuator? GetActuator(int idx)
        {
            return this.Motors[idx];
        }

        public int GetActuatorCount()
        {
            return this.Motors.Count;
        }

        public SixDofInput? LastAcceptedInput { get => this.lastAcceptedInput; private set => this.SetProperty(ref this.lastAcceptedInput, value, nameof(LastAcceptedInput)); }

        /// <summary>
        /// Takes the platform plane through the current top links of actuators 0, 2 and 4. For each
        /// actuator, asin of the normalised dot product gives the signed angle, in degrees, between
        /// the plane and the line from the top link to the singularity start. A line along the
        /// normal gives ±90 and one in the plane gives 0.
        /// </summary>
        private void EvaluateSingularities()
        {
            DVector3 pl1 = this.Motors[0].TopLinkConfig.CurrentPosition.ToDVector3();
            DVector3 pl2 = this.Motors[2].TopLinkConfig.CurrentPosition.ToDVector3();
            DVector3 pl3 = this.Motors[4].TopLinkConfig.CurrentPosition.ToDVector3();

            DVector3 normal = DVector3.Cross(pl2 - pl1, pl3 - pl1);

            for(int i = 0; i < this.Motors.Count; i++)
            {
                ActuatorBase motor = this.Motors[i] as ActuatorBase;

                Point3D singularityStartPosition = motor.GetSingularityStartPosition();

                DVector3 direction = singularityStartPosition.ToDVector3() - motor.TopLinkConfig.CurrentPosition.ToDVector3();

                double dot = DVector3.Dot(normal, direction);

                double directionLength = direction.Length();

                double normalLength = normal.Length();

                double rad = Math.Asin(dot / (directionLength * normalLength));

                double deg = rad * (180.0 / Math.PI);

                motor.SingularityAngle = deg;
            }
        }

        /// <summary>
        /// Null means not yet computed; EnsureBounds fills both, and ResetBounds clears both.
        /// </summary>
        private SixDofInput? sixDofInputLowBound;
        private SixDofInput? sixDofInputHighBound;
    }
}
