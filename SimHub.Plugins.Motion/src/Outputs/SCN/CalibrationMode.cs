/*
 * Three calibration modes, valued by order: MeasureBoth 0, Clockwise 1, AnticlockWise 2.
 */
namespace SimHub.Plugins.Motion.Outputs.SCN
{

    public enum CalibrationMode
    {
        MeasureBoth, Clockwise, AnticlockWise
    }
}
