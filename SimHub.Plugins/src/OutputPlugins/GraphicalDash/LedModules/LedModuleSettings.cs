/*
 * Ties LED module settings to a device driver of type T. Every constructor passes file names,
 * counts and colours to the base settings, then either creates a new T or reuses a given one. It
 * sets that driver's LedModuleSettings back to this object, so settings and driver reference each
 * other. The options constructor also copies optional labels, identifiers, editors and callbacks,
 * keeping the base values wherever an option is null.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public class LedModuleSettings<T> : LedModuleSettings where T : class, ILedDeviceManager, new()
    {
        /// <summary>
        /// Hands the scan question to the driver. With no driver it does nothing, and e keeps
        /// whatever it already holds.
        /// </summary>
        public override void SerialPortCanBeScanned(object sender, SerialDash.SerialDashController.ScanArgs e)
        {
            DeviceDriver?.SerialPortCanBeScanned(sender, e);
        }

        /// <summary>
        /// Passes no buttons file or colours and -1 for buttons and encoders counts, so only the
        /// LED file and count are configured.
        /// </summary>
        public LedModuleSettings(string filename, string deviceName, int ledCount = -1) : base(filename, null, deviceName, null, -1, ledCount, -1, null, null)
        {
            var device= new T();
            device.LedModuleSettings = this;
            DeviceDriver = device;
        }

        public LedModuleSettings(string filename, string buttonsFileName, string deviceName) : base(filename, buttonsFileName, deviceName, null, -1, -1, -1, null, null)
        {
            var device = new T();
            device.LedModuleSettings = this;
            DeviceDriver = device;
        }

        /// <summary>
        /// Encoders are passed as -1 with no colours; rawLedcount goes through unchanged, null by
        /// default.
        /// </summary>
        public LedModuleSettings(string filename, string buttonsFileName, string deviceName, Color[] defaultButtonsColor, int buttonsCount, int ledCount, int? rawLedcount = null) : base(filename, buttonsFileName, deviceName, defaultButtonsColor, buttonsCount, ledCount, -1, null, rawLedcount)
        {
            var device = new T();
            device.LedModuleSettings = this;
            DeviceDriver = device;
        }

        /// <summary>
        /// A count above zero yields "-" as the file name and zero or less yields null. For
        /// example, ledCount 16 and buttonsCount 0 give "-" and null. A supplied driver is reused,
        /// otherwise a new T is created.
        /// </summary>
        public LedModuleSettings(string deviceName, int ledCount, int buttonsCount, int encodersCount = -1, Color[] defaultButtonsColor = null, Color[] defaultEncodersColor = null, T driver = null, int? rawLedCount = null) : base(ledCount > 0 ? "-" : null, buttonsCount > 0 ? "-" : null, deviceName, defaultButtonsColor, buttonsCount, ledCount, encodersCount, defaultEncodersColor, rawLedCount)
        {
            DeviceDriver = driver ?? new T();
            DeviceDriver.LedModuleSettings = this;
        }

        /// <summary>
        /// Applies the same "-" or null file-name rule from the options' counts and also forwards
        /// the RGB matrix flag and device kind.
        /// </summary>
        public LedModuleSettings(LedModuleOptions options) : base(options.LedCount > 0 ? "-" : null, options.ButtonsCount > 0 ? "-" : null, options.DeviceName, options.DefaultButtonsColor, options.ButtonsCount, options.LedCount, options.EncodersCount, options.DefaultEncodersColor, options.RawLedCount, options.RGBMatrix, options.RGBMatrixDeviceKind)
        {
            LedSplit = options.LedSplit;
            // A null option keeps the rotation the base already set.
            Initial8x8Rotation = options.Initial8x8Rotation ?? Initial8x8Rotation;
 
            if(options.EncodersColorLabel != null) EncodersColorLabel = options.EncodersColorLabel;
            if(options.EnableSerialNumbers != null) EnableSerialNumbers = options.EnableSerialNumbers.Value;
            if(options.PID!=null) PID = options.PID.Value;
            if(options.VID!=null) VID = options.VID.Value;
            if (options.ButtonsColorLabel != null) ButtonsColorLabel = options.ButtonsColorLabel;
            if(options.TelemetryLedsLabel != null) TelemetryLedsLabel = options.TelemetryLedsLabel;
            if(options.DefaultButtonsColorEditorType != null) ButtonsColorManager.ColorEditorType = options.DefaultButtonsColorEditorType;
            if(options.DefaultButtonsColorEditorFactory != null) ButtonsColorManager.ColorEditorFactory = options.DefaultButtonsColorEditorFactory;
            if(options.DefaultEncodersColorEditorType != null) EncodersColorManager.ColorEditorType = options.DefaultEncodersColorEditorType;
            if (options.OnDeviceConnectCallBack != null) OnDeviceConnectCallBack = options.OnDeviceConnectCallBack;

            // Checked before DeviceDriver is assigned: the later "as T" would otherwise turn a
            // wrong driver into null and quietly replace it with a new T.
            if (options.LedDriver != null && !(options.LedDriver is T))
            {
                throw new Exception("Invalid led driver type");
            }
            if (options.DefaultSettingsRootDirectory != null) DefaultSettingsRootDirectory = options.DefaultSettingsRootDirectory;
            if (options.ShowHSLSetting) ShowHSLSetting = options.ShowHSLSetting;
            if (options.MakeBuiltInAllowed != null) MakeBuiltInAllowed = options.MakeBuiltInAllowed.Value;

            // Copied without a null check, so the option's true defaults apply unless the caller
            // set false.
            EnableBrightnessSection = options.EnableBrightnessSection;
            ShowConnectionStatus = options.ShowConnectionStatus;
            EnableRGBMatrixRotation = options.EnableRGBMatrixRotation;

            DeviceDriver = options.LedDriver as T ?? new T();
            DeviceDriver.LedModuleSettings = this;
            // Null factories keep the existing values.
            ExtraSettingsControlFactory = options.ExtraSettingsControlFactory ?? ExtraSettingsControlFactory;
            ExtraSettingsControlBottomFactory = options.ExtraSettingsControlBottomFactory ?? ExtraSettingsControlBottomFactory;
        }
    }
}
