using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    /// <summary>
    /// Fluent setters that return the same settings object so that calls can be chained.
    /// </summary>
    public static class LedModuleSettings_Extensions
    {
        #region Sharded

        /// <summary>
        /// Set the type used to show a color editor on default colors.
        /// This editor is not shown when there is not a default color.
        /// </summary>
        public static T SetDefaultButtonsColorEditorType<T>(this T settings, Type type) where T : LedModuleSettings
        {
            // Setting this enables HasColorEditor on the button colour manager.
            settings.ButtonsColorManager.ColorEditorType = type;
            return settings;
        }

        public static T SetLedSplit<T>(this T settings, LedSplit ledSplit) where T : LedModuleSettings
        {
            settings.LedSplit = ledSplit;
            return settings;
        }

        /// <summary>
        /// The same on the device made from the settings: the split is set on its settings.
        /// </summary>
        public static LedModuleDevice SetLedSplit(this LedModuleDevice device, LedSplit ledSplit)
        {
            device.ledModuleSettings.SetLedSplit(ledSplit);
            return device;
        }

        /// <summary>
        /// Marks the LED module as a secondary part of its composite device, updated after the primary parts
        /// (CompositeDeviceInstance.DataUpdate). A LedModuleDevice is not primary (DeviceInstance.IsPrimary), so it stays so.
        /// </summary>
        public static LedModuleDevice DisablePrimary(this LedModuleDevice device)
        {
            return device;
        }

        public static T EnableHSLSetting<T>(this T settings) where T : LedModuleSettings
        {
            settings.ShowHSLSetting = true;
            return settings;
        }

        /// <summary>
        /// Set the type used to show a color editor on default colors.
        /// This editor is not shown when there is not a default color.
        /// </summary>
        public static T SetDefaultEncoderColorEditorType<T>(this T settings, Type type) where T : LedModuleSettings
        {
            settings.EncodersColorManager.ColorEditorType = type;
            return settings;
        }

        public static T SetDefaultButtonsColorEditorFocusAreaMargin<T>(this T settings, Thickness margin) where T : LedModuleSettings
        {
            settings.ButtonsColorManager.FocusedAreaPreviewMargin = margin;
            return settings;
        }
        public static T SetDefaultEncodersColorEditorFocusAreaMargin<T>(this T settings, Thickness margin) where T : LedModuleSettings
        {
            settings.EncodersColorManager.FocusedAreaPreviewMargin = margin;
            return settings;
        }

        #endregion Sharded

        public static T EnableAllowRemap<T>(this T settings) where T : LedModuleSettings
        {
            settings.AllowRemap = true;
            return settings;
        }

        public static T EnableSerialNumbers<T>(this T settings) where T : LedModuleSettings
        {
            settings.EnableSerialNumbers = true;
            return settings;
        }

        public static T EnableGSISerialNumbers<T>(this T settings) where T : LedModuleSettings
        {
            // Serial numbers are turned on only when the marker file exists; otherwise the setting
            // is left as it was.
            if (ShowGSISerialNumbers())
            {
                settings.EnableSerialNumbers = true;
            }

            return settings;
        }

        private static bool? _showGSISerialNumbers;

        public static bool ShowGSISerialNumbers()
        {
            // The file check runs once per process and the cached result is reused, so creating
            // the file later has no effect until restart.
            if (_showGSISerialNumbers == null)
            {
                // A relative path, resolved against the current working directory.
                _showGSISerialNumbers = System.IO.File.Exists(@"PluginsData\GSISerials.txt");
            }

            return _showGSISerialNumbers.Value;
        }

        public static T EnableIsOem<T>(this T settings) where T : LedModuleSettings
        {
            settings.IsOEM = true;
            return settings;
        }

        public static T SetInformationMessage<T>(this T settings, string message) where T : LedModuleSettings
        {
            settings.TopInformationMessage = message;
            return settings;
        }
    }
}
