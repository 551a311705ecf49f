/*
 * JSON model of the gearbox. FernbusManager reads the selector, current gear, gear count and
 * clutch from it.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Gearbox
    {
        public string CurrentSelector { get; set; }
        public long CurrentGear { get; set; }
        public long TargetGear { get; set; }
        public long GearCount { get; set; }
        public double Clutch { get; set; }
        public string AutomaticMode { get; set; }
    }
}
