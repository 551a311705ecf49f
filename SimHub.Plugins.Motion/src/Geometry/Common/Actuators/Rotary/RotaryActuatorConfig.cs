/*
 * Models a rotary actuator: a motor turns a crank of CrankLength, and a rod joins the crank tip to
 * the top link. Whenever MotorRotation (about Z) or MotorTiltRotation (about Y) changes, the motor
 * orientation is rebuilt as a rotation matrix and its inverse. Those matrices, MotorPosition and a
 * crank angle together place the crank tip in world space. UpdateMotorAngleFromTargetPosition
 * stores a target on TopLinkConfig, solves for the crank angle in the motor's local frame with
 * ComputeMotorAngle, and writes CrankRotation, its best and worse limits and RotationError, which
 * IsInvalid and GetUsagePercent then read. Each setter ignores equal values and notifies the
 * values derived from it.
 */
using System;
using SimHub.Plugins.Motion.Core.Maths;
using System.Windows.Media.Media3D;
using Newtonsoft.Json;
using GameReaderCommon;
using HelixToolkit.Wpf;
using SimHub.Plugins.Motion.Geometry.Common;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary
{
    public class RotaryActuatorConfig : ActuatorBase
    {
        private double _motorRotation;
        private double _motorTiltRotation;
        private bool _rotationError;
        private double _crankRotation;
        private double _worseCrankRotation;
        private double _bestCrankRotation;
        private double _crankRotationRange;
        private double _crankLength;
        private bool _reverseCrankDirection;
        private double _crankDefaultRotation;
        private double _rodLength;

        /// <summary>
        /// Singularity checks start from the crank tip at the current CrankRotation.
        /// </summary>
        public override Point3D GetSingularityStartPosition()
            => GetCurrentCrankExtremity();

        /// <summary>
        /// Dimension labels are shown only when showDimensions is true.
        /// </summary>
        public override IActuatorView CreateView(Model3DGroup view, HelixViewport3D helixViewportMotorView, bool showDimensions, bool showHitBoxes)
            => new RotaryActuatorView(view, this, helixViewportMotorView)
            {
                LabelVisibility = showDimensions
            };

        /// <summary>
        /// Brings world points into the motor's frame for ComputeMotorAngle; it is left out of JSON
        /// because it is rebuilt from the two motor angles.
        /// </summary>
        [JsonIgnore]
        public DMatrix4x4 MotorRotationMatrixInverse
        {
            get => _motorRotationMatrixInverse;
            private set
            {
                if (_motorRotationMatrixInverse == value) return;
                _motorRotationMatrixInverse = value;
                NotifyPropertyChanged(nameof(MotorRotationMatrixInverse));
            }
        }

        [JsonIgnore]
        public DMatrix4x4 MotorRotationMatrix
        {
            get => _motorRotationMatrix;
            private set
            {
                if (_motorRotationMatrix == value) return;
                _motorRotationMatrix = value;
                NotifyPropertyChanged(nameof(MotorRotationMatrix));
            }
        }

        public event EventHandler CrankLengthChanged;
        public event EventHandler CrankRotationChanged;
        public event EventHandler RotationErrorChanged;

        /// <summary>
        /// Degrees about Z; a change rebuilds both matrices before this property's own notification
        /// goes out.
        /// </summary>
        public double MotorRotation
        {
            get => _motorRotation;
            set
            {
                if (_motorRotation == value) return;
                _motorRotation = value;
                OnMotorRotationChanged();
                NotifyPropertyChanged(nameof(MotorRotation));
            }
        }

        /// <summary>
        /// Degrees about Y; left out of JSON while it holds the default 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double MotorTiltRotation
        {
            get => _motorTiltRotation;
            set
            {
                if (_motorTiltRotation == value) return;
                _motorTiltRotation = value;
                OnMotorRotationChanged();
                NotifyPropertyChanged(nameof(MotorTiltRotation));
            }
        }

        /// <summary>
        /// Written by UpdateMotorAngleFromTargetPosition; IsInvalid reads it, so IsInvalid is
        /// notified as well.
        /// </summary>
        [JsonIgnore]
        public bool RotationError
        {
            get => _rotationError;
            set
            {
                if (_rotationError == value) return;
                _rotationError = value;
                NotifyPropertyChanged(nameof(IsInvalid));
                OnRotationErrorChanged();
                NotifyPropertyChanged(nameof(RotationError));
            }
        }

        [JsonIgnore]
        public override bool IsInvalid => RotationError || Math.Abs(ActuatorPositionPercent) > 1f;

        private void OnRotationErrorChanged()
        {
            RotationErrorChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnCrankLengthChanged()
        {
            CrankLengthChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnCrankRotationChanged()
        {
            CrankRotationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Crank angle in degrees as an offset from the default angle, negated when
        /// ReverseCrankDirection is set; runtime state, not serialized.
        /// </summary>
        [JsonIgnore]
        public double CrankRotation
        {
            get => _crankRotation;
            set
            {
                if (_crankRotation == value) return;
                _crankRotation = value;

                NotifyPropertyChanged(nameof(ActuatorPositionPercent));
                NotifyPropertyChanged(nameof(IsInvalid));
                OnCrankRotationChanged();
                NotifyPropertyChanged(nameof(CrankRotation));
            }
        }

        /// <summary>
        /// Clamped end of the usage scale, derived from the direction pointing away from the
        /// target; GetUsagePercent measures against it.
        /// </summary>
        [JsonIgnore]
        public double WorseCrankRotation
        {
            get => _worseCrankRotation;
            set
            {
                if (_worseCrankRotation == value) return;
                _worseCrankRotation = value;
                OnCrankRotationChanged();
                NotifyPropertyChanged(nameof(WorseCrankRotation));
            }
        }

        [JsonIgnore]
        public double BestCrankRotation
        {
            get => _bestCrankRotation;
            set
            {
                if (_bestCrankRotation == value) return;
                _bestCrankRotation = value;
                OnCrankRotationChanged();
                NotifyPropertyChanged(nameof(BestCrankRotation));
            }
        }

        /// <summary>
        /// Total sweep in degrees centred on the default angle, so the crank may move half of it
        /// either way.
        /// </summary>
        public double CrankRotationRange
        {
            get => _crankRotationRange;
            set
            {
                if (_crankRotationRange == value) return;
                _crankRotationRange = value;
                NotifyPropertyChanged(nameof(ActuatorPositionPercent));
                NotifyPropertyChanged(nameof(IsInvalid));
                OnCrankRotationChanged();
                NotifyPropertyChanged(nameof(CrankRotationRange));
            }
        }

        public double CrankLength
        {
            get => _crankLength;
            set
            {
                if (_crankLength == value) return;
                _crankLength = value;
                OnCrankLengthChanged();
                NotifyPropertyChanged(nameof(CrankLength));
            }
        }

        public bool ReverseCrankDirection
        {
            get => _reverseCrankDirection;
            set
            {
                if (_reverseCrankDirection == value) return;
                _reverseCrankDirection = value;
                OnReverseCrankDirectionChanged();
                NotifyPropertyChanged(nameof(ReverseCrankDirection));
            }
        }

        /// <summary>
        /// The matrices do not depend on the direction flag, so the base notification is raised
        /// without rebuilding them.
        /// </summary>
        public void OnReverseCrankDirectionChanged()
        {
            OnCrankRotationChanged();
            base.OnMotorRotationChanged();
        }

        public double CrankDefaultRotation
        {
            get => _crankDefaultRotation;
            set
            {
                if (_crankDefaultRotation == value) return;
                _crankDefaultRotation = value;
                OnCrankRotationChanged();
                NotifyPropertyChanged(nameof(CrankDefaultRotation));
            }
        }

        /// <summary>
        /// The offset is added before mirroring: default 30 with offset 10 gives 40, or 140 when
        /// reversed, so a positive offset turns the crank the other way when reversed.
        /// </summary>
        public double GetDefaultAngle(double offset = 0)
        {
            var angle = CrankDefaultRotation + offset;
            if (ReverseCrankDirection)
                angle = 180 - angle;
            return angle;
        }

        /// <summary>
        /// Scales the crank rotation against half the range each way, so that plus or minus half
        /// the range corresponds to plus or minus 1.
        /// </summary>
        [JsonIgnore]
        public override double ActuatorPositionPercent
            => CrankRotation.Map(-CrankRotationRange / 2, CrankRotationRange / 2, -1, 1, false);

        /// <summary>
        /// Reverses the percent scaling: 0.5 with a 120 degree range gives 30 degrees.
        /// </summary>
        public double CrankRotationFromPercent(double value)
            => value * (CrankRotationRange / 2);

        public double RodLength
        {
            get => _rodLength;
            set
            {
                if (_rodLength == value) return;
                _rodLength = value;
                NotifyPropertyChanged(nameof(RodLength));
            }
        }

        public double GetActualAngle() => GetDefaultAngle(CrankRotation);
        public double GetBestAngle() => GetDefaultAngle(BestCrankRotation);
        public double GetWorseAngle() => GetDefaultAngle(WorseCrankRotation);

        public Point3D GetDefaultCrankExtremity()
            => GetCrankExtremity(GetDefaultAngle());

        /// <summary>
        /// The point CrankLength along local Y is swung about the motor's X axis by the absolute
        /// angle, turned by the motor orientation, then moved to MotorPosition.
        /// </summary>
        public Point3D GetCrankExtremity(double angle)
        {
            var rotationMatrix = DMatrix4x4.CreateRotationX((float)GeometryUtilities.DegreeToRadian(angle));

            var localPoint = new DVector3(0.0, CrankLength, 0.0);
            var worldPoint = DVector3.Transform(localPoint, rotationMatrix * MotorRotationMatrix);
            return new Point3D(worldPoint.X + MotorPosition.X, worldPoint.Y + MotorPosition.Y, worldPoint.Z + MotorPosition.Z);
        }

        public Point3D GetCurrentCrankExtremity()
            => GetCrankExtremity(GetActualAngle());

        /// <summary>
        /// The inverse applies the negated angles in the opposite order, because the inverse of a
        /// product of rotations is the product of their inverses taken backwards.
        /// </summary>
        protected override void OnMotorRotationChanged()
        {
            MotorRotationMatrixInverse = DMatrix4x4.CreateRotationZ((float)GeometryUtilities.DegreeToRadian(-MotorRotation))
                * DMatrix4x4.CreateRotationY((float)GeometryUtilities.DegreeToRadian(-MotorTiltRotation));

            MotorRotationMatrix = DMatrix4x4.CreateRotationY((float)GeometryUtilities.DegreeToRadian(MotorTiltRotation))
                * DMatrix4x4.CreateRotationZ((float)GeometryUtilities.DegreeToRadian(MotorRotation));


            // Crank tip positions depend on the new matrices, so position listeners are notified
            // after the rebuild.
            OnMotorPositionChanged();
            base.OnMotorRotationChanged();
        }

        /// <summary>
        /// Returns true when the target cannot be reached within range. The target is stored first
        /// so that GetUsagePercent measures against it.
        /// </summary>
        public bool UpdateMotorAngleFromTargetPosition(double rodLength, DVector3 targetPos)
        {
            TopLinkConfig.CurrentPosition = targetPos.ToPoint3D();
            var motorPosition = MotorPosition.ToDVector3();

            // This angle is already mirrored for reverse direction; the solver's angles are
            // offsets from it and are therefore negated below when reversed.
            var initialAngle = GetDefaultAngle();
            var solution = ComputeMotorAngle(motorPosition, MotorRotationMatrixInverse,
              CrankLength, rodLength, initialAngle, targetPos);

            // Example with range 120: for alpha 100 and initial angle 90, worse is 190 - 360 =
            // -170, clamped to -60, and best is 10.
            if (ReverseCrankDirection)
                WorseCrankRotation = (-solution.WorseAngle).Clamp(-CrankRotationRange / 2, CrankRotationRange / 2);
            else
                WorseCrankRotation = (solution.WorseAngle - 360).Clamp(-CrankRotationRange / 2, CrankRotationRange / 2);
            BestCrankRotation = (solution.BestAngle * (ReverseCrankDirection ? -1 : 1))
                .Clamp(-CrankRotationRange / 2, CrankRotationRange / 2);

            // Angle is null only when the rod is shorter than the target's offset along the motor
            // axis.
            if (solution.Angle != null)
            {
                // A solution outside the range stretches the usage scale across the full range.
                if (Math.Abs(solution.Angle.Value) > CrankRotationRange / 2)
                {
                    WorseCrankRotation = CrankRotationRange / 2;
                    BestCrankRotation = -CrankRotationRange / 2;
                }
                // CrankRotation is set before RotationError because the error check reads
                // ActuatorPositionPercent, which is derived from it.
                CrankRotation = solution.Angle.GetValueOrDefault() * (ReverseCrankDirection ? -1 : 1);
                RotationError = Math.Abs(ActuatorPositionPercent) > 1f || !solution.HasSolution;
            }
            else
            {
                RotationError = true;
            }
            return RotationError;
        }

        /// <summary>
        /// Angles are in degrees relative to the initial angle. HasSolution is false whenever the
        /// tip cannot meet the rod length exactly, even if Angle is set.
        /// </summary>
        public class SolverResult
        {
            public double? Angle { get; internal set; }
            public double BestAngle { get; internal set; }
            public double WorseAngle { get; internal set; }
            public bool HasSolution { get; internal set; } = true;
        }

        private SolverResult ComputeMotorAngle(DVector3 motorAxisCenter, DMatrix4x4 motorRotationMatrixInverse, double crankLength, double linkLength, double initialAngle, DVector3 targetPosition)
        {
            var solverResult = new SolverResult();

            // In this frame X runs along the motor axis and the crank sweeps the Y-Z plane.
            var localTargetPos = DVector3.Transform(targetPosition - motorAxisCenter, motorRotationMatrixInverse);

            // The target's X offset is fixed, so the rod's reach within the Y-Z plane is the
            // square root of rod² minus x². For example, rod 25 and x 7 give 24.
            var localTargetXRem = linkLength * linkLength - localTargetPos.X * localTargetPos.X;
            if (localTargetXRem < 0)
            {
                solverResult.HasSolution = false;
                return solverResult;
            }

            var screwLength = Math.Sqrt(localTargetXRem);

            // d is the target's distance from the axis; alpha is its direction in degrees,
            // measured from +Y toward +Z.
            var centerScrewDistance = Math.Sqrt(localTargetPos.Z * localTargetPos.Z + localTargetPos.Y * localTargetPos.Y);
            var alpha = GeometryUtilities.RadianToDegree(Math.Atan2(localTargetPos.Z, localTargetPos.Y));

            solverResult.BestAngle = alpha - initialAngle;
            solverResult.WorseAngle = alpha + 180 - initialAngle;

            // Too far: even with the crank and the planar rod in line, the tip falls short, so the
            // crank points straight at the target and the result is marked as having no solution.
            if (centerScrewDistance > Math.Abs(crankLength + screwLength))
            {
                solverResult.Angle = alpha - initialAngle;
                solverResult.HasSolution = false;
                return solverResult;
            }

            // Too close for any triangle to form, so the crank points opposite the target and the
            // result is marked as having no solution.
            if (centerScrewDistance < Math.Abs(screwLength - crankLength))
            {
                solverResult.Angle = alpha - 180 - initialAngle;
                solverResult.HasSolution = false;
                return solverResult;
            }

            // Law of cosines on the triangle formed by the axis, the tip and the target. For
            // example, r 10, d 26 and u 24 give cos beta = 200/520, so beta is about 67.4 and the
            // candidates are alpha ± 67.4.
            var u = screwLength;
            var r = crankLength;
            var d = centerScrewDistance;
            var cosbeta = (r * r + d * d - u * u) / (2 * r * d);
            var beta = Math.Acos(cosbeta);

            var angleDegree1 = alpha - GeometryUtilities.RadianToDegree(beta);
            var angleDegree2 = alpha + GeometryUtilities.RadianToDegree(beta);

            double Difference(double orig, double target)
                => orig = Math.Abs(GeometryUtilities.AnglesDifference(orig, target));
            var d1 = Difference(angleDegree1, initialAngle);
            var d2 = Difference(angleDegree2, initialAngle);

            // Of the two mirror-image crank positions, the one closer to the initial angle is
            // kept.
            if (d1 < d2)
            {
                solverResult.Angle = angleDegree1 - initialAngle;
            }
            else
            {
                solverResult.Angle = angleDegree2 - initialAngle;
            }

            return solverResult;
        }

        /// <summary>
        /// Measures the top-link-to-tip distance at the worse, best and current angles. Offset
        /// relates the current distance to the smaller and larger of the other two, and that result
        /// is rescaled by *2 - 1 and made absolute, so 0.5 gives 0 and 0 or 1 gives 1.
        /// </summary>
        public override double GetUsagePercent()
        {
            var worseUsage = (TopLinkConfig.CurrentPosition - GetCrankExtremity(GetWorseAngle())).Length;
            var bestUsage = (TopLinkConfig.CurrentPosition - GetCrankExtremity(GetBestAngle())).Length;
            var currentUsage = (TopLinkConfig.CurrentPosition - GetCrankExtremity(GetActualAngle())).Length;

            var maxUsage = Math.Max(bestUsage, worseUsage);
            return Math.Abs(Math.Min(bestUsage, worseUsage).Offset(maxUsage, currentUsage, false) * 2 - 1);
        }

        /// <summary>
        /// Range and movement unit are both in degrees for this actuator type.
        /// </summary>
        public override double GetActuatorRange()
            => CrankRotationRange;

        public override ActuatorMovementUnit GetActuatorMovementUnit()
            => ActuatorMovementUnit.Degrees;

        public override double GetCrankLength()
            => CrankLength;

        /// <summary>
        /// Identity matches zero rotation and tilt, which never trigger a rebuild because the
        /// setters skip equal values.
        /// </summary>
        private DMatrix4x4 _motorRotationMatrixInverse = DMatrix4x4.Identity;

        private DMatrix4x4 _motorRotationMatrix = DMatrix4x4.Identity;
    }
}
