/*
 * Code-behind for the motion controls dialog, which holds the plugin settings passed in and the
 * effect and compensation filter currently selected in its view as dependency properties. The
 * constructor sets the title, OK button and width limit, and when the dialog loads it preselects
 * the first effect of the first non-empty group and the first filter of the current device.
 * MotionPluginSettings has to be assigned before Loaded fires for this preselection to find
 * anything.
 */
using System.Linq;
using System.Windows;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.UI;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Logica di interazione per ControlsSettingsDialog.xaml
    /// </summary>
    public partial class ControlsSettingsDialog : SHDialogContentBase
    {
        /// <summary>
        /// All three properties are registered without a default value, so each starts as null.
        /// </summary>
        public static readonly DependencyProperty MotionPluginSettingsProperty =
            DependencyProperty.Register(nameof(MotionPluginSettings), typeof(MotionPluginSettings),
                typeof(ControlsSettingsDialog), new PropertyMetadata());

        public static readonly DependencyProperty SelectedEffectProperty =
            DependencyProperty.Register(nameof(SelectedEffect), typeof(IMotionEffect), typeof(ControlsSettingsDialog),
                new PropertyMetadata());

        public static readonly DependencyProperty SelectedFilterProperty =
        DependencyProperty.Register(nameof(SelectedFilter), typeof(FilterItem), typeof(ControlsSettingsDialog),
            new PropertyMetadata());

        public ControlsSettingsDialog()
        {
            InitializeComponent();
            Title = "Motion controls";
            ShowOk = true;
            EnableLimitedWidth = true;

            // Selection waits for Loaded rather than running here, so settings assigned after
            // construction are seen.
            Loaded += ControlsSettingsDialog_Loaded;
        }

        public MotionPluginSettings MotionPluginSettings
        {
            get => (MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
            set => SetValue(MotionPluginSettingsProperty, value);
        }

        public IMotionEffect SelectedEffect
        {
            get => (IMotionEffect)GetValue(SelectedEffectProperty);
            set => SetValue(SelectedEffectProperty, value);
        }

        public FilterItem SelectedFilter
        {
            get => (FilterItem)GetValue(SelectedFilterProperty);
            set => SetValue(SelectedFilterProperty, value);
        }

        private void ControlsSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Groups whose View is empty are skipped; if any link of the chain is missing,
            // SelectedEffect stays null.
            SelectedEffect = MotionPluginSettings
                ?.CurrentDevice
                ?.CurrentProfile
                ?.GroupsCollectionsAll
                ?.FirstOrDefault(i => i.View.Count > 0)
                ?.View
                ?.FirstOrDefault();

            // Takes the first filter of the device's global compensation settings, or null if any
            // part is missing or the list is empty.
            SelectedFilter = MotionPluginSettings
                ?.CurrentDevice
                ?.GlobalMotionCompensationFilterSettings
                ?.GlobalSettings
                ?.FiltersList
                ?.FirstOrDefault();
        }
    }
}
