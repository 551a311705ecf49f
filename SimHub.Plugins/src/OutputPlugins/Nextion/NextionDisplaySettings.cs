// Written for the Nextion plugin: the settings of one Nextion screen (one of the
// NextionPluginSettings.Displays), as NextionPlugin, its core, the worker and the settings screen use them.
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.DataPlugins.RGBDriver;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    [AddINotifyPropertyChangedInterface]
    public class NextionDisplaySettings
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The serial port ("COM3"); empty or "DISABLED" leaves the screen off.
        /// </summary>
        public string ComPort { get; set; }

        public int BaudRate { get; set; } = 115200;

        /// <summary>
        /// The template's path under NextionTemplate, without extension (its .hmistruct and .hmijmap).
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// Minimum time between two frames, in milliseconds.
        /// </summary>
        public int Delay { get; set; } = 20;

        public bool PowerOffScreenWhenNotInGame { get; set; }

        public bool Debug { get; set; }

        public int ControlsDebouncing { get; set; } = 200;

        public int RGBLeds { get; set; }

        public int RGBLedsStart { get; set; }

        /// <summary>
        /// The frame rate measured by the worker, in Hz.
        /// </summary>
        [JsonIgnore]
        public double EffectiveLatency { get; set; }

        /// <summary>
        /// 1-based position in the displays list, set by the plugin at Init.
        /// </summary>
        [JsonIgnore]
        public int Index { get; set; }

        [JsonIgnore]
        public RGBLedsDriver RGBDriver { get; set; }

        [JsonIgnore]
        public List<string> AvailablePorts { get; private set; }

        [JsonIgnore]
        public List<string> AvailableTemplates { get; private set; }

        /// <summary>
        /// Reads again the serial ports of the machine and the templates of the NextionTemplate folder.
        /// </summary>
        public void Refresh()
        {
            AvailablePorts = new[] { "DISABLED" }.Concat(SerialPort.GetPortNames()).ToList();
            try
            {
                AvailableTemplates = NextionPlugin.FindTemplates().ToList();
            }
            catch
            {
                AvailableTemplates = new List<string>();
            }
        }
    }
}
