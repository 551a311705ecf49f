/*
 * Holds a rotation center as surge, sway and heave values.
 */
namespace SimHub.Plugins.Motion.Geometry
{
    public class RotationCenter
    {
        public double Surge { get; set; }
        public double Sway { get; set; }
        public double Heave { get; set; }
    }
}
