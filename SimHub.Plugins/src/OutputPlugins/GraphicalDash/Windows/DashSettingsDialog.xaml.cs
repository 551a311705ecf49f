/*
 * Hosts the content of a "Settings" dialog for one dashboard, exposing the parameter and
 * window-settings objects as dependency properties so the dialog's markup can bind to them.
 * Setting DashboardTitle rewrites the read-only-from-outside DashboardDisplayTitle through a
 * change callback. The constructor builds the visual tree and then enables the OK button of the
 * base dialog.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows
{
    /// <summary>
    /// Interaction logic for DashSettingsDialog.xaml
    /// </summary>
    public partial class DashSettingsDialog : SimHub.Plugins.UI.SHDialogContentBase
    {
        /// <summary>
        /// Stays null until the caller assigns it, as do the other object-typed properties below.
        /// </summary>
        public static readonly DependencyProperty ActionBindingParametersProperty = DependencyProperty.Register("ActionBindingParameters", typeof(ActionBindingParameters), typeof(DashSettingsDialog), new PropertyMetadata(null));
        /// <summary>
        /// Keeps this default until DashboardTitle actually changes, because only DashboardTitle's
        /// change callback writes it.
        /// </summary>
        public static readonly DependencyProperty DashboardDisplayTitleProperty = DependencyProperty.Register("DashboardDisplayTitle", typeof(string), typeof(DashSettingsDialog), new PropertyMetadata("TEST"));
        /// <summary>
        /// The callback runs only when the value differs from the previous one; for example,
        /// setting "Main" produces the display title "Settings for 'Main'".
        /// </summary>
        public static readonly DependencyProperty DashboardTitleProperty = DependencyProperty.Register("DashboardTitle", typeof(string), typeof(DashSettingsDialog), new PropertyMetadata("DashboardTitle", delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashSettingsDialog).DashboardDisplayTitle = $"Settings for '{e.NewValue}'";
        }));
        public static readonly DependencyProperty GlobalDashWindowSettingsProperty = DependencyProperty.Register("GlobalDashWindowSettings", typeof(GlobalDashWindowSettings), typeof(DashSettingsDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty GraphicalDashPluginParametersProperty = DependencyProperty.Register("GraphicalDashPluginParameters", typeof(GraphicalDashPluginParameters), typeof(DashSettingsDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty IsOverlayProperty = DependencyProperty.Register("IsOverlay", typeof(bool), typeof(DashSettingsDialog), new PropertyMetadata(false));

        public ActionBindingParameters ActionBindingParameters
        {
            get { return (ActionBindingParameters)GetValue(ActionBindingParametersProperty); }
            set { SetValue(ActionBindingParametersProperty, value); }
        }

        public string DashboardDisplayTitle
        {
            get { return (string)GetValue(DashboardDisplayTitleProperty); }
            // The private setter means callers set DashboardTitle and let the callback derive this
            // text.
            private set { SetValue(DashboardDisplayTitleProperty, value); }
        }

        public string DashboardTitle
        {
            get { return (string)GetValue(DashboardTitleProperty); }
            set { SetValue(DashboardTitleProperty, value); }
        }

        public GlobalDashWindowSettings GlobalDashWindowSettings
        {
            get { return (GlobalDashWindowSettings)GetValue(GlobalDashWindowSettingsProperty); }
            set { SetValue(GlobalDashWindowSettingsProperty, value); }
        }

        public GraphicalDashPluginParameters GraphicalDashPluginParameters
        {
            get { return (GraphicalDashPluginParameters)GetValue(GraphicalDashPluginParametersProperty); }
            set { SetValue(GraphicalDashPluginParametersProperty, value); }
        }

        public bool IsOverlay
        {
            get { return (bool)GetValue(IsOverlayProperty); }
            set { SetValue(IsOverlayProperty, value); }
        }
        /// <summary>
        /// Fixed text for the dialog header, independent of the dashboard title.
        /// </summary>
        public override string Title
        {
            get
            {
                return "Settings";
            }
        }

        public DashSettingsDialog()
        {
            InitializeComponent();
            // Set after InitializeComponent so the base dialog shows its OK button once the
            // content exists.
            ShowOk = true;
        }
    }
}
