// Written for the custom serial protocol editor: the settings whose update messages the
// editor lists and adds to; no file declared it.
using System.Collections.ObjectModel;

namespace SimHub.Plugins.OutputPlugins.SerialComm
{
    public class CustomSerialSettingsBase
    {
        public ObservableCollection<SerialDataMessage> UpdateMessages { get; set; } = new ObservableCollection<SerialDataMessage>();
    }

    /// <summary>
    /// One message of a custom serial protocol; what it holds is not shown by any file.
    /// </summary>
    public class SerialDataMessage
    {
    }
}
