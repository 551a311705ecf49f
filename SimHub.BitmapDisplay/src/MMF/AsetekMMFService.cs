// Stands in for the Asetek display service (the RaceHub wheels' screen connection, not in the repo):
// a plain stand-in that only lets the code run; it finds no screen, so ConnectToScreen reports not connected.
using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.MMF.Asetek
{
    public class AsetekMMFService : BitmapDisplayServiceBase
    {
    }
}

namespace SimHub.BitmapDisplay.MMF.Asetek.Models
{
    /// <summary>
    /// The wheel the Asetek service reports on connection (ConnectionResult.ExtraInfos).
    /// </summary>
    public struct SteeringWheelIdentifier
    {
        public SimDeviceClass DeviceClass;
        public SimDeviceManufacturer DeviceManufacturer;
        public SimDeviceWheelType SteeringWheelType;
    }

    // The service's wheel enums, with only the members the composite device names; their values
    // in the service's shared memory are in no file, so these are the stand-in's own.
    public enum SimDeviceClass
    {
        SIM_DEVICECLASS_UNKNOWN,
        SIM_DEVICECLASS_STEERING,
        SIM_DEVICECLASS_COCKPIT
    }

    public enum SimDeviceManufacturer
    {
        SIM_MFR_UNKNOWN,
        SIM_MFR_JALNERIO
    }

    public enum SimDeviceWheelType
    {
        SIM_DEVICETYPE_WHEEL_ROUND,
        SIM_DEVICETYPE_WHEEL_FORMULA
    }

    /// <summary>
    /// The header of the service's shared memory ("Local\\RaceHubXSimHub") as the composite device reads it.
    /// </summary>
    public struct SimHubMmfMeta
    {
        public SteeringWheelIdentifier SteeringWheelIdentifier;
    }
}
