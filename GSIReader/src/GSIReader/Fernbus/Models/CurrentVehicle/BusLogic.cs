/*
 * JSON model holding the bus logic asset name inside Vehicle.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class BusLogic
    {
        public string Asset { get; set; }
    }
}
