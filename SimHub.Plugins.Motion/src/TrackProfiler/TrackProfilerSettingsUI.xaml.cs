/*
 * Code-behind for the track profiler settings view. It exposes the plugin settings and a
 * TrackProfilerModel as dependency properties for binding. It also handles two per-track buttons
 * whose DataContext is a TrackProfileMetadata. One opens a modal detail window when the track has
 * records; the other, after confirmation, clears that track's records and resets the plugin's
 * current track profile.
 */
using System.Windows;
using System.Windows.Controls;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Styles;
using TaltaZa;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    /// <summary>
    /// Logique d'interaction pour TrackProfilerSettingsUI.xaml
    /// </summary>
    public partial class TrackProfilerSettingsUI : UserControl
    {

        public TrackProfilerSettingsUI()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MotionPluginSettingsProperty =
            DependencyProperty.Register("MotionPluginSettings", typeof(MotionPluginSettings), typeof(TrackProfilerSettingsUI), new PropertyMetadata(null));

        public MotionPluginSettings MotionPluginSettings
        {
            get => (MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
            set => SetValue(MotionPluginSettingsProperty, value);
        }

        public static readonly DependencyProperty TrackProfilerModelProperty =
            DependencyProperty.Register("TrackProfilerModel", typeof(TrackProfilerModel), typeof(TrackProfilerSettingsUI), new PropertyMetadata(null));

        public TrackProfilerModel TrackProfilerModel
        {
            get => (TrackProfilerModel)GetValue(TrackProfilerModelProperty);
            set => SetValue(TrackProfilerModelProperty, value);
        }

        /// <summary>
        /// The sender's DataContext must be a TrackProfileMetadata. When RecordCount is 0, only a
        /// message is shown and no window opens.
        /// </summary>
        private async void trackDetails_Click(object sender, RoutedEventArgs e)
        {
            var track = (sender as FrameworkElement).GetDataContext<TrackProfileMetadata>();

            if (track.RecordCount == 0)
            {
                await SHMessageBox.Show("No profile records available yet");
                return;
            }

            // With the containing window as Owner, the modal window stays above it, and ShowDialog
            // blocks until the window closes.
            Window window = new TrackProfileWindow(track);
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }

        private async void deleteTrackRecords_Click(object sender, RoutedEventArgs e)
        {
            var meta = (sender as FrameworkElement).GetDataContext<TrackProfileMetadata>();
            // Only OK proceeds; Cancel or closing the box leaves the records untouched. The result
            // is compared against the Windows Forms DialogResult.
            if (await SHMessageBox.Show("Are you sure you want to reset all track records ? This operation can't be reverted.",
                      "Confirm delete", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                // Clears the chosen track's records first, then resets the running MotionPlugin's
                // current track profile, so both the stored records and the live profile are
                // reset.
                meta.ClearRecords();
                PluginManager.GetInstance().GetPlugin<MotionPlugin>().ResetCurrentTrackProfile();
            }

        }
    }
}
