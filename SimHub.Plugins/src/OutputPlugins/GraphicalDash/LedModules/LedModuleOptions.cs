/*
 * Settable description of an LED device, read once by the LedModuleSettings<T> constructor that
 * takes these options and copies them onto the new settings. Most nullable values and references
 * are copied only when set, so leaving them null keeps the settings' own value.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Drawing;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public class LedModuleOptions
    {
        public Action<LedModuleSettings, object> OnDeviceConnectCallBack { get; set; }
        public string DefaultSettingsRootDirectory { get; set; }
        public bool? MakeBuiltInAllowed { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// LedCount and ButtonsCount above zero make the settings receive "-" as their LED and
        /// buttons file names; zero or less gives null.
        /// </summary>
        public int LedCount { get; set; }
        public int ButtonsCount { get; set; }
        public int EncodersCount { get; set; }
        public Color[] DefaultButtonsColor { get; set; }
        public Color[] DefaultEncodersColor { get; set; }
        /// <summary>
        /// Must be null or an instance of the settings' driver type T; any other object makes the
        /// constructor throw, and null makes it create a new T.
        /// </summary>
        public object LedDriver { get; set; }
        public int? RawLedCount { get; set; }
        public bool RGBMatrix { get; set; }
        public DataPlugins.RGBMatrixDriver.DeviceKind? RGBMatrixDeviceKind { get; set; }
        public LedSplit LedSplit { get; set; }
        public bool? EnableSerialNumbers { get; set; }
        public string EncodersColorLabel { get; set; }
        public string ButtonsColorLabel { get; set; }
        public string TelemetryLedsLabel { get; set; }
        public int? PID { get; set; }
        public int? VID { get; set; }
        public Type DefaultButtonsColorEditorType { get; set; }
        public Func<Control> DefaultButtonsColorEditorFactory { get; set; }
        public Type DefaultEncodersColorEditorType { get; set; }
        public Func<LedModuleSettings, Control> ExtraSettingsControlFactory { get; set; }
        public Func<LedModuleSettings, Control> ExtraSettingsControlBottomFactory { get; set; }
        public int? Initial8x8Rotation { get; set; }
        /// <summary>
        /// Copied only when true, so false leaves the settings' value unchanged.
        /// </summary>
        public bool ShowHSLSetting { get; set; }
        /// <summary>
        /// These three flags are copied unconditionally, so their true defaults override the
        /// settings' own values unless set to false here.
        /// </summary>
        public bool EnableBrightnessSection { get; set; } =  true;
        public bool ShowConnectionStatus { get; set; } = true;
        public bool EnableRGBMatrixRotation { get; set; } = true;
    }
}
