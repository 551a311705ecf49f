// Written for DeviceDescriptorImplementation (no file declared it): how a descriptor-made device is found among the Valravo
// devices (ValravoDeviceScanner), by manufacturer and product ids, as a screen or as LEDs, on a wheelbase or not.
namespace SimHub.Plugins.Devices;

public class ValravoDetectionRequest
{
    public ValravoDetectionRequest(string manufacturerId, string productId, bool isScreen, bool isValravoWheelbase = false)
    {
        ManufacturerId = manufacturerId;
        ProductId = productId;
        IsScreen = isScreen;
        IsValravoWheelbase = isValravoWheelbase;
    }

    public string ManufacturerId { get; }
    public string ProductId { get; }
    public bool IsScreen { get; }
    public bool IsValravoWheelbase { get; }
}
