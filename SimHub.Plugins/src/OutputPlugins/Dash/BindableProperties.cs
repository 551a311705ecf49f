using System.ComponentModel;

namespace ACSerialDash.Internals
{
    /// <summary>
    /// One shared PropertyChangedEventArgs per property name, for the serial dash settings classes.
    /// </summary>
    internal static class BindableProperties
    {
        /// <summary>
        /// Each string must equal the property name it announces, because bindings match on the
        /// name. The shared instances mean no event args are allocated per change. The SerialPorts
        /// names match the members that WhiteListCollection fills.
        /// </summary>
        public static readonly PropertyChangedEventArgs CurrentOutput = new PropertyChangedEventArgs("CurrentOutput");
        public static readonly PropertyChangedEventArgs CurrentValue = new PropertyChangedEventArgs("CurrentValue");
        public static readonly PropertyChangedEventArgs Luminosity = new PropertyChangedEventArgs("Luminosity");
        public static readonly PropertyChangedEventArgs MaxValue = new PropertyChangedEventArgs("MaxValue");
        public static readonly PropertyChangedEventArgs MaxValueOutput = new PropertyChangedEventArgs("MaxValueOutput");
        public static readonly PropertyChangedEventArgs MinValue = new PropertyChangedEventArgs("MinValue");
        public static readonly PropertyChangedEventArgs MinValueOutput = new PropertyChangedEventArgs("MinValueOutput");
        public static readonly PropertyChangedEventArgs Number = new PropertyChangedEventArgs("Number");
        public static readonly PropertyChangedEventArgs SerialPorts = new PropertyChangedEventArgs("SerialPorts");
        public static readonly PropertyChangedEventArgs SerialPortsConnected = new PropertyChangedEventArgs("SerialPortsConnected");
        public static readonly PropertyChangedEventArgs SerialPortsDisconnected = new PropertyChangedEventArgs("SerialPortsDisconnected");
        public static readonly PropertyChangedEventArgs Reverse = new PropertyChangedEventArgs("Reverse");
        public static readonly PropertyChangedEventArgs TestMode = new PropertyChangedEventArgs("TestMode");
        public static readonly PropertyChangedEventArgs TestPercent = new PropertyChangedEventArgs("TestPercent");
    }
}
