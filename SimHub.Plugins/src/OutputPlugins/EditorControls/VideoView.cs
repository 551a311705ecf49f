/*
 * Plays a video whose address is given by VideoUrl, restarting it from the start when Loop is set.
 * The media element is driven manually and starts hidden. Setting VideoUrl loads and plays the
 * video, and clearing it stops playback. When playback ends or fails, the element restarts if Loop
 * is on and is hidden otherwise. Changing Loop reruns that same end-of-media logic at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour VideoView.xaml
    /// </summary>
    public partial class VideoView : UserControl
    {

        public static readonly DependencyProperty VideoUrlProperty =
            DependencyProperty.Register("VideoUrl", typeof(string), typeof(VideoView), new PropertyMetadata(null, VideoChanged));

        public static readonly DependencyProperty LoopProperty =
           DependencyProperty.Register("Loop", typeof(bool), typeof(VideoView), new PropertyMetadata(false, LoopChanged));

        public VideoView()
        {

            InitializeComponent();
            // Manual behaviors mean nothing plays or stops by itself on load or unload; only the
            // Play and Stop calls in this class control playback.
            video.LoadedBehavior =  System.Windows.Controls.MediaState.Manual;
            video.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
            video.MediaEnded += Video_MediaEnded;
            video.MediaFailed += Video_MediaFailed;
            video.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// After logging, a failure is treated like the end of the media: with Loop on, playback is
        /// retried from zero, and otherwise the element is hidden.
        /// </summary>
        private void Video_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logging.Current.Error("Error while playing video " + VideoUrl + e.ErrorException);
            if (Loop)
            {
                try
                {
                    video.Visibility = Visibility.Visible;
                    video.Position = TimeSpan.Zero;
                    video.Play();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                video.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Rewinds and replays when looping. Any exceptions from the restart are swallowed.
        /// </summary>
        private void Video_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (Loop)
            {
                try
                {
                    video.Visibility = Visibility.Visible;
                    video.Position = TimeSpan.Zero;
                    video.Play();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                video.Visibility = Visibility.Hidden;
            }
        }

        public string VideoUrl
        {
            get { return (string)GetValue(VideoUrlProperty); }
            set { SetValue(VideoUrlProperty, value); }
        }

        /// <summary>
        /// A non-null address becomes a Uri and plays from position zero. A string that is not a
        /// valid absolute URI makes the Uri constructor throw, and that error is only logged. Null
        /// stops playback without changing the element's visibility.
        /// </summary>
        private static void VideoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as VideoView).VideoUrl != null)
            {
                try
                {
                    (d as VideoView).video.Source = new Uri((d as VideoView).VideoUrl);
                    (d as VideoView).video.Position = TimeSpan.Zero;
                    (d as VideoView).video.Visibility = Visibility.Visible;
                    (d as VideoView).video.Play();
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Error while playing video " + (d as VideoView).VideoUrl + ex);
                }
            }
            else
            {
                try
                {
                    (d as VideoView).video.Stop();
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Error while playing video " + (d as VideoView).VideoUrl + ex);
                }
            }

        }

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        private static void LoopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VideoView).ApplyLoopChanged();
        }

        /// <summary>
        /// Reuses the end-of-media handler with null arguments, which the handler ignores. Turning
        /// Loop on restarts the video from the start, and turning it off hides it.
        /// </summary>
        void ApplyLoopChanged()
        {
            Video_MediaEnded(null, null);
        }
    }
}
