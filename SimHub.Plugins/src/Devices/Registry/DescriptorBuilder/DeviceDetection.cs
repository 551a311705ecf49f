/*
 * Holds a Vid and Pid pair, both defaulting to 0x8888, that JSON writes through IntAsHexConverter
 * in the order Vid then Pid, with change notification added by the PropertyChanged weaver.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    using PropertyChanged;


    using TaltaZa.Extensions;

    [AddINotifyPropertyChangedInterface]
    public class DeviceDetection : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [Newtonsoft.Json.JsonConverter(typeof(IntAsHexConverter))]
        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public int Vid { get; set; } = 0x8888;

        [Newtonsoft.Json.JsonConverter(typeof(IntAsHexConverter))]
        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public int Pid { get; set; } = 0x8888;

    }
}
