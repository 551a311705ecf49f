/*
 * JSON model of one wheel. FernbusManager takes the difference of CurrentSuspension and
 * PreviousSuspension for suspension velocity. It also carries location, rotation, suspension force
 * and contact flags.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Wheel
    {
        public double CurrentSuspension { get; set; }
        public double PreviousSuspension { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
        public double SuspensionForce { get; set; }
        public bool OnGround { get; set; }
        public bool HasContraction { get; set; }
    }
}
