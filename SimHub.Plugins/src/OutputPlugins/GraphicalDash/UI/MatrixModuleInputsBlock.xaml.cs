/*
 * A user control for a matrix module. It holds the driver, the LED module settings and brightness
 * values for its XAML, and offers edit, load and import actions for matrix profiles. The host sets
 * the dependency properties. Every click handler goes through Editor, and the edit action also
 * reads Settings to name the editor window. Load and import each build a new ProfilesManager over
 * Editor.Settings, so no manager is kept between clicks.
 */
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.ProfilesCommon;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logica di interazione per MatrixModuleInputsBlock.xaml
    /// </summary>
    public partial class MatrixModuleInputsBlock : UserControl
    {
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register("Editor", typeof(RGBMatrixDriver), typeof(MatrixModuleInputsBlock), new PropertyMetadata(null));
        /// <summary>
        /// The value is nullable with a null default and binds two-way by default, so a plain XAML
        /// binding writes the control's changes back to its source.
        /// </summary>
        public static readonly DependencyProperty ExternalBrightnessProperty = DependencyProperty.Register("ExternalBrightness", typeof(int?), typeof(MatrixModuleInputsBlock), new FrameworkPropertyMetadata(default(int?),FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Defaults to 100 when the host leaves it unset.
        /// </summary>
        public static readonly DependencyProperty MaxBrightnessProperty = DependencyProperty.Register("MaxBrightness", typeof(int), typeof(MatrixModuleInputsBlock), new PropertyMetadata(100));
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(LedModuleSettings), typeof(MatrixModuleInputsBlock), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowProfileProperty = DependencyProperty.Register("ShowProfile", typeof(bool), typeof(MatrixModuleInputsBlock), new PropertyMetadata(true));
        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register("SubTitle", typeof(string), typeof(MatrixModuleInputsBlock), new PropertyMetadata(null));

        public RGBMatrixDriver Editor
        {
            get => (RGBMatrixDriver)GetValue(EditorProperty);
            set => SetValue(EditorProperty, value);
        }

        public int? ExternalBrightness
        {
            get => (int?)GetValue(ExternalBrightnessProperty);
            set => SetValue(ExternalBrightnessProperty, value);
        }

        public int MaxBrightness
        {
            get => (int)GetValue(MaxBrightnessProperty);
            set => SetValue(MaxBrightnessProperty, value);
        }

        public LedModuleSettings Settings
        {
            get => (LedModuleSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public bool ShowProfile
        {
            get => (bool)GetValue(ShowProfileProperty);
            set => SetValue(ShowProfileProperty, value);
        }

        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }

        public MatrixModuleInputsBlock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Editor and Settings must both be set before this runs, because neither is checked for
        /// null.
        /// </summary>
        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            // The name falls back to DeviceName when ParentDevice, its RootInstance or that
            // MainDisplayName is null; with no parent device and a DeviceName of "Matrix A", the
            // editor gets "Matrix A".
            Editor.ShowEditorWindow(this, Settings.ParentDevice?.RootInstance?.MainDisplayName ?? Settings.DeviceName);
        }

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            // A new manager is built over Editor.Settings on each click, so Editor must already be
            // set.
            var manager = new ProfilesManager<RGBMatrixProfile, DataPlugins.RGBMatrixDriver.Settings.MatrixSettings>(Editor.Settings);
            manager.ShowDialogWindow(this);
        }

        private void ImportProfile_Click(object sender, RoutedEventArgs e)
        {
            var manager = new ProfilesManager<RGBMatrixProfile, DataPlugins.RGBMatrixDriver.Settings.MatrixSettings>(Editor.Settings);
            // This calls the manager's import handler directly with a null sender and null args,
            // and never opens the manager window through ShowDialogWindow the way
            // LoadProfile_Click does.
            manager.importProfile_Click(null,null);
        }
    }
}
