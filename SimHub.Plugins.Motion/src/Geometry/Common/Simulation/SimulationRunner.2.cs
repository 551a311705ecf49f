/*
 * Runs one simulation step for a geometry, optionally derating the input so the real geometry
 * stays within limits. When RunScaler is set, three scaling passes run on a cached JSON clone of
 * the geometry, in this order: actuator usage, singularity score, then hit-box score. Each pass
 * starts from the previous pass's adjusted input. Only the final input is simulated on the real
 * geometry, and SimulationUpdated fires after every step. Each pass has its own ActiveDownScaler,
 * so their time-based smoothing stays separate.
 */
using GameReaderCommon;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using TaltaZa;
using TaltaZa.Extensions;
using PropertyChanged;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Core;
using System;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.Motion.Geometry.Common.Simulation {
    [AddINotifyPropertyChangedInterface]
    public class SimulationRunner {
        private ISimulationGeometry simulationCopy;
        private ActiveDownScaler overflowScalerTime = new ActiveDownScaler();
        private ActiveDownScaler singularityScaler = new ActiveDownScaler();
        private ActiveDownScaler hitboxScaler = new ActiveDownScaler();
        protected TimeWatcher timeWatcher = new TimeWatcher();
        private double lastValidInputScale;
        /// <summary>
        /// Fixed ranges for the singularity and hit-box passes, used instead of the geometry's
        /// percent settings.
        /// </summary>
        private const double SingularitySafetyRange = 0.1;
        private const double SingularityPrediction = 0.05;
        private bool wasInSingularity;

        public double LastScale { get; private set; }
        public double SingularityScale { get; private set; }
        public SixDofInput LastAcceptedInput { get; private set; }
        public bool SimulationError { get; private set; } = false;

        public event EventHandler SimulationUpdated;
        public void RunSimulation(
            ISimulationGeometry geometry, 
            SixDofInput sixDofInput, ITimeData timedata = null, 
            bool bypassScalerTime = false) {
            // Without caller timing, elapsed time since the previous call comes from timeWatcher.
            if (timedata == null)
                timedata = this.timeWatcher.GetDtMs();


            SixDofInput input = sixDofInput.Clone();

            if (geometry.RunScaler) {
               ISimulationGeometry copy = GetSimulationCopy(geometry);



                var scalingResults = RunScalingPass(copy, input, timedata, bypassScalerTime, overflowScalerTime, () => copy.GetMotorsUsage(),
                                            geometry.ActuatorSafetyRangePercent / 100, geometry.ActuatorSafetyRangePredictionPercent / 100);
                if (scalingResults.UpdatedInputScale.HasValue) {
                    this.lastValidInputScale = scalingResults.UpdatedInputScale.Value;
                }

                // This pass reads its first metric without re-simulating, from whatever state the
                // usage pass left the copy in.
                var singularityResult = RunScalingPass(copy, scalingResults.AdjustedInput, timedata, bypassScalerTime, singularityScaler, () => copy.GetSingularityScore(),
                                                  SingularitySafetyRange, SingularityPrediction, true);

                this.SingularityScale = singularityResult.Scale;

                // Log entering/exiting singularity compensation
                this.LogSingularityState(singularityResult);

                // HitBox scaling pass: runs after the singularity pass, on its already-derated input.
                var hitboxResult = RunScalingPass(copy, singularityResult.AdjustedInput, timedata, bypassScalerTime,
                                                  hitboxScaler, () => copy.GetHitBoxScore(),
                                                  SingularitySafetyRange, SingularityPrediction, true);
                if (hitboxResult.UpdatedInputScale.HasValue) {
                    this.lastValidInputScale = hitboxResult.UpdatedInputScale.Value;
                }

                // For example, pass scales 0.8, 0.9 and 1 give LastScale 0.72.
                this.LastScale = scalingResults.Scale * singularityResult.Scale * hitboxResult.Scale;
                this.SimulationError = geometry.RunSimulation(hitboxResult.AdjustedInput);
                this.LastAcceptedInput = hitboxResult.AdjustedInput.Clone();
            } else {
                this.SimulationError = geometry.RunSimulation(input);
                this.LastAcceptedInput = input.Clone();
                this.LastScale = 1;
                this.SingularityScale = 1;
            }
            
            this.SimulationUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void LogSingularityState(SimulationScalingResult singularityResult) {
            // The zone counts as entered only when a search found an input factor below 0.9999;
            // logging happens on transitions alone.
            var isInSingularity = singularityResult.UpdatedInputScale.HasValue &&
                                       singularityResult.UpdatedInputScale.Value < 0.9999;
            if (isInSingularity && !this.wasInSingularity) {
                MotionLogging.Current.Warn("Entered singularity compensation zone.");
            } else if (!isInSingularity && this.wasInSingularity) {
                MotionLogging.Current.Info("Exited singularity compensation zone.");
            }
            this.wasInSingularity = isInSingularity;
        }

        private static SimulationScalingResult RunScalingPass(ISimulationGeometry copy, SixDofInput input, ITimeData timedata, bool bypassScalerTime,
                                                     ActiveDownScaler scaler, Func<double> metricGetter,
                                                     double safetyRangePercent, double predictionPercent,
                                                     bool skipIfNotDownScaled = false) {
            double scale = 1;
            double metric = 0;

            // In skip mode, a scale of 1 or more returns the input untouched with Scale 1 and no
            // input factor.
            if (skipIfNotDownScaled) {
                // Evaluate at current input first; skip if we're within the safety range already
                metric = metricGetter();
                // The bypass formula ignores time: metric 1.2 gives 1 / 1.21 ≈ 0.83, while any
                // |metric| up to 0.89 gives 1 / 0.9 ≈ 1.11.
                scale = bypassScalerTime
                    ? 1 / Math.Max(0.9, Math.Abs(metric) + 0.01)
                    : ScaleWithDownScaler(scaler, metric, timedata, safetyRangePercent, predictionPercent);

                if (scale >= 1) {
                    return new SimulationScalingResult { AdjustedInput = input.Clone(), Scale = 1 };
                }
            } else {
                copy.RunSimulation(input);
                metric = metricGetter();
                scale = bypassScalerTime
                    ? 1 / Math.Max(0.9, Math.Abs(metric) + 0.01)
                    : ScaleWithDownScaler(scaler, metric, timedata, safetyRangePercent, predictionPercent);
            }

            double? updatedInputScale = null;

            // The search needs a scale below 1, a copy that allows scaling, a non-zero metric and
            // an input with something to scale.
            if (scale < 1 && copy.RunScaler && metric != 0 && !input.IsPrimaryandOffsetsZero()) {
                // Seeks the input factor in 0..1 whose simulated metric equals scale * metric,
                // within 0.0001 and in at most 20 steps; metric 1.25 at scale 0.8 targets 1.0.
                // Every guess re-runs the copy.
                var searchResult = BinarySearchUtil.FindValue((guess) => {
                    var inputCopy = input.ScalePrimaryAndOffest(guess, 0.3);

                    copy.RunSimulation(inputCopy);
                    return metricGetter();
                }, scale * metric, 0, 1, 0.0001, maxIterations: 20);

                if (searchResult.Found) {
                    updatedInputScale = searchResult.ResultValue;
                    input = input.ScalePrimaryAndOffest(updatedInputScale.Value, 0.3);
                } else {
                    // On failure the input continues unscaled and UpdatedInputScale stays null.
                    MotionLogging.Current.Warn("Binary search did not converge to an acceptable solution.");
                }
            }

            return new SimulationScalingResult {
                AdjustedInput = input.Clone(),
                Scale = scale,
                UpdatedInputScale = updatedInputScale
            };
        }


        private static double ScaleWithDownScaler(ActiveDownScaler scaler,
                                                  double metric, ITimeData timedata,
                                                  double safetyRangePercent, double predictionPercent) {
            // The scaler keeps its own state between calls; its LastScaleUsed is the pass scale.
            scaler.ScaleMe(new[] { metric }, timedata, safetyRangePercent, predictionPercent, 0.04);
            return scaler.LastScaleUsed;
        }


        public void ClearCopy() {
            lock (this) {
                // The next scaled step then clones the geometry again.
                this.simulationCopy = null;
            }
        }

        private ISimulationGeometry GetSimulationCopy(ISimulationGeometry geometry) {
            // Returns the cached clone without locking; otherwise clones the geometry as its
            // runtime type under the lock and caches it.
            var localSimCopy = this.simulationCopy;

            if (localSimCopy != null)
                return localSimCopy;

            lock (this) {
                localSimCopy = geometry.JsonCloneSimpleSameType(geometry.GetType()) as ISimulationGeometry;
                this.simulationCopy = localSimCopy;
            }

            return localSimCopy;
        }
    }
}
