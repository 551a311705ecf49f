/*
 * A sub-device that can live inside a composite. It reports the composite as its root once one is
 * set, and itself until then.
 */
using Newtonsoft.Json.Linq;
using SerialDash;

namespace SimHub.Plugins.Devices;

public abstract class CompositableDeviceInstance : DeviceInstance
{
    private DeviceInstance? _RootInstance;

    public abstract string CompositeLabel { get; }
    public abstract string CompositeCode { get; }

    public virtual void SetRootInstance(DeviceInstance root)
    {
        _RootInstance = root;
    }

    public override DeviceInstance RootInstance => _RootInstance ?? this;
}
