/*
 * Home-screen widget for the ShakeITBSV3, ShakeITMotorsV3 and ShakeItWind plugins. GameLoaded runs
 * at construction and on every game load, looks up each of the three plugins and stores them in
 * dependency properties. Each of those properties has ShowSectionUpdate as its change callback,
 * which recomputes ShowSection so the section shows while at least one plugin is present. The
 * button handlers open the matching plugin's own UI.
 */
using SimHubWPF.Models.Homepage;
using SimHub.Plugins;
using SimHub.Plugins.HomeWidgets;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItWind;
using SimHub.Plugins.DataPlugins.ShakeItV3;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour FeedbackWidget.xaml
    /// </summary>
    public partial class FeedbackWidget : UserControl
    {
        /// <summary>
        /// Starts false; within this class only ShowSectionUpdate writes it.
        /// </summary>
        public static readonly DependencyProperty ShowSectionProperty = DependencyProperty.Register(
           nameof(ShowSection), typeof(bool), typeof(FeedbackWidget), new PropertyMetadata(false));


        /// <summary>
        /// ShowSectionUpdate runs whenever this value changes, including a change back to null.
        /// </summary>
        public static readonly DependencyProperty WindPluginProperty = DependencyProperty.Register(
          nameof(WindPlugin), typeof(ShakeItWindPlugin), typeof(FeedbackWidget), new PropertyMetadata(null, ShowSectionUpdate));
    

        public static readonly DependencyProperty ShakeITBSV3PluginProperty = DependencyProperty.Register(
          nameof(ShakeITBSV3Plugin), typeof(ShakeITBSV3Plugin), typeof(FeedbackWidget), new PropertyMetadata(null, ShowSectionUpdate));
   
        public static readonly DependencyProperty ShakeITMotorsV3PluginProperty = DependencyProperty.Register(
            nameof(ShakeITMotorsV3Plugin), typeof(ShakeITMotorsV3Plugin), typeof(FeedbackWidget), new PropertyMetadata(null, ShowSectionUpdate));
        public static readonly DependencyProperty WidgetSettingsProperty = DependencyProperty.Register(
          nameof(WidgetSettings), typeof(WidgetSettings), typeof(FeedbackWidget));


        
        public FeedbackWidget()
        {
            InitializeComponent();
            // Weak subscription by event name, so the widget can be collected while the plugin
            // manager lives on.
            WeakEventManager<PluginManagerEvents, System.EventArgs>.AddHandler(PluginManagerEvents.Instance, "GameLoaded", GameLoaded);
            // Initial lookup so the plugins and ShowSection are set before any game load.
            GameLoaded(null,null);
        }

        private void GameLoaded(object sender, System.EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => {
                // The null-conditional leaves all three properties null while no plugin manager
                // instance exists; since null to null is no change, ShowSection keeps its default
                // of false.
                WindPlugin = PluginManager.Instance?.GetPlugin<ShakeItWindPlugin>();
                ShakeITMotorsV3Plugin = PluginManager.Instance?.GetPlugin<ShakeITMotorsV3Plugin>();
                // Each assignment that changes a value triggers ShowSectionUpdate, so ShowSection
                // may be recomputed up to three times here, and the last pass sees all three
                // values.
                ShakeITBSV3Plugin = PluginManager.Instance?.GetPlugin<ShakeITBSV3Plugin>();
            });
        }

        public ShakeItWindPlugin WindPlugin
        {
            get => (ShakeItWindPlugin)GetValue(WindPluginProperty);
            set => SetValue(WindPluginProperty, value);
        }
       
        public bool ShowSection
        {
            get => (bool)GetValue(ShowSectionProperty);
            set => SetValue(ShowSectionProperty, value);
        }
        /// <summary>
        /// Shared change callback of the three plugin properties; it ignores the event args and
        /// checks all three current values. For example, wind set with both ShakeIt plugins null
        /// gives true, and all three null gives false.
        /// </summary>
        private static void ShowSectionUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast succeeds because this callback is registered only on FeedbackWidget
            // properties.
            var me = d as FeedbackWidget;
            me.ShowSection = me.ShakeITBSV3Plugin != null || me.ShakeITMotorsV3Plugin != null || me.WindPlugin != null;
        }

        public ShakeITBSV3Plugin ShakeITBSV3Plugin
        {
            get => (ShakeITBSV3Plugin)GetValue(ShakeITBSV3PluginProperty);
            set => SetValue(ShakeITBSV3PluginProperty, value);
        }
        public ShakeITMotorsV3Plugin ShakeITMotorsV3Plugin
        {
            get => (ShakeITMotorsV3Plugin)GetValue(ShakeITMotorsV3PluginProperty);
            set => SetValue(ShakeITMotorsV3PluginProperty, value);
        }
        private void showBS_Click(object sender, RoutedEventArgs e)
        {
            // Each show handler asks the plugin manager to open the named plugin's own UI.
            PluginManager.GetInstance().ShowPluginUI<ShakeITBSV3Plugin>();
        }
        private void showWind_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.GetInstance().ShowPluginUI<ShakeItWindPlugin>();
        }

        private void showMotors_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.GetInstance().ShowPluginUI<ShakeITMotorsV3Plugin>();
        }
        public WidgetSettings WidgetSettings
        {
            get => (WidgetSettings)GetValue(WidgetSettingsProperty);
            set => SetValue(WidgetSettingsProperty, value);
        }
    }
}
