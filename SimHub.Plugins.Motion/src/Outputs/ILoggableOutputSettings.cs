/*
 * Change-notifying output settings that can log data; the current file and logging name are kept
 * out of JSON.
 */
using Newtonsoft.Json;

using System.ComponentModel;

namespace SimHub.Plugins.Motion.Outputs
{

    public interface ILoggableOutputSettings :
        INotifyPropertyChanged
    {
        bool EnableDataLogging { get; set; }

        [JsonIgnore]
        string CurrentLoggingFile { get; set; }

        [JsonIgnore]
        string LoggingName { get; }
    }
}
