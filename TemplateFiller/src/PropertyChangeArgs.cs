using System.ComponentModel;

namespace TemplateFiller
{
    /// <summary>
    /// Cached event arguments for the adapters' property change notifications.
    /// </summary>
    internal static class PropertyChangeArgs
    {
        /// <summary>
        /// These shared instances save one allocation per notification. Each string has to match
        /// the raised property's name exactly, because listeners compare by name.
        /// </summary>
        internal static readonly PropertyChangedEventArgs Value = new PropertyChangedEventArgs("Value");

        internal static readonly PropertyChangedEventArgs IntValue = new PropertyChangedEventArgs("IntValue");

        internal static readonly PropertyChangedEventArgs DoubleValue = new PropertyChangedEventArgs("DoubleValue");

        internal static readonly PropertyChangedEventArgs PinValue = new PropertyChangedEventArgs("PinValue");

        internal static readonly PropertyChangedEventArgs Enabled = new PropertyChangedEventArgs("Enabled");
    }
}
