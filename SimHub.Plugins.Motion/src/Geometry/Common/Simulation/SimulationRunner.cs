/*
 * Applies a geometry's pose after optionally shrinking it in three passes run on a cached clone of
 * the geometry: actuator capacity, singularity score and hitbox score. Each pass turns its metric
 * into a scale through its own ActiveDownScaler, kept between calls, and may binary-search an
 * input scale that brings the metric to the scaled target. Each pass's adjusted input feeds the
 * next. Only the final input is solved on the real geometry, whose result becomes SimulationError,
 * while the pass scales multiply into LastScale. With RunScaler off, the input is solved directly
 * and every scale reports 1.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System;
using System.ComponentModel;
using TaltaZa;

namespace SimHub.Plugins.Motion.Geometry.Common.Simulation
{
    public class SimulationRunner : INotifyPropertyChanged
    {
        /// <summary>
        /// Safety range and prediction for both the singularity and the hitbox passes, given as
        /// fractions like the capacity values after their division by 100.
        /// </summary>
        private const double SingularitySafetyRange = 0.1;
        private const double SingularityPrediction = 0.05;

        private double lastScale;
        private double singularityScale;
        private SixDofInput lastAcceptedInput;
        private bool simulationError;

        public event EventHandler SimulationUpdated;

        public event PropertyChangedEventHandler PropertyChanged;

        public double LastScale
        {
            get => lastScale;
            private set
            {
                if (lastScale == value)
                {
                    return;
                }
                lastScale = value;
                OnPropertyChanged(nameof(LastScale));
            }
        }

        public double SingularityScale
        {
            get => singularityScale;
            private set
            {
                if (singularityScale == value)
                {
                    return;
                }
                singularityScale = value;
                OnPropertyChanged(nameof(SingularityScale));
            }
        }

        public SixDofInput LastAcceptedInput
        {
            get => lastAcceptedInput;
            private set
            {
                if (Equals(lastAcceptedInput, value))
                {
                    return;
                }
                lastAcceptedInput = value;
                OnPropertyChanged(nameof(LastAcceptedInput));
            }
        }

        public bool SimulationError
        {
            get => simulationError;
            private set
            {
                if (simulationError == value)
                {
                    return;
                }
                simulationError = value;
                OnPropertyChanged(nameof(SimulationError));
            }
        }

        protected TimeWatcher timeWatcher = new TimeWatcher();
        /// <summary>
        /// One scaler per pass, held in fields so each pass reuses the same scaler object on every
        /// call.
        /// </summary>
        private ActiveDownScaler overflowScalerTime = new ActiveDownScaler();
        private ActiveDownScaler singularityScaler = new ActiveDownScaler();
        private ActiveDownScaler hitboxScaler = new ActiveDownScaler();

        /// <summary>
        /// Cached clone used for trial solves, so within a call the real geometry is solved only
        /// once; ClearCopy resets it.
        /// </summary>
        private ISimulationGeometry simulationCopy;
        private double lastValidInputScale;
        /// <summary>
        /// Previous singularity state, so LogSingularityState logs only when the zone is entered or
        /// left.
        /// </summary>
        private bool wasInSingularity = false;

        public void RunSimulation(ISimulationGeometry geometry, SixDofInput sixDofInput, ITimeData timedata = null, bool bypassScalerTime = false)
        {
            // Without timing from the caller, the elapsed time comes from this runner's own
            // TimeWatcher.
            if (timedata == null)
            {
                timedata = timeWatcher.GetDtMs();
            }

            var input = sixDofInput.Clone();

            if (geometry.RunScaler)
            {
                // The copy is reused across calls, so changes made to the geometry after it was
                // cloned reach the passes only after ClearCopy.
                var copy = GetSimulationCopy(geometry);

                // === STEP 1: Actuator capacity scaling =======================
                var capacityScaledResult = RunScalingPass(
                    copy, input, timedata, bypassScalerTime,
                    overflowScalerTime, () => copy.GetMotorsUsage(),
                    geometry.ActuatorSafetyRangePercent / 100.0,
                    geometry.ActuatorSafetyRangePredictionPercent / 100.0);

                // Track the scale that actually brought us into valid actuator range
                if (capacityScaledResult.UpdatedInputScale.HasValue)
                {
                    lastValidInputScale = capacityScaledResult.UpdatedInputScale.Value;
                }

                // === STEP 2: Singularity scaling =============================
                var singularityScaledResult = RunScalingPass(
                    copy, capacityScaledResult.AdjustedInput, timedata, bypassScalerTime,
                    singularityScaler, () => copy.GetSingularityScore(),
                    SingularitySafetyRange, SingularityPrediction, skipIfNotDownScaled: true);

                // The singularity pass, like the hitbox pass, does not solve its own input first;
                // it reads its metric from the pose the copy last solved in the pass before it.
                SingularityScale = singularityScaledResult.Scale;
                LogSingularityState(singularityScaledResult);

                // === STEP 3: HitBox scaling ==================================
                var hitboxScaledResult = RunScalingPass(
                    copy, singularityScaledResult.AdjustedInput, timedata, bypassScalerTime,
                    hitboxScaler, () => copy.GetHitBoxScore(),
                    SingularitySafetyRange, SingularityPrediction, skipIfNotDownScaled: true);

                // If hitbox scaling required a binary search, remember that safer scale too
                if (hitboxScaledResult.UpdatedInputScale.HasValue)
                {
                    lastValidInputScale = hitboxScaledResult.UpdatedInputScale.Value;
                }

                // === COMBINE RESULTS =========================================
                LastScale = capacityScaledResult.Scale * singularityScaledResult.Scale * hitboxScaledResult.Scale;
                // Example: capacity 0.8, singularity 1 and hitbox 0.9 give a LastScale of 0.72.
                // Only this call touches the real geometry, and its invalid flag becomes
                // SimulationError.
                SimulationError = geometry.RunSimulation(hitboxScaledResult.AdjustedInput);
                LastAcceptedInput = hitboxScaledResult.AdjustedInput.Clone();
            }
            else
            {
                // Without scaling, the input is solved as given and both scales report 1.
                SimulationError = geometry.RunSimulation(input);
                LastAcceptedInput = input.Clone();
                LastScale = 1.0;
                SingularityScale = 1.0;
            }

            SimulationUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void LogSingularityState(SimulationScalingResult singularityResult)
        {
            // Counts as inside the zone only when the singularity pass actually found a reduced
            // input scale; an early return or a failed search reads as outside.
            bool isCurrentlyInSingularity = singularityResult.UpdatedInputScale.HasValue && singularityResult.UpdatedInputScale.Value < 0.9999;

            if (isCurrentlyInSingularity && !wasInSingularity)
            {
                MotionLogging.Current.Warn("Entered singularity compensation zone.");
            }
            else if (!isCurrentlyInSingularity && wasInSingularity)
            {
                MotionLogging.Current.Info("Exited singularity compensation zone.");
            }
            wasInSingularity = isCurrentlyInSingularity;
        }

        /// <summary>
        /// Executes the multi-stage scaling process for a specific environmental metric.
        /// </summary>
        private static SimulationScalingResult RunScalingPass(
            ISimulationGeometry copy,
            SixDofInput input,
            ITimeData timedata,
            bool bypassScalerTime,
            ActiveDownScaler scaler,
            Func<double> metricGetter,
            double safetyRangePercent,
            double predictionPercent,
            bool skipIfNotDownScaled = false)
        {
            double currentScale = 1.0;
            double currentMetric = 0.0;

            // 1. Initial State Check / Simulation Run
            if (skipIfNotDownScaled)
            {
                currentMetric = metricGetter();
                // Bypass formula example: metric 0.5 gives 1 / max(0.9, 0.51), about 1.11, so no
                // reduction; metric 1.2 gives 1 / 1.21, about 0.83. Only a metric above 0.99 in
                // magnitude asks for a reduction, and the result never exceeds about 1.11.
                currentScale = bypassScalerTime
                    ? 1.0 / Math.Max(0.9, Math.Abs(currentMetric) + 0.01)
                    : ScaleWithDownScaler(scaler, currentMetric, timedata, safetyRangePercent, predictionPercent);

                // A skipping pass returns its input unchanged with Scale 1 as soon as no reduction
                // is asked for.
                if (currentScale >= 1.0)
                {
                    return new SimulationScalingResult
                    {
                        AdjustedInput = input.Clone(),
                        Scale = 1.0,
                        UpdatedInputScale = null
                    };
                }
            }
            else
            {
                // The capacity pass solves the input itself before reading its metric. Unlike the
                // skipping path, it keeps any scale above 1, so with bypass on its Scale can reach
                // about 1.11.
                copy.RunSimulation(input);
                currentMetric = metricGetter();
                currentScale = bypassScalerTime
                    ? 1.0 / Math.Max(0.9, Math.Abs(currentMetric) + 0.01)
                    : ScaleWithDownScaler(scaler, currentMetric, timedata, safetyRangePercent, predictionPercent);
            }

            double? inputScale = null;

            // 2. Run Binary Search to optimize the input scale if required
            if (currentScale < 1.0 && copy.RunScaler && currentMetric != 0.0 && !input.IsPrimaryandOffsetsZero())
            {
                // Each guess between 0 and 1 re-solves the copy with a scaled input and reads the
                // metric back, looking for the guess whose metric meets the target. The search
                // uses a precision of 0.0001 and at most 20 iterations. Example: a metric of 1.2
                // with a scale of 0.83 gives a target near 1.0.
                var searchResult = BinarySearchUtil.FindValue(
                    guess =>
                    {
                        var scaledCandidate = input.ScalePrimaryAndOffest(guess, 0.3);
                        copy.RunSimulation(scaledCandidate);
                        return metricGetter();
                    },
                    target: currentScale * currentMetric,
                    lowerBound: 0.0,
                    upperBound: 1.0,
                    acceptablePrecision: 0.0001,
                    maxIterations: 20);

                if (searchResult.Found)
                {
                    // On success, the found scale is applied to the input handed to the next pass
                    // and reported as UpdatedInputScale.
                    inputScale = searchResult.ResultValue;
                    input = input.ScalePrimaryAndOffest(inputScale.Value, 0.3);
                }
                else
                {
                    // On failure the input goes on unscaled, while Scale still carries the
                    // reduction into LastScale.
                    MotionLogging.Current.Warn("Binary search did not converge to an acceptable solution.");
                }
            }

            return new SimulationScalingResult
            {
                AdjustedInput = input.Clone(),
                Scale = currentScale,
                UpdatedInputScale = inputScale
            };
        }

        /// <summary>
        /// Processes a metric through the ActiveDownScaler and captures the output scale safely.
        /// </summary>
        private static double ScaleWithDownScaler(
            ActiveDownScaler scaler,
            double metric,
            ITimeData timedata,
            double safetyRangePercent,
            double predictionPercent)
        {
            // The metric goes in as a one-element array with a fixed 0.04 argument, and the scale
            // is read back from the scaler's LastScaleUsed after the call.
            scaler.ScaleMe(new[] { metric }, timedata, safetyRangePercent, predictionPercent, 0.04);
            return scaler.LastScaleUsed;
        }

        public void ClearCopy()
        {
            // Uses the same lock as copy creation; the next RunSimulation with scaling on builds a
            // fresh clone.
            lock (this)
            {
                simulationCopy = null;
            }
        }

        private ISimulationGeometry GetSimulationCopy(ISimulationGeometry geometry)
        {
            // The field is read outside the lock, and only a missing copy takes the lock. The copy
            // is built from the geometry's runtime type, so the clone has the same concrete class.
            var copy = simulationCopy;
            if (copy is null)
            {
                lock (this)
                {
                    copy = geometry.JsonCloneSimpleSameType(geometry.GetType()) as ISimulationGeometry;
                    simulationCopy = copy;
                }
            }
            return copy;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
