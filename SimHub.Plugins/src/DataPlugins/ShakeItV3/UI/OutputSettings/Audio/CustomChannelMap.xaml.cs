/*
 * Provides the channel-mapping editor for an audio output's ChannelSettingsBase, taken from
 * DataContext, with handlers that pop it out into a larger window, pulse a channel test, restore
 * defaults, clear, and move the mapping to and from .sichannels JSON files. Export wraps the
 * settings in ChannelMapProfile and writes type names. Import reads them back through
 * ProfileSerializationBinder, which limits which types a file may name, then copies the result
 * into the existing settings object rather than replacing it.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    /// <summary>
    /// Interaction logic for CustomChannelMap.xaml
    /// </summary>
    public partial class CustomChannelMap : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomChannelMap" /> class.
        /// </summary>
        public CustomChannelMap()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Opens a second CustomChannelMap in its own window, 1000 wide, titled with the channel
        /// settings name.
        /// </summary>
        private void OpenWindow_click(object sender, RoutedEventArgs e)
        {
            SHMetroWindow w = new SHMetroWindow();

            w.Title = ((ChannelSettingsBase)DataContext).Name;
            w.Width = 1000;

            // Both controls share the same DataContext, so edits in the pop-out change the same
            // settings object this control shows.
            CustomChannelMap c = new CustomChannelMap() { DataContext = DataContext };
            // Lifts the scroll viewer's height cap so the list can use the whole window height.
            c.sv1.MaxHeight = double.PositiveInfinity;

            w.Content = c;

            // Hides the pop-out button in the copy so it cannot open further windows from itself.
            c.btnFullscreen.Visibility = Visibility.Collapsed;

            w.Show();

            w.Closed += W_Closed;
        }

        /// <summary>
        /// Brings back the window hosting the original control once the pop-out closes; the null
        /// checks cover a control that is not currently inside any window.
        /// </summary>
        private void W_Closed(object sender, EventArgs e)
        {
            Window.GetWindow(this)?.Activate();
            Window.GetWindow(this)?.Focus();
        }

        /// <summary>
        /// Pulses one channel's test flag: set true now, reset to false after 500 ms.
        /// </summary>
        private void testNow_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be a KeyValuePair<int, EffectToChannel> map entry, or
            // this cast throws.
            EffectToChannel ch = ((KeyValuePair<int, EffectToChannel>)(sender as FrameworkElement).DataContext).Value;

            ch.TestChannel = true;
            Task.Delay(500).ContinueWith(c =>
            {
                return ch.TestChannel = false;
            });
        }

        private void restoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            ((ChannelSettingsBase)DataContext).RestoreAdvancedDefaults();
        }

        private void export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Default save location
                string defaultDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
                // Ensures Documents\SimHub exists so the dialog can open there; CreateDirectory
                // does nothing if it already exists.
                Directory.CreateDirectory(defaultDir);

                // File dialog
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = "Shake It channels profile (*.sichannels)|*.sichannels";
                fileDialog.InitialDirectory = defaultDir;
                fileDialog.FileName = FileOP.CleanFileName(((ChannelSettingsBase)DataContext).Name) + ".sichannels";

                if (fileDialog.ShowDialog() == true)
                {
                    // Wrapping the settings gives the file a ChannelSettings root, and
                    // TypeNameHandling.Auto records the concrete subclass there because it differs
                    // from the declared ChannelSettingsBase.
                    ChannelMapProfile profile = new ChannelMapProfile();
                    profile.ChannelSettings = (ChannelSettingsBase)DataContext;

                    // Save profile to a json file.
                    profile.ToJsonFile(fileDialog.FileName, new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto // This indicatest o json that types are serialized within the file.
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog or the write is shown briefly to the user and logged
                // in full.
                MessageBox.Show("An error occured while saving channels profile.");
                Logging.Current.ErrorFormat("Can't save channels profile : {0}", ex);
            }
        }

        /// <summary>
        /// Loads a .sichannels file and merges its channel mapping into the current settings
        /// object, keeping existing bindings attached to that instance.
        /// </summary>
        private void import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Default save location
                string defaultDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
                Directory.CreateDirectory(defaultDir);

                // File dialog
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Filter = "Shake It channels profile (*.sichannels)|*.sichannels";
                fileDialog.InitialDirectory = defaultDir;

                if (fileDialog.ShowDialog() == true)
                {
                    // The binder checks every type name in the file before Json.NET creates it,
                    // and throws on any type outside its allowed set, which lands in the catch
                    // below.
                    ChannelMapProfile profile = fileDialog.FileName.FromJsonFile<ChannelMapProfile>(settings: new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto, // This indicates to json that types are deserialized from the json file.
                        SerializationBinder = new ProfileSerializationBinder()
                    });
                    
                    // Copy settings reference.
                    // This ensure that sensor and output options remain untouched.
                    profile.ChannelSettings.Settings = ((ChannelSettingsBase)DataContext).Settings;
                    // Only the property getter is evaluated here; the returned value is discarded.
                    _ = profile.ChannelSettings.EffectToChannelsMaps;

                    // Copy the loaded settings into the current instance
                    ((ChannelSettingsBase)DataContext).CopyFrom(profile.ChannelSettings);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while saving profile.");
                Logging.Current.ErrorFormat("Can't save profile : {0}", ex);
            }
        }

        /// <summary>
        /// Delegates to Clear on the bound settings; no confirmation is asked.
        /// </summary>
        private void clear_Click(object sender, RoutedEventArgs e)
        {
            ((ChannelSettingsBase)DataContext).Clear();
        }

        /// <summary>
        /// Public root object of a .sichannels file, used by both export and import so the two
        /// formats match.
        /// </summary>
        public class ChannelMapProfile
        {
            public ChannelSettingsBase ChannelSettings { get; set; }
        }

        /// <summary>
        /// Narrows type-name binding during import to types from the assembly defining
        /// ChannelSettingsBase plus basic framework types and collections.
        /// </summary>
        private class ProfileSerializationBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                // Rejects both names that cannot be resolved and resolved types outside the
                // allowed set.
                if (type == null || !IsProfileType(type))
                {
                    throw new JsonSerializationException("Type " + typeName + " is not allowed in a channels profile.");
                }
                return type;
            }

            private static bool IsProfileType(Type type)
            {
                // Arrays are judged by their element type, so int[] passes and an array of a
                // disallowed type fails.
                if (type.IsArray)
                {
                    return IsProfileType(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // A generic passes only if its definition is Nullable, comes from
                    // System.Collections.Generic or System.Collections.ObjectModel, or is defined
                    // in the settings assembly.
                    bool definitionAllowed = definition.Assembly == typeof(ChannelSettingsBase).Assembly
                        || definition == typeof(Nullable<>)
                        || definition.Namespace == "System.Collections.Generic"
                        || definition.Namespace == "System.Collections.ObjectModel";
                    // Every type argument is checked recursively too, so Dictionary<string, int>
                    // passes but List<T> fails when T lies outside the allowed set.
                    return definitionAllowed && type.GetGenericArguments().All(IsProfileType);
                }

                // Non-generic types pass if they are defined in the settings assembly, are
                // primitives or enums, or are one of the listed framework value types or string.
                return type.Assembly == typeof(ChannelSettingsBase).Assembly
                    || type.IsPrimitive
                    || type.IsEnum
                    || type == typeof(string)
                    || type == typeof(decimal)
                    || type == typeof(DateTime)
                    || type == typeof(TimeSpan)
                    || type == typeof(Guid);
            }
        }
    }
}
