namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    using System.Windows;
    using System.Windows.Controls;

    using SimHub.Plugins.DataPlugins.RGBDriver;
    using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
    using SimHub.Plugins.ProfilesCommon;
    using SimHub.Plugins.UI;

    /// <summary>Interaction logic for LedModule.xaml</summary>
    public partial class LedModule : UserControl
    {
        public LedModule()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered with no default value or callback, so the property stays null until a binding
        /// or caller sets it.
        /// </summary>
        public static readonly DependencyProperty LedsEditorProperty =
            DependencyProperty.Register("LedsEditor", typeof(RGBLedsDriver), typeof(LedModule));

        /// <summary>
        /// Settings supplies DeviceName, which selects the device the layout editor opens for.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(LedModuleSettings), typeof(LedModule));

        /// <summary>Gets or sets the RGB leds editor</summary>
        /// <exception cref="T:System.ArgumentNullException">The System.Windows.DependencyProperty.Name property data is null.</exception>
        /// <exception cref="T:System.InvalidOperationException">The System.Windows.DependencyProperty.Name is an empty string ("").</exception>
        public RGBLedsDriver LedsEditor
        {
            get
            {
                return (RGBLedsDriver)this.GetValue(LedModule.LedsEditorProperty);
            }

            set
            {
                this.SetValue(LedModule.LedsEditorProperty, value);
            }
        }

        /// <summary>Gets or sets the settings.</summary>
        /// <exception cref="T:System.ArgumentNullException">The System.Windows.DependencyProperty.Name property data is null.</exception>
        /// <exception cref="T:System.InvalidOperationException">The System.Windows.DependencyProperty.Name is an empty string ("").</exception>
        public LedModuleSettings Settings
        {
            get
            {
                return (LedModuleSettings)this.GetValue(LedModule.SettingsProperty);
            }

            set
            {
                this.SetValue(LedModule.SettingsProperty, value);
            }
        }

        /// <summary>The edit layout_ click.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void editLayout_Click(object sender, RoutedEventArgs e)
        {
            // Throws NullReferenceException when LedsEditor or Settings has not been bound yet;
            // the click does nothing else.
            this.LedsEditor.ShowEditorWindow(this, this.Settings.DeviceName);
        }

        /// <summary>The load profile_ click.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            // The manager works on the driver's own LedsSettings, so a profile loaded or saved
            // here changes the LED driver directly.
            var profilesManager = new ProfilesManager<Profile, LedsSettings>(this.LedsEditor.Settings);
            // The null third argument means no extra option is handed to the child window.
            Configuration.ShowChildWindowEx(this, profilesManager, null);
        }

        /// <summary>The edit profile_ click.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            // Same call as editLayout_Click: editing a profile opens the layout editor for this
            // module's device name.
            this.LedsEditor.ShowEditorWindow(this, this.Settings.DeviceName);
        }
    }
}
