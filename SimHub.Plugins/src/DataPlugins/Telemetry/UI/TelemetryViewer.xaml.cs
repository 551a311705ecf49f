/*
 * Code-behind that keeps a video player in step with the viewer model: a timer polls the model's
 * video time, seeks the player there and leaves it paused.
 */
using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using SimHub.Plugins.DataPlugins.Telemetry;

namespace SimHub.Plugins.DataPlugins.Telemetry.UI
{
    public partial class TelemetryViewer : UserControl
    {
        public DispatcherTimer DispatcherTimer { get; }

        public TelemetryViewer()
        {
            InitializeComponent();
            DispatcherTimer = new DispatcherTimer();
            DispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
            // The weak subscription keeps the running timer from holding this control alive.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(DispatcherTimer, "Tick", DispatcherTimer_Tick);
            DispatcherTimer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (mediaElement.IsLoaded && mediaElement.Source != null)
            {
                // Seeks every 10 ms while media is loaded; the Play and Pause pair leaves the
                // player paused on the frame at the new position.
                mediaElement.Position = (this.DataContext as TelemetryViewerModel).VideoTimeSpan;
                mediaElement.Play();
                mediaElement.Pause();
            }
        }

        /// <summary>
        /// Uses the same Play and Pause pair when media opens or the element loads, so playback
        /// starts paused.
        /// </summary>
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            (sender as MediaElement).Play();
            (sender as MediaElement).Pause();
        }

        private void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as MediaElement).Play();
            (sender as MediaElement).Pause();
        }
    }
}
