/*
 * Smooths every motion axis of a state in place and keeps one running average per axis across
 * calls; a factor of zero or less leaves the state untouched.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Filters {
  internal class FilterBasicSmoothingMotionState {
    private readonly EnumArrayFixed<MotionAxis, AccelerationSmoothing> _smoothers = new();

    public void Process(double factor, MotionState motionState) {
      if(factor > 0) {
        // Factor 50 gives alpha ≈ 0.966, so each new sample contributes only about 3.4% to the
        // average; higher factors smooth more.
        double alpha = AccelerationSmoothing.Sigmoid(factor / 100);
        var motionAxes = MotionAxisExtensions.GetMotionAxes();
        for(int i = 0; i < motionAxes.Count; i++) {
          var axis = motionAxes[i];
          var currentValue = motionState.GetAxis(axis);
          var smoother = _smoothers[axis];
          if(smoother == null) {
            // Seeding the average with the first sample stops the output from ramping up from zero
            // on the first frame.
            smoother = new AccelerationSmoothing(currentValue);
            _smoothers[axis] = smoother;
          }
          var suavizadoAccel = smoother.SmoothAcceleration(1 - alpha, currentValue);
          motionState.SetAxis(axis, suavizadoAccel);
        }
      }
    }
  }
}
