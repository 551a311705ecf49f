/*
 * JSON model of roll, pitch and yaw; FernbusManager negates roll and yaw.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Rotation
    {
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public double Yaw { get; set; }
    }
}
