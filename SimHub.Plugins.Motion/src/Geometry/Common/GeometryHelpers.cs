/*
 * Scales actuator displacements into the -1..1 range and handles angles in degrees, wrapping them
 * to -180..180 and finding the signed shortest turn between two headings.
 */
using System.Linq;

using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common;

public static class GeometryHelpers
{
    public static double[] ApplyFinalScale(double[] displacements, double scaleFrom, double scaleTo)
    {
        var withScale = displacements.ToArray();
        for (int i = 0; i < displacements.Length; i++)
        {
            // Each value is multiplied by scaleFrom/scaleTo and then clamped; for example, 0.6
            // with 2 and 1 gives 1.2, which clamps to 1.
            withScale[i] = (displacements[i] * (scaleFrom / scaleTo)).Clamp(-1, 1);
        }
        return withScale;
    }

    public static double ShortestAngularDelta(double target, double current)
    {
        target = NormalizeAngleTo180(target);
        current = NormalizeAngleTo180(current);

        double delta = target - current;

        // A target of 170 and a current of -170 give 340, which wraps to -20.
        if (delta > 180) delta -= 360;
        else if (delta < -180) delta += 360;

        return delta;
    }

    public static double NormalizeAngleTo180(this double angle)
    {
        angle %= 360;
        if (angle > 180) angle -= 360;
        if (angle < -180) angle += 360;
        return angle;
    }
}
