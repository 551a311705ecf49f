/*
 * Settable switch for whether the serial-number picker is enabled.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public interface ISerialNumberPicker
    {
        bool IsSerialNumberPickerEnabled { get; set; }
    }
}
